/*
 * Tests the threading helpers by running code on separate threads. These cover per-thread values
 * in ThreadLocalData, ThreadAffinity checks and hand-over, delay reports from ThreadingSentinel,
 * cleanups that AutoThreadCleanup runs after a thread exits, and JobHandler's queue of work and
 * results. Several helpers here are static, so tests restore or unsubscribe what they change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Carbon.Core.Threading;
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    public class ThreadingTests
    {
        /// <summary>
        /// Joining before returning means each call uses a new thread, and anything that thread
        /// wrote is visible to the test afterwards.
        /// </summary>
        private static void OnOtherThread(Action action)
        {
            var thread = new Thread(() => action());
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void ThreadLocalDataKeepsOneValuePerThreadUpToItsSlots()
        {
            // The test expects room for two threads: the main thread and the first other thread.
            // On a third thread, reading throws UninitializedValueException and writing throws
            // InvalidOperationException.
            var data = new ThreadLocalData<int>();
            data.Value = 3;
            Exception third = null, unset = null;
            OnOtherThread(() => data.Value = 5);
            OnOtherThread(() =>
            {
                unset = Record.Exception(() => data.Value);
                third = Record.Exception(() => data.Value = 7);
            });

            Assert.Equal(3, data.Value);
            // Values lists the stored values in the order the threads first set them.
            Assert.Equal(new[] { 3, 5 }, data.Values);
            Assert.IsType<ThreadLocalData<int>.UninitializedValueException>(unset);
            Assert.IsType<InvalidOperationException>(third);
        }

        [Fact]
        public void ThreadAffinityFailsOnAnotherThreadUntilCleared()
        {
            var affinity = ThreadAffinity.Create();
            affinity.Validate();
            Exception other = null, claimed = null;
            OnOtherThread(() => other = Record.Exception(() => affinity.Validate()));
            // After ClearAffinity, another thread can claim the affinity with SetAffinity, after
            // which Validate on the original thread throws.
            affinity.ClearAffinity();
            OnOtherThread(() => claimed = Record.Exception(() => affinity.SetAffinity()));

            Assert.NotNull(other);
            Assert.Null(claimed);
            Assert.ThrowsAny<Exception>(() => affinity.Validate());
        }

        [Fact]
        public void ThreadingSentinelReportsDelays()
        {
            using (var seen = new ManualResetEventSlim())
            {
                ThreadingSentinel.ThreadDelayDetectedHandler handler = delay => seen.Set();
                // A 1 ms period with a maximum delay of -1 makes any measured delay count as too
                // long, so the handler should fire quickly; the wait gives up after 5 seconds.
                ThreadingSentinel.ThreadPeriodMS = 1;
                ThreadingSentinel.ThreadDelayMaxMS = -1;
                ThreadingSentinel.OnThreadDelayDetected += handler;
                ThreadingSentinel.Start();
                bool detected = seen.Wait(5000);
                // Stopping and unsubscribing matters because the sentinel and its event are static
                // and outlive this test.
                ThreadingSentinel.Stop();
                ThreadingSentinel.OnThreadDelayDetected -= handler;

                Assert.True(detected);
            }
        }

        [Fact]
        public void ThreadCleanupsRunOnceTheirThreadHasExited()
        {
            int cleaned = 0;
            // Adds 10 so that a cleanup still run after RemoveCleanup would push the total to 11
            // and fail the assertion.
            Carbon.Core.Utility.AutoThreadCleanup.ThreadCleanup removed = () => cleaned += 10;
            OnOtherThread(() =>
            {
                Carbon.Core.Utility.AutoThreadCleanup.AddCleanup(() => Interlocked.Increment(ref cleaned));
                Carbon.Core.Utility.AutoThreadCleanup.AddCleanup(removed);
                Carbon.Core.Utility.AutoThreadCleanup.RemoveCleanup(removed);
            });

            // The cleanup is not expected to have run right after Join, so the loop forces
            // collections and finalizers up to 20 times until the counter changes.
            for (int i = 0; i < 20 && Volatile.Read(ref cleaned) == 0; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            Assert.Equal(1, cleaned);
        }

        [Fact]
        public void JobHandlerRunsQueuedWorkAndHandsOnTheResults()
        {
            var results = new List<int>();
            // The work function doubles its input; it returns false for 0, so that result is never
            // handed on, and it throws for a negative input.
            var jobs = new JobHandler<int, int, object>(1, 8,
                (object state, int work, out int done) => { done = work * 2; return work < 0 ? throw new InvalidOperationException() : work != 0; },
                (state, done) => results.Add(done));
            foreach (int work in new[] { 1, 0, 2, 3 })
                jobs.AddWork(work);

            // OnTaskUpdate hands on no results; ProcessAllCompletedWork delivers them in queue
            // order: 1, 2 and 3 become 2, 4 and 6, and the 0 is dropped.
            jobs.OnTaskUpdate();
            Assert.Empty(results);
            jobs.ProcessAllCompletedWork();

            Assert.Equal(new[] { 2, 4, 6 }, results);
            jobs.AddWork(-1);
            // An exception thrown by the work function surfaces from OnTaskUpdate on the calling
            // thread.
            Assert.Throws<InvalidOperationException>(jobs.OnTaskUpdate);
            // Running these on a Task with a 5-second wait turns a hang into a test failure rather
            // than a blocked run.
            Assert.True(Task.Run(jobs.CompleteAllWork).Wait(5000));
            Assert.True(Task.Run(jobs.Shutdown).Wait(5000));
        }
    }
}

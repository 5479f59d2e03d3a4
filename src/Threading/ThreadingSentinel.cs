/*
 * Runs one background thread that repeatedly waits out ThreadPeriodMS, then sleeps for one
 * millisecond and measures how long that sleep really took. If the measured time exceeds
 * ThreadDelayMaxMS, OnThreadDelayDetected receives the delay. Start and Stop coordinate with the
 * thread only through sThreadSignal: Start sets Running, and Stop swaps in Terminate until it
 * reads back TerminateOK, which the thread writes as it exits. Both carry Conditional("DEBUG"), so
 * in other builds their calls are removed and the thread never runs.
 */
using System;
using System.Threading;
using System.Diagnostics;
using Carbon.Core.Profiler;

namespace Carbon.Core.Threading
{
    /// <summary>
    /// The Threading Sentinel monitors how long a thread has been delayed since the last
    /// time it was scheduled. Excessive delays (usually caused by blocking calls) are
    /// reported using an event handler.
    /// </summary>
    public static class ThreadingSentinel
    {
        public delegate void ThreadDelayDetectedHandler(TimeSpan approxDelay);
        
        private const int kDefaultThreadPeriodMS = 500;
        private const int kDefaultThreadDelayMaxMS = 2000;

        /// <summary>
        /// These are the values stored in sThreadSignal: Running keeps the thread's loops alive,
        /// any other value ends them, and TerminateOK is the thread's reply to Stop.
        /// </summary>
        private enum SignalValues
        {
            Idle = 0,
            Running,
            Terminate,
            TerminateOK
        };
        
        private static Thread sThread;
        private static int sThreadSignal; 
        
        /// <summary>
        /// Delay between Sentinel thread updates
        /// </summary>
        public static int ThreadPeriodMS { get; set; } = kDefaultThreadPeriodMS;

        /// <summary>
        /// Maximum duration the sentinel thread is allowed to be delayed until
        /// the event handler is notified.
        /// </summary>
        public static int ThreadDelayMaxMS { get; set; } = kDefaultThreadDelayMaxMS;
        

        public static event ThreadDelayDetectedHandler OnThreadDelayDetected;

        
        /// <summary>
        /// In a DEBUG build this call to Stop returns at once, because sThread is still null when
        /// the type is first initialised.
        /// </summary>
        static ThreadingSentinel()
        {
            // Ensure behaviour is defined even when the correct process is not started manually.
            Stop();
        }
        
        [Conditional("DEBUG")]
        public static void Start()
        {
            // Calling Start while the thread is running does nothing, but a thread that has
            // already exited is replaced by a new one.
            if (sThread != null && sThread.IsAlive)
                return;
            
            // The signal must be Running before the thread starts; otherwise a TerminateOK left by
            // an earlier Stop would end ThreadFn's loop immediately.
            sThreadSignal = (int) SignalValues.Running;
            sThread = new Thread(ThreadFn);
            sThread.Name = "Threading Sentinel";
            sThread.Priority = ThreadPriority.Highest;
            sThread.Start();
        }

        [Conditional("DEBUG")]
        public static void Stop()
        {
            if (sThread == null || !sThread.IsAlive)
                return;

            // Exchange keeps rewriting Terminate, so the loop ends only after the thread has
            // replaced it with TerminateOK, which means Stop blocks until ThreadFn has left its
            // loop.
            while (Interlocked.Exchange(ref sThreadSignal, (int) SignalValues.Terminate) != (int) SignalValues.TerminateOK)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(10.0));

            }
        }

        private static void ThreadFn()
        {
            Debug.Assert(sThread.IsAlive);
                
            // A CompareExchange whose value and comparand are equal only reads the signal
            // atomically; it never changes it.
            while (Interlocked.CompareExchange(ref sThreadSignal, (int) SignalValues.Running, (int) SignalValues.Running) ==
                   (int) SignalValues.Running)
            {
                // Be cooperative with your thread scheduling

                const int kFinePeriodMS = 1;
                // The period is slept in 1 ms steps so that a Stop request is noticed within about
                // a millisecond instead of after the whole period. Example: with ThreadPeriodMS at
                // 500, the thread makes up to 500 one-millisecond sleeps.
                int periodRemainingMS = ThreadPeriodMS;
                while (Interlocked.CompareExchange(ref sThreadSignal, (int) SignalValues.Running, (int) SignalValues.Running) ==
                   (int) SignalValues.Running && periodRemainingMS > 0)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(Math.Min(periodRemainingMS, kFinePeriodMS)));
                    periodRemainingMS -= kFinePeriodMS;
                }
                
                // Check to see how long it takes you to be scheduled again

                var beginTicks = DateTime.UtcNow.Ticks;
                // The ticks taken before and after this short sleep show when the thread is
                // actually rescheduled, so a 1 ms sleep that returns much later reveals a delay.
                Thread.Sleep(TimeSpan.FromMilliseconds(1.0f));

                var endTicks = DateTime.UtcNow.Ticks;
                var elapsedTicks = endTicks - beginTicks;
                var elapsedMS = (elapsedTicks / TimeSpan.TicksPerMillisecond);
                // Integer division truncates, so 2000.9 ms counts as 2000 and doesn't exceed the
                // default limit of 2000, while 2001 ms does.
                if (elapsedMS > ThreadDelayMaxMS)
                {
                    // The handler runs on the sentinel thread and receives the full-precision
                    // delay rather than the truncated millisecond count.
                    if(OnThreadDelayDetected != null)
                        OnThreadDelayDetected(TimeSpan.FromTicks(elapsedTicks));
                }
            }

            // This plain write releases Stop's spin loop, and the thread ends right after it.
            sThreadSignal = (int) SignalValues.TerminateOK;
        }
    }
}

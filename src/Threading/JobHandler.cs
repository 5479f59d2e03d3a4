/*
 * Queues work items, runs them through a DoWork callback and hands their results to a
 * ProcessCompletedWork callback. AddWork enqueues under mLockObject. OnTaskUpdate reduces the
 * number of active tasks if needed and resolves task schedules. Then, while holding the lock, it
 * dispatches pending items one at a time on the calling thread, using mEvents[0] as a gate that
 * must be signalled before each item runs. ProcessAllCompletedWork drains the results later under
 * the same lock, and CompleteAllWork waits on the gate and then discards pending items without
 * running them.
 */
using System.Collections.Generic;

namespace Carbon.Core.Threading
{
    using Collections;
    using Core.Profiler;
    
    public class JobHandler<TWorkPending, TWorkCompleted, TJobState>
        where TWorkPending: new()
        where TWorkCompleted: new()
        where TJobState : class
    {
        /// <summary>
        /// In OnTaskUpdate, each item waits at most this long for mEvents[0]; on a timeout the
        /// remaining items stay queued for a later update.
        /// </summary>
        const int kTaskJoinMs = 200;

        /// <summary>
        /// Returning false drops the item: it still leaves the pending queue but produces no
        /// completed entry.
        /// </summary>
        public delegate bool DoWork(TJobState jobState, TWorkPending workToDo, out TWorkCompleted workDone);
        public delegate void ProcessCompletedWork(TJobState jobState, TWorkCompleted work);

        private int mMaxAdditionalThreads;
        /// <summary>
        /// Caps the number of results waiting to be processed, because OnTaskUpdate stops
        /// dispatching once the completed count plus one reaches it. Example: a capacity of 4
        /// allows at most 3 waiting results.
        /// </summary>
        private int mWorkCapacity;
        
        private DoWork mDoWorkCallback;
        private ProcessCompletedWork mCompletedWorkCallback;
        
        private TaskCollection mTasks;

        /// <summary>
        /// mEvents[0] serves as the dispatch gate, and the other entries are reset when their tasks
        /// are shut down.
        /// </summary>
        private readonly Collection<System.Threading.ManualResetEvent> mEvents;
        private readonly Collection<ManualResetTaskSchedule>           mSchedules;
        private readonly Collection<TaskCollection.TaskPerformanceMetrics> mTaskMetricsScratchpad;

        private TJobState mJobState;
        private Queue<TWorkPending> mPendingWork;
        private Queue<TWorkCompleted> mCompletedWork;

        private object mLockObject;

        public JobHandler(int maxAdditionalThreads, int workCapacity, DoWork doWork, ProcessCompletedWork processCompletedWork)
        {
            mMaxAdditionalThreads = maxAdditionalThreads;
            mWorkCapacity = workCapacity;
            mDoWorkCallback = doWork;
            mCompletedWorkCallback = processCompletedWork;
            mTasks = new TaskCollection();
            mEvents = new Collection<System.Threading.ManualResetEvent>();
            mEvents.Add(new System.Threading.ManualResetEvent(true));
            mSchedules = new Collection<ManualResetTaskSchedule>();
            mTaskMetricsScratchpad = new Collection<TaskCollection.TaskPerformanceMetrics>();
            mPendingWork = new Queue<TWorkPending>(workCapacity);
            mCompletedWork = new Queue<TWorkCompleted>(workCapacity);
            mLockObject = new object();
        }
        
        public void Shutdown()
        {
            // Resetting every event in mEvents, the dispatch gate included, makes OnTaskUpdate and
            // WaitForTaskCompletion wait until an event is set again.
            var shutdownSignals = new System.Threading.ManualResetEvent[mEvents.Count];
            for (int i = 0; i < mEvents.Count; ++i)
            {
                shutdownSignals[i] = new System.Threading.ManualResetEvent(i >= mTasks.NumActiveTasks());
                mEvents[i].Reset();
            }
            
            // The body runs exactly once, because it ends with break.
            while (true)
            {
                BasicProfilerScopeCore profilerScope = default(BasicProfilerScopeCore);
                if (profilerScope.ValidSignature)
                    profilerScope.OnScopeEnter("Waiting for task shutdown");
                System.Threading.ManualResetEvent.WaitAll(shutdownSignals);
                if (profilerScope.ValidSignature)
                    profilerScope.OnScopeExit();
                break;
            }
        }
        
        /// <summary>
        /// Job State is assigned 
        /// </summary>
        public TJobState JobState
        {
            // This property is write-only. The assigned object is passed to both callbacks, so set
            // it before calling OnTaskUpdate or ProcessAllCompletedWork.
            set { mJobState = value; }
        }

        public void AddWork(TWorkPending someWork)
        {
            lock (mLockObject)
            {
                // The item is only queued here; nothing runs until the next OnTaskUpdate.
                mPendingWork.Enqueue(someWork);
            }
        }
        
        /// <summary>
        /// Finish outstanding tasks, but don't trigger any new tasks with the work. This is
        /// primarily for cleanup. Tasks should still call ProcessAllCompletedWork to finish off
        /// executing the 'end' callback.
        /// </summary>
        public void CompleteAllWork()
        {
            // Blocks with no timeout until the dispatch gate mEvents[0] is signalled.
            WaitForTaskCompletion();
            
            lock (mLockObject)
            {
                // Pending items are discarded without calling DoWork, while results that are
                // already completed stay queued.
                while (mPendingWork.Count > 0)
                {
                    mPendingWork.Dequeue();
                }
            }
        }       

        public void OnTaskUpdate()
        {
            // This value is fixed at one. The assert therefore requires mMaxAdditionalThreads to
            // be at least one, and the reduction step runs only when more than one task is active.
            int desiredActiveTasks = 1;

            Carbon.Core.Profiler.ScopedProfile domScopedProfiler = default(Carbon.Core.Profiler.ScopedProfile);
            if (domScopedProfiler.ValidSignature)
                domScopedProfiler.OnScopeEnter("OnTaskUpdate");

            // If we are about to deactivate a thread, block until their completion and allow them to recuperate. A
            // 'DeactivateTask' operation will be resolved later.
            
            domScopedProfiler.OnAdvanceScope("ShutdownMissingPendingWork");
            
            Validation.Assert.True(desiredActiveTasks <= mMaxAdditionalThreads);

            if (desiredActiveTasks > 0 && desiredActiveTasks < mTasks.NumActiveTasks())
            {
                // Example: with 3 events and one desired task, events 1 and 2 are reset and this
                // array holds two new wait handles.
                var shutdownSignals = new System.Threading.ManualResetEvent[mEvents.Count - desiredActiveTasks];
                for (int i = desiredActiveTasks; i < mEvents.Count; ++i)
                {
                    shutdownSignals[i - desiredActiveTasks] = new System.Threading.ManualResetEvent(i >= mTasks.NumActiveTasks());
                    mEvents[i].Reset();
                }

                domScopedProfiler.OnAdvanceScope("ExcessTaskShutdownSignal");
                
                BasicProfilerScopeCore profilerScope = default(BasicProfilerScopeCore);
                if (profilerScope.ValidSignature)
                    profilerScope.OnScopeEnter("Waiting for task shutdown");
                System.Threading.ManualResetEvent.WaitAll(shutdownSignals);
                if (profilerScope.ValidSignature)
                    profilerScope.OnScopeExit();

            }

            domScopedProfiler.OnAdvanceScope("ResolveTaskSchedules");
            
            // Resolve Task Schedules
            mTasks.ResolveMultipleTaskScheduleUpdates(mSchedules.Count, mSchedules, mTaskMetricsScratchpad, true);

            // Work Completion
                
            domScopedProfiler.OnAdvanceScope("ProcessPendingTasks");
            
            lock (mLockObject)
            {
                // The lock is held for the whole loop, so AddWork and ProcessAllCompletedWork
                // block until dispatching ends, and each iteration may wait up to kTaskJoinMs.
                while (mPendingWork.Count > 0 && mCompletedWork.Count + 1 < mWorkCapacity)
                {
                    // Work runs only when the gate is signalled, and resetting it for the duration
                    // of the call keeps WaitForTaskCompletion blocked until the item is done.
                    if (mEvents[0].WaitOne(kTaskJoinMs))
                    {
                        mEvents[0].Reset();

                        // Dispatch the work and remove it from the queue.
                        try
                        {
                            if (this.mDoWorkCallback(mJobState, mPendingWork.Peek(), out var completedWork))
                                mCompletedWork.Enqueue(completedWork);

                            // The item is read with Peek before the callback and removed with Dequeue
                            // after it, so it stays queued while it runs. If DoWork throws, the item
                            // stays queued, the gate is set again and the exception leaves OnTaskUpdate.
                            mPendingWork.Dequeue();
                        }
                        finally
                        {
                            mEvents[0].Set();
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            
            domScopedProfiler.OnAdvanceScope("ExitScope");
            

        }

        /// <summary>
        /// Carbon's rendering system can ask you to shut down all the tasks when the
        /// configuration of worker threads changes. When that happens, you need to be able
        /// to process the completion of all work that is pending.
        /// </summary>
        public void WaitForTaskCompletion()
        {
            Carbon.Core.Profiler.ScopedProfile scopedProfiler = default(Carbon.Core.Profiler.ScopedProfile);
            if (scopedProfiler.ValidSignature)
                scopedProfiler.OnScopeEnter("WaitForTaskCompletion");

            // Waits with no timeout for the dispatch gate. Shutdown resets this event, so after
            // Shutdown the call blocks until the event is set again.
            mEvents[0].WaitOne();
        }

        public void ProcessAllCompletedWork()
        {
            lock (mLockObject)
            {
                while (mCompletedWork.Count > 0)
                {
                    // The result is read with Peek, passed to the callback and only then removed
                    // with Dequeue. If the callback throws, that result stays at the head and is
                    // passed again on the next call.
                    this.mCompletedWorkCallback.Invoke(mJobState, mCompletedWork.Peek());
                    mCompletedWork.Dequeue();
                }
            }
        }
    }
}

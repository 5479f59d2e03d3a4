/*
 * The task set of a JobHandler. The handler runs its work on the thread that calls OnTaskUpdate,
 * so a task is active for each task schedule that the last resolve was handed.
 */
using Carbon.Core.Collections;

namespace Carbon.Core.Threading
{
    public class TaskCollection
    {
        private int mNumActiveTasks;

        public class TaskPerformanceMetrics
        {
        }

        public int NumActiveTasks()
        {
            return mNumActiveTasks;
        }

        public void ResolveMultipleTaskScheduleUpdates(int numSchedules, Collection<ManualResetTaskSchedule> schedules,
            Collection<TaskPerformanceMetrics> metrics, bool collectMetrics)
        {
            mNumActiveTasks = numSchedules;
        }
    }

    /// <summary> A task schedule whose task runs when its event is set. </summary>
    public class ManualResetTaskSchedule
    {
    }
}

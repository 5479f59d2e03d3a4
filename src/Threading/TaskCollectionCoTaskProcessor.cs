/*
 * Holds a co-task processor's state: a task collection, a list of timed task schedules and a join
 * grace time in milliseconds.
 */
using System.Collections.Generic;

namespace Carbon.Core.Threading
{
    public class TaskCollectionCoTaskProcessor : CoTaskProcessorBase
    {
        private readonly int kJoinGraceTimeMS;
        private readonly TaskCollection mCollection;
        private readonly List<TimedTaskSchedule> mTasks;
    }
}

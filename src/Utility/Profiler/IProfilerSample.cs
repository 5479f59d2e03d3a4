/*
 * One node of a profiler sample tree: name, category, timing, self time, allocation, depth, count
 * and child samples.
 */
using Carbon.Core.Collections;

namespace Carbon.Core.Utility.Profiler
{
    public interface IProfilerSample
    {
        int CategoryValue { get; }
        double Duration { get; }
        int Allocation { get; }
        string Name { get; }
        double SampleStart { get; }
        double SelfTime { get; }
        int Depth { get; }
        int Count { get; }
        Collection<IProfilerSample> Children { get; }
    }
}

namespace Carbon.Core.Utility.Profiler
{
    using System;

    /// <summary>
    /// An interface that a profiler would conform to.
    /// Users can sample code via the [using] block
    /// </summary>
    public interface IScopeBasedProfiler
    {
        IDisposable StartSample(int categoryValue, String name, bool callAdditionalHooks = true);
    }
}

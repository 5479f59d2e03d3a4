/*
 * Pairs a ProfileStart delegate for opening a scope with a ProfileEnd delegate for closing it,
 * both as public fields that callers assign.
 */
using Carbon.Core.Profiler;

namespace Carbon.Core.Threading
{
    public delegate void ProfileStart (string scope);

    public delegate void ProfileEnd ();

    /// <summary>
    /// Background thread profiling can't be done by ordinary profiler scopes because those
    /// are defined in terms of 'this thread'. These hooks assist with profiling across threads.
    /// </summary>
    public class ProfilerHooks
    {
        public ProfileStart ScopeBegin;
        public ProfileEnd ScopeEnd;
    }
}

namespace Carbon.Core
{
    using System;
    using Carbon.Core.Utility.Profiler;

    /// <summary>
    /// Interface than allows the IUpdateable to register itself for IPresUpdate ticks in its game loop.
    ///  Intended to be a hook to easily allow for objects that need deterministic update functions each frame.
    /// </summary>
    public interface IPresUpdateRegistry
    {
        /// <summary>
        /// Register to receive IPresUpdates on each tick
        /// </summary>
        /// <param name="updateable"></param>
        /// <param name="contextName">
        ///     The name of the updating context (IPresUpdate)
        ///     I.e. whole-game-update, pre-physics-update, render-thread-update, etc.
        /// </param>
        void Register(IPresUpdate updateable, String contextName = null);

        /// <summary>
        /// Deregister to receive IPresUpdate's on each tick
        /// </summary>
        /// <param name="updateable"></param>
        /// <param name="contextName">
        ///     The name of the updating context (IPresUpdate)
        ///     I.e. whole-game-update, pre-physics-update, render-thread-update, etc.
        /// </param>
        void Deregister(IPresUpdate updateable, String contextName = null);

        /// <summary>
        /// Set the profiler callbacks that will be bassed down to the updater class manager.
        /// </summary>
        /// <param name="scopeStart">Callback for the beginning of the profile scope.</param>
        /// <param name="scopeEnd">Callback for the end of the profile scope.</param>
        void SeProfilerCallback(ScopeBasedProfiler.OnProfilerScopeNotify scopeStart, ScopeBasedProfiler.OnProfilerScopeNotify scopeEnd);
    }
}

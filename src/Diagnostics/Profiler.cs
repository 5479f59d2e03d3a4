// Profiler scopes: the job handler's scoped samples and the update registry's scope-based profiler.
using System;
using System.Diagnostics;

namespace Carbon.Core.Profiler
{
    /// <summary> A profiled scope that advances through named steps; a default instance is no signature and does nothing. </summary>
    public struct ScopedProfile
    {
        /// <summary>
        /// Null until OnScopeEnter runs, which is why a default instance counts as having no
        /// signature.
        /// </summary>
        private string mScopeName;

        public bool ValidSignature => mScopeName != null;

        public void OnScopeEnter(string name)
        {
            mScopeName = name;
        }

        /// <summary>
        /// Renames the scope only after OnScopeEnter; on a default instance it does nothing.
        /// </summary>
        public void OnAdvanceScope(string name)
        {
            if (ValidSignature)
                mScopeName = name;
        }
    }

    /// <summary> A profiled scope with an enter and an exit. </summary>
    public struct BasicProfilerScopeCore
    {
        private string mScopeName;

        public bool ValidSignature => mScopeName != null;

        public void OnScopeEnter(string name)
        {
            mScopeName = name;
        }

        public void OnScopeExit()
        {
            // Resetting to null makes ValidSignature false again until the next enter.
            mScopeName = null;
        }
    }
}

namespace Carbon.Core.Utility.Profiler
{
    public class ScopeBasedProfiler : IScopeBasedProfiler
    {
        public delegate void OnProfilerScopeNotify(int categoryValue, string name);

        public delegate void ProfilerCallbackSetter(OnProfilerScopeNotify scopeStart, OnProfilerScopeNotify scopeEnd);

        /// <summary> Hands the scope start and end notifications to the owner's callback setter. </summary>
        public ScopeBasedProfiler(ProfilerCallbackSetter callbackSetter)
        {
            // The owner receives the two static notify methods to call itself; a null setter is
            // skipped.
            callbackSetter?.Invoke(OnScopeStart, OnScopeEnd);
        }

        /// <summary>
        /// With callAdditionalHooks false, neither the start nor the end is written, because the
        /// Sample's notify flag gates the end. The caller disposes the result, typically with
        /// using, to close the scope.
        /// </summary>
        public IDisposable StartSample(int categoryValue, string name, bool callAdditionalHooks = true)
        {
            if (callAdditionalHooks)
                OnScopeStart(categoryValue, name);
            return new Sample(categoryValue, name, callAdditionalHooks);
        }

        private static void OnScopeStart(int categoryValue, string name)
        {
            // Debug.WriteLine is compiled in only where DEBUG is defined, so release builds write
            // nothing here.
            System.Diagnostics.Debug.WriteLine("Profiler scope start: " + name);
        }

        private static void OnScopeEnd(int categoryValue, string name)
        {
            System.Diagnostics.Debug.WriteLine("Profiler scope end: " + name);
        }

        private sealed class Sample : IDisposable
        {
            private readonly int mCategory;
            private readonly string mName;
            private readonly bool mNotify;

            public Sample(int category, string name, bool notify)
            {
                mCategory = category;
                mName = name;
                mNotify = notify;
            }

            public void Dispose()
            {
                // Each Dispose call writes an end line.
                if (mNotify)
                    OnScopeEnd(mCategory, mName);
            }
        }
    }

    public class ScopeBasedProfiler<TCategory> : ScopeBasedProfiler where TCategory : Enum
    {
        public ScopeBasedProfiler(ProfilerCallbackSetter callbackSetter) : base(callbackSetter)
        {
        }

        public IDisposable Scope(TCategory category)
        {
            // Passes the enum's numeric value and its name; for a member Render = 2 this starts a
            // sample with 2 and "Render".
            return StartSample(Convert.ToInt32(category), category.ToString());
        }
    }
}

namespace Carbon.Core
{
    /// <summary> High resolution tick source of the timers. </summary>
    public static class HighPrecisionTimer
    {
        public static long GetTicks()
        {
            // Stopwatch timestamps, counted in Stopwatch.Frequency units per second, not in
            // TimeSpan ticks.
            return Stopwatch.GetTimestamp();
        }

        public static double TicksToSeconds(long ticks)
        {
            // With a frequency of 10,000,000, 20,000,000 ticks converts to 2.0 seconds.
            return (double)ticks / Stopwatch.Frequency;
        }
    }

    public static class Names
    {
        public const string kDefaultUpdateContextKey = "Default";
    }
}

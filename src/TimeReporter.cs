using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>
    ///     Utility class for logging amount of time expended, can be configured with
    ///     define statements to enable/disable reports (on shipping or release builds)
    /// </summary>
    /// <remarks>
    ///     When FEATURE_DEBUG_LOG_LOADING_TIMES is defined, timers are named and
    ///     entries are added to a dictionary of HighPrecisionAccumulatingTimer. As such, 
    ///     starting and stopping a timer for which the id was already used does not create a new entry.
    ///
    ///     The reason behind this is that we may be interested in calling TimeReporter.StartTiming()
    ///     and TimeReporter.StopTiming() multiple times per frame, but in other cases we will
    ///     be interested in logging the time once per time started, as opposed to re-using the 
    ///     id and adding up the time since the timer wasn't previously stopped.
    ///
    ///     To start a timer that will never be stopped, we can make use of the optional archiveTimer
    ///     parameter in TimeReporter.StopTiming(), allowing us to repeatedly start and stop the same
    ///     timer, where we only start timing when we are not currently doing so.
    ///
    ///     When it comes time to log timers (as debug output entries formatted as CSV records)
    ///     we call TimeReporter.Report(). When we generate this report
    ///     we clear out all contained timers as well, in the interest of preventing multiple reports
    ///     containing the same values.
    /// </remarks>
    public static class TimeReporter
    {
        public const string kStartup                               = "startup";
        public const string kChildScenes                           = "startup.child_scenes";
        public const string kBonesLookup                           = "startup.bones_lookup";
        public const string kAssetsPreloadingApplication           = "startup.assets_preloading_application";
        public const string kAssets                                = "startup.assets_loading";
        public const string kAssetsDirect                          = "startup.assets_loading_direct";
        public const string kAssetsDirectManifest                  = "startup.assets_loading_direct_manifest";

        public const string kAttributes = "startup.attributes";

        public const string kAttributesAddTypes             = "startup.attributes.add_types";
        public const string kAttributesLoadObjects          = "startup.attributes.load_objects";
        public const string kAttributesResolveReferences    = "startup.attributes.load_objects.resolve_references";
        public const string kAttributesRegisterReferences   = "startup.attributes.load_objects.register_references";
        public const string kAttributesCallOnLoad           = "startup.attributes.load_objects.call_on_load";
        public const string kAttributesRunPostProcessors    = "startup.attributes.load_objects.run_post_processors";
        public const string kAttributesRunPostProcessor     = "startup.attributes.load_objects.run_post_processors.";

        public const string kLevelEditorSetup               = "load_map.level_editor_setup";
        public const string kLevelEditorLoadMap             = "load_map.level_editor.";
        public const string kGameLoadMap                    = "load_map.game.";
        public const string kLevelResources                 = "load_map.level_resources.";
        public const string kLevelThemes                    = "load_map.themes.";
        public const string kLevelRendererInit              = "load_map.level_renderer_init.";
        public const string kLevelRendererSetup             = "load_map.level_renderer_setup.";
        public const string kAssetsPreloadingSession        = "load_map.assets_preloading_session";
        public const string kUnityObjectPoolsSetup          = "load_map.pools_setup";
        public const string kUnityObjectPoolsSetupNoFX      = "load_map.pools_setup.no_fx";

        private const string kFileName = "timeReports.csv";
        
        private static readonly Dictionary<string, HighPrecisionAccumulatingTimer>           mTimers;
        private static readonly List<KeyValuePair<string, HighPrecisionAccumulatingTimer>>  mTimersHistory;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_LOG_LOADING_TIMES")]
        public static void StartTiming(string timerId)
        {
            if (!mTimers.TryGetValue(timerId, out var timer))
            {
                timer = new HighPrecisionAccumulatingTimer();
                mTimers.Add(timerId, timer);
            }

            if (!timer.IsAccumulating)
            {
                timer.StartAccumulating();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_LOG_LOADING_TIMES")]
        public static void StopTiming(string timerId, bool archiveTimer = true)
        {
            if (!mTimers.TryGetValue(timerId, out var timer))
            {
                return;
            }

            timer.StopAccumulating();

            if (archiveTimer)
            {
                mTimersHistory.Add(new KeyValuePair<string, HighPrecisionAccumulatingTimer>(timerId, timer));
                mTimers.Remove(timerId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_LOG_LOADING_TIMES")]
        public static void Report()
        {
            foreach (var entry in mTimersHistory.Concat(mTimers))
            {
                Debug.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}",
                    entry.Key, entry.Value.AccumulatedTime().TotalMilliseconds, entry.Value.TimingsPerformed));
            }

            mTimersHistory.Clear();
            mTimers.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static TimeReporter()
        {
            mTimers         = new Dictionary<string, HighPrecisionAccumulatingTimer>();
            mTimersHistory  = new List<KeyValuePair<string, HighPrecisionAccumulatingTimer>>();
        }
    }
}

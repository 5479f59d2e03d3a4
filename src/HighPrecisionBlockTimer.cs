/*
 * Times a code block through a disposable struct. BeginBlock or EnterClosedBlock records the start
 * ticks, and disposing the returned context, typically at the end of a using block, computes the
 * elapsed span and passes it to a callback. When no callback is given, the elapsed time goes to
 * Debug.WriteLine.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System;

namespace Carbon.Core
{
    public static class HighPrecisionBlockTimer
    {
        #region Globals

        private static readonly BlockClosedCallback kDefaultCallback = DefaultBlockClosedCallback;

        #endregion

        #region Local Types

        public struct BlockTimerContext : IDisposable
        {
            #region Constructors

            /// <summary>
            /// A zero threshold means every block reports, since the elapsed span is never
            /// negative.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public BlockTimerContext(BlockClosedCallback callback) : this(callback, TimeSpan.Zero)
            {
            }

            /// <summary> The callback runs only for a block that lasts at least the threshold. </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public BlockTimerContext(BlockClosedCallback callback, TimeSpan threshold)
            {
                mCallback   = callback;
                mThreshold  = threshold;
                mTimeStamp  = HighPrecisionTimer.GetTicks();
            }

            #endregion

            #region IDisposable Implementation

            /// <summary>
            /// This is an explicit implementation, so it runs through a using statement or a cast
            /// to IDisposable rather than as a direct method on the struct.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            void IDisposable.Dispose()
            {
                var now = HighPrecisionTimer.GetTicks();
                var then = mTimeStamp;
                TimeSpan span;
                // A start stamp later than the current reading is treated as zero elapsed time.
                if (then > now)
                {
                    span = TimeSpan.Zero;
                }
                else
                {
                    // Ticks are converted through seconds into TimeSpan ticks, so 0.002 seconds
                    // becomes 20,000 ticks, or 2 ms.
                    span = new TimeSpan(
                        (long) (HighPrecisionTimer.TicksToSeconds(now - then) * TimeSpan.TicksPerSecond));
                }
                if (span >= mThreshold)
                {
                    mCallback(span);
                }
            }

            #endregion
            
            #region Member Data

            private readonly BlockClosedCallback mCallback;
            private readonly long                mTimeStamp;
            private readonly TimeSpan            mThreshold;

            #endregion
        }

        /// <summary>
        /// Receives the elapsed time of a closed block.
        /// </summary>
        public delegate void BlockClosedCallback(TimeSpan blockSpan);

        #endregion

        #region Static Interface

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BlockTimerContext BeginBlock(BlockClosedCallback callback = null)
        {
            return new BlockTimerContext(callback ?? kDefaultCallback);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BlockTimerContext EnterClosedBlock(TimeSpan threshold, BlockClosedCallback callback = null)
        {
            return new BlockTimerContext(callback ?? kDefaultCallback, threshold);
        }

        #endregion

        #region Internals

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DefaultBlockClosedCallback(TimeSpan blockSpan)
        {
            // Debug.WriteLine is conditional on DEBUG, so this prints nothing in builds without
            // that symbol.
            Debug.WriteLine("Block closed, elapsed time: {0}", blockSpan);
        }

        #endregion
    }
}

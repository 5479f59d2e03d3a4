/*
 * Sums the durations of repeated start/stop intervals in raw HighPrecisionTimer ticks and counts
 * the completed intervals. A zero time stamp means no interval is open, so a repeated Start or
 * Stop call is ignored.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public class HighPrecisionAccumulatingTimer
    {
        #region Properties

        public bool             IsAccumulating  { [MethodImpl(MethodImplOptions.NoInlining)] get { return mTimeStamp != 0; } }
        public int              TimingsPerformed{ [MethodImpl(MethodImplOptions.NoInlining)] get { return mIterations; } }

        #endregion

        #region Public Interface

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartAccumulating()
        {
            if (mTimeStamp == 0)
            {
                mTimeStamp = HighPrecisionTimer.GetTicks();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopAccumulating()
        {
            if (mTimeStamp != 0)
            {
                // Only closed intervals are added, so AccumulatedTime does not include a running
                // one.
                mAccumulator += HighPrecisionTimer.GetTicks() - mTimeStamp;
                mTimeStamp = 0;
                mIterations++;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TimeSpan AccumulatedTime()
        {
            // If TicksToSeconds gives 0.25, this builds 2,500,000 TimeSpan ticks, which is 250 ms.
            return new TimeSpan((long)(HighPrecisionTimer.TicksToSeconds(mAccumulator) * TimeSpan.TicksPerSecond));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            mAccumulator    = 0;
            // Clearing the stamp also abandons any running interval without counting it.
            mTimeStamp      = 0;
            mIterations     = 0;
        }

        #endregion

        #region Member Data

        private long                mAccumulator;
        private long                mTimeStamp;
        private int                 mIterations;

        #endregion
    }
}

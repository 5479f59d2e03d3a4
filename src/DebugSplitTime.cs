/*
 * Keeps a global, static counter that advances by a fixed step per frame and wraps after one
 * second of TimeSpan ticks, and converts between counter values and TimeSpans. DoTick must be
 * called once per frame; FrequencyHz sets the step.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class DebugSplitTime
    {
        private static long sTicksPerFrame = 16;
        private static long sNow = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DoTick()
        {
            // At 60 Hz the step is 166,666, so after 60 calls the counter is 9,999,960 and the
            // 61st call wraps it to 166,626.
            sNow += sTicksPerFrame;
            sNow %= TimeSpan.TicksPerSecond;
        }

        public static int FrequencyHz
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return (int) (TimeSpan.TicksPerSecond / sTicksPerFrame);
            }

            [MethodImpl(MethodImplOptions.NoInlining )]
            set
            {
                // The step is 10,000,000 / value, truncated; 60 Hz gives 166,666, and the getter's
                // integer division turns that back into 60.
                sTicksPerFrame = (long) (TimeSpan.TicksPerSecond / (1.0 * value));
            }
        }

        public static long Now
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return sNow;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long CalculateTimeAtDelta( long from, TimeSpan delta )
        {
            // The divisor is (int)(10000 / 16) = 625, so a 1 ms delta (10,000 ticks) moves the
            // result by 16; the sum wraps at one second like Now.
            long result = from + delta.Ticks/((int) (1.0f*TimeSpan.TicksPerMillisecond/16.0f));
            result %= TimeSpan.TicksPerSecond;
            return result;
        }
        
        private static int sFrameMilliseconds = 16;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TimeSpan CalculateDelta(long from, long to)
        {
            const int FRESHNESS = 500;
            const int ACCEPTABLE_ERROR = 30;
            int upper = sFrameMilliseconds + FRESHNESS;

            long delta;
            if( to >= from )
            {
                delta = to - from;

                if( (delta / TimeSpan.TicksPerMillisecond) % 16 > sFrameMilliseconds + ACCEPTABLE_ERROR )
                {
                    to = from + upper;

                    delta = to - from;
                }
            }
            else
            {
                // A smaller to means the counter wrapped between readings, so the distance runs to
                // the end of the second and on: from 9,900,000 to 100,000 gives 200,000 ticks,
                // i.e. 20 ms.
                delta = TimeSpan.TicksPerSecond - from + to;

                if( (delta / TimeSpan.TicksPerMillisecond) % 16 > sFrameMilliseconds + ACCEPTABLE_ERROR )
                {
                    to = from + upper;

                    delta = to - from;
                }
            }

            TimeSpan result = new TimeSpan( delta );
            return result;
        }
    }
}

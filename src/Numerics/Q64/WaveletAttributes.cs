/*
 * Pairs an amplitude with a period as a readonly value; NoWavelets is one shared zero-length array
 * for callers that have no wavelets to pass.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public struct WaveletAttributes
    {
        public static WaveletAttributes[] NoWavelets = new WaveletAttributes[0];

        public readonly Real Amplitude;
        public readonly Real Period;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WaveletAttributes(Real amplitude, Real period)
        {
            Amplitude = amplitude;
            Period = period;
        }
    }
}

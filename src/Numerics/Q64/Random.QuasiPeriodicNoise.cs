/*
 * Sums a set of piecewise cubic wavelets into one noise signal over time, along with its first and
 * second derivatives. The constructor turns each WaveletAttributes entry into a CubicWavelet that
 * keeps its Amplitude and Period. Every public sampler walks that array in order and adds up the
 * matching per-wavelet result, so an empty input array gives Real.Zero everywhere. For each
 * wavelet, PrepareArgs maps the sample time into one of two half-period segments and passes that
 * segment's end values and slopes to CubicHermiteInterpolation.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
	/// <summary>
	///  Noise generator that returns a sum of output from a number of inverse 
	///  'wavelets' (for want of a better term). Wavelets are generated with 
	///  random properties such that the sum of output exhibits quasi-periodicity.
	/// </summary>
	public class QuasiPeriodicNoise
	{
		/// <summary>
		/// Set only by the constructor, with one entry per input WaveletAttributes in the same
		/// order.
		/// </summary>
		private CubicWavelet[] mWavelets;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public QuasiPeriodicNoise(WaveletAttributes[] wavelets)
		{
			mWavelets = new CubicWavelet[wavelets.Length];
			for (int i = 0; i < wavelets.Length; ++i)
				mWavelets[i] = new CubicWavelet(wavelets[i].Amplitude, wavelets[i].Period);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real SampleValueAt(Real time)
		{
			Real result = Real.Zero;
			foreach (CubicWavelet w in mWavelets)
				result += w.SampleValueAt(time);

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real SampleDerivativeAt(Real time)
		{
			Real result = Real.Zero;
			foreach (CubicWavelet w in mWavelets)
				result += w.SampleDerivativeAt(time);

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real SampleSecondDerivativeAt(Real time)
		{
			Real result = Real.Zero;
			foreach (CubicWavelet w in mWavelets)
				result += w.SampleSecondDerivativeAt(time);

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Sample(Real atTime, out Real value, out Real derivative, out Real secondDerivative)
		{
			value = Real.Zero;
			derivative = Real.Zero;
			secondDerivative = Real.Zero;

			// Uses each wavelet's combined Sample, so PrepareArgs runs once per wavelet instead of
			// three times as it would through the three separate samplers.
			foreach (CubicWavelet w in mWavelets)
			{
				Real waveletValue, waveletDerivative, waveletSecondDerivative;
				w.Sample(atTime, out waveletValue, out waveletDerivative, out waveletSecondDerivative);
				value += waveletValue;
				derivative += waveletDerivative;
				secondDerivative += waveletSecondDerivative;
			}
		}



		/// <summary>
		/// Basis wavelets from which samples of this noise generator are computed.
		/// </summary>
		private struct CubicWavelet
		{
			public readonly Real Amplitude;
			public readonly Real Period;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public CubicWavelet(Real amplitude, Real period)
			{
				Amplitude = amplitude;
				Period = period;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private void PrepareArgs(Real sampleTime, out Real interpolationTime, out Real interpolationInterval, out CubicHermiteInterpolation.ValueAndDerivative from, out CubicHermiteInterpolation.ValueAndDerivative to)
			{
				// Halving floors the raw value, and period is rebuilt as twice the half so the two
				// segments tile one cycle exactly; a Period with raw value 5 gives halfPeriod raw
				// 2 and period raw 4.
				Real halfPeriod = Period / Real.Two;
				Real period = halfPeriod + halfPeriod;
				// Shifting by half a period puts sampleTime zero at the end of the first segment:
				// with Period 4, sampleTime 0 gives tmod 2. A zero Period makes tmod NaN, because
				// Real's % returns NaN for a zero divisor.
				Real time = sampleTime + halfPeriod;
				Real tmod = time % period;
				interpolationTime = tmod;
				interpolationInterval = halfPeriod;

				// Real.Half * period equals halfPeriod, so remainders from 0 to halfPeriod
				// inclusive take the first segment. Real's % keeps the dividend's sign, so a
				// negative shifted time gives a negative tmod and takes the else branch. With
				// Period 4, sampleTime 1 gives tmod 3, which lands in the second segment at
				// interpolationTime 1.
				if (interpolationTime >= Real.Zero && interpolationTime <= Real.Half * period)
				{
					// The first segment falls from Amplitude with zero slope to Amplitude/2 with
					// slope -2*Amplitude/period, which equals -Amplitude/halfPeriod.
					from.value = Amplitude * Real.One;
					from.derivative = new Real();
					to.value = Amplitude * Real.Half;
					to.derivative = -Amplitude * Real.Two / period;
				}
				else
				{
					// Re-bases the remainder so the second segment also runs from 0 to halfPeriod.
					// It starts at the first segment's end value and slope, which keeps both
					// continuous at the midpoint, and it ends at -Amplitude with zero slope.
					interpolationTime = tmod - halfPeriod;
					from.value = Amplitude * Real.Half;
					from.derivative = -Amplitude * Real.Two / period;
					to.value = -Amplitude * Real.One;
					to.derivative = new Real();
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public Real SampleValueAt(Real time)
			{
				PrepareArgs(time, out Real interpolationTime, out Real interpolationInterval, out CubicHermiteInterpolation.ValueAndDerivative from, out CubicHermiteInterpolation.ValueAndDerivative to);
				return CubicHermiteInterpolation.InterpolateValue(from: from, to: to, intervalValue: interpolationTime, intervalLength: interpolationInterval);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public Real SampleDerivativeAt(Real time)
			{
				PrepareArgs(time, out Real interpolationTime, out Real interpolationInterval, out CubicHermiteInterpolation.ValueAndDerivative from, out CubicHermiteInterpolation.ValueAndDerivative to);
				return CubicHermiteInterpolation.InterpolateDerivative(from: from, to: to, intervalValue: interpolationTime, intervalLength: interpolationInterval);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public Real SampleSecondDerivativeAt(Real time)
			{
				PrepareArgs(time, out Real interpolationTime, out Real interpolationInterval, out CubicHermiteInterpolation.ValueAndDerivative from, out CubicHermiteInterpolation.ValueAndDerivative to);
				return CubicHermiteInterpolation.InterpolateSecondDerivative(from: from, to: to, intervalValue: interpolationTime, intervalLength: interpolationInterval);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Sample(Real atTime, out Real value, out Real derivative, out Real secondDerivative)
			{
				PrepareArgs(atTime, out Real interpolationTime, out Real interpolationInterval, out CubicHermiteInterpolation.ValueAndDerivative from, out CubicHermiteInterpolation.ValueAndDerivative to);
				value = CubicHermiteInterpolation.InterpolateValue(from: from, to: to, intervalValue: interpolationTime, intervalLength: interpolationInterval);
				derivative = CubicHermiteInterpolation.InterpolateDerivative(from: from, to: to, intervalValue: interpolationTime, intervalLength: interpolationInterval);
				secondDerivative = CubicHermiteInterpolation.InterpolateSecondDerivative(from: from, to: to, intervalValue: interpolationTime, intervalLength: interpolationInterval);
			}
		}
	}
}

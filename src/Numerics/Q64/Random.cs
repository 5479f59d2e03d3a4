/*
 * Draws ints and fixed-point Reals from a System.Random, and each public method first calls
 * Validate on the ThreadAffinity created with the instance. Every result starts from Sample, which
 * casts a signed draw to a 32-bit unsigned pattern; the bounded overloads take that pattern modulo
 * the range and add the lower bound.
 */
using Carbon.Core.Threading;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
	public class Random
	{
		private ThreadAffinity mThreadAffinity = ThreadAffinity.Create();
		private System.Random mRandom = new System.Random();

		[MethodImpl(MethodImplOptions.NoInlining)]
		private uint Sample()
		{
			return (uint)mRandom.Next(int.MinValue, int.MaxValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Next()
		{
			mThreadAffinity.Validate();

			return (int)Sample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Next(int max)
		{
			mThreadAffinity.Validate();

			return (int)((ulong)Sample() % (uint)max);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Next(int min, int max)
		{
			mThreadAffinity.Validate();
			uint range = (uint)(max - min);
			// The unsigned range and addition wrap back to the right int. For example, min -2 and
			// max 3 give range 5 and results from -2 to 2; equal bounds return min.
			return range == 0 ? min : (int)((ulong)Sample() % range + (uint)min);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real NextFixed64()
		{
			mThreadAffinity.Validate();
			return new Real((long)(Sample() | ((ulong)Sample() << 32)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Next(Real max)
		{
			mThreadAffinity.Validate();
			return new Real((long)((ulong)Sample() % (ulong)max.RawValue));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Next(Real min, Real max)
		{
			mThreadAffinity.Validate();
			ulong range = (ulong)(max.RawValue - min.RawValue);
			return range == 0 ? min : new Real((long)((ulong)Sample() % range + (ulong)min.RawValue));
		}
	}
}

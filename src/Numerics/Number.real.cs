/*
 * Calculator that Number<Q64.Real> uses. Each operation forwards to Real's own operators and
 * conversions, or to the Math methods the class calls on Real values. It keeps no state of its
 * own. Zero, One and FromInt build Real values from int through Real's implicit conversion.
 * Increment and Decrement reuse the One property. ToInt and ToFloat use Real's explicit casts, so
 * their rounding is whatever Real defines.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Numerics
{
	public class RealCalculator : ICalculator<Real>
	{
		public Real PI
		{
			// PI comes from Math.PI and not from a literal, so it carries Real's precision.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => Math.PI;
		}

		public Real Zero
		{
			// The int literal becomes Real through Real's implicit conversion from int.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => 0;
		}

		public Real One
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => 1;
		}

		public Real MinValue
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => Real.MinValue;
		}

		public Real MaxValue
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => Real.MaxValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Add(Real a, Real b) => a + b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Subtract(Real a, Real b) => a - b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Multiply(Real a, Real b) => a * b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Divide(Real a, Real b) => a / b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Negate(Real value) => -value;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(Real a, Real b) => a == b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool LessThan(Real a, Real b) => a < b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool GreaterThan(Real a, Real b) => a > b;

		/// <summary>
		/// Shifts use Real's own shift operators, so their meaning is set by Real.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real LeftShift(Real left, int right) => left << right;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real RightShift(Real left, int right) => left >> right;

		/// <summary>
		/// The step is Real 1, taken from the One property on each call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Increment(Real value) => value + One;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Decrement(Real value) => value - One;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Sin(Real radians) => Math.Sin(radians);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Asin(Real radians) => Math.Asin(radians);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Cos(Real radians) => Math.Cos(radians);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Acos(Real radians) => Math.Acos(radians);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Tan(Real radians) => Math.Tan(radians);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Atan2(Real y, Real x) => Math.Atan2(y, x);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Pow(Real value, Real power) => Math.Pow(value, power);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Sqrt(Real value) => Math.Sqrt(value);

		/// <summary>
		/// Number calls this for every mixed int operand, for example x + 1 or 2 * x.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real FromInt(int value) => value;

		/// <summary>
		/// The explicit cast decides how the fractional part is dropped.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int ToInt(Real value) => (int)value;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public float ToFloat(Real value) => (float)value;

		/// <summary>
		/// Identity, so ToReal works for both calculators.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real ToReal(Real value) => value;

		/// <summary>
		/// These go through Math, unlike IntCalculator, which compares inline.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Min(Real a, Real b) => Math.Min(a, b);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real Max(Real a, Real b) => Math.Max(a, b);
	}
}

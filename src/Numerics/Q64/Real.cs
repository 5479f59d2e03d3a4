using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
	public struct Real : IEquatable<Real>, IComparable<Real>, IComparable
	{
		// A 64 bit value that consists of a sign bit, 31 integer bits and 32 fractional bits
		public readonly long RawValue;

		internal uint RawLower
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (uint)(RawValue & kLowest32BitsMask);
			}
		}

		internal int RawUpper
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (int)(RawValue >> kFractionalBits);
			}
		}

		#region constants

		/// <summary>
		/// Precision of this type is 2^-32, that is 2.3283064365386963E-10
		/// </summary>
		public static readonly Real Epsilon = new Real(rawValue: 1);

		/// <summary>
		/// Treshhold for infinitesimally small numbers. Only zero is considered smaller than this.
		/// </summary>
		public static readonly Real InfinitesimalTreshhold = new Real(rawValue: 0);

		/// <summary>
		/// One of a number of specific constants that signal the division led to an infinite value, such as 1/0 (infinity).
		/// </summary>
		public static readonly Real PositiveInfinity = new Real(rawValue: kMaxRawValue);

		/// <summary>
		/// One of a number of specific constants that signal the division led to an infinite value, such as -1/0 (infinity).
		/// </summary>
		public static readonly Real NegativeInfinity = new Real(rawValue: kMinRawValue);

		/// <summary>
		/// One of a number of specific constants that signal the division led to an invalid result, such as 0/0 (Division by Zero).
		/// </summary>
		public static readonly Real NaN = new Real(rawValue: -1);

		/// <summary>
		/// One of a number of specific constants that signal the division led to an infinite value, such as n/0 (infinity).
		/// </summary>
		public static readonly Real MaxValue = PositiveInfinity;

		/// <summary>
		/// One of a number of specific constants that signal the division led to an infinite value, such as -n/0 (infinity).
		/// </summary>
		public static readonly Real MinValue = NegativeInfinity;
		#endregion


		public static readonly Real Zero = FromInt(0);
		public static readonly Real Half = Real.FromRational(numerator: 1, denominator: 2);
		public static readonly Real One = Real.FromInt(value: 1);
		public static readonly Real Two = Real.FromInt(value: 2);
		public static readonly Real Sqrt2 = new Real(rawValue: kSqrt2);

		#region constants

		// values needed to safely convert from a double
		public const double kMaxDoubleValue = 2147483647.9999998; // Maximum value to avoid unintuitive overflows
		public const double kMinDoubleValue = -kMaxDoubleValue; // Minimum value to avoid unintuitive overflows

		internal const int /*  64      */ kNumBits = 64;
		internal const int /*  32      */ kFractionalBits = 32;
		private const long /* 0x7fff... */ kMaxRawValue = 0x7fffffffffffffff; // Calculated as ((1<<(NUM_BITS-1))-1)
		private const long /* 0x8000... */ kMinRawValue = long.MinValue; // Calculated as -(1<<(NUM_BITS-1))
		internal const long /* 0x0000...1 */ kOne = 1L << kFractionalBits;
		internal const long /* 0x0000...2 */ kTwo = 2L << kFractionalBits;
		private const long /*             */
			kSqrt2 = 6074001000; // Math.Sqrt(2) * 2^32, rounded
		private const ulong /*      ...1 */ kAllBitsMask = 0xFFFFFFFFFFFFFFFF;
		private const ulong /*      ...4 */ kFourMSBsMask = 0xF000000000000000;
		private const ulong /* MSB-0...0 */ kMSB64BitMask = 0x8000000000000000;
		internal const long /*        ..1 */ kLowest32BitsMask = 0x00000000FFFFFFFF;

		#endregion

		#region construction

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Real(/* DO NOT EXPOSE THIS CONSTRUCTOR, OTHERWISE THE PRINCIPLE OF LEAST SURPRISE WILL BE BROKEN */
							long rawValue)
		{
			RawValue = rawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real FromRawValue(long rawValue)
		{
			return new Real(rawValue: rawValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real FromInt(int value)
		{
			return new Real(rawValue: ((long)value) << kFractionalBits);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real FromLong(long value)
		{
			return new Real(rawValue: value << kFractionalBits);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real FromUInt(uint value)
		{
			return new Real(rawValue: ((long)value) << kFractionalBits);
		}

		/// <summary>
		/// Creates a Fixed from two integers, representing a rational fraction that cannot be expressed exactly as a binary decimal number.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real FromRational(int numerator, int denominator)
		{
			return new Real(rawValue: (((long)numerator) << kFractionalBits) / denominator);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Multiply(Real number, int multiplicator)
		{
			return new Real(rawValue: number.RawValue * multiplicator);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Divide(Real number, int divisor)
		{
			return new Real(rawValue: number.RawValue / divisor);
		}

		/// <summary>
		/// Encodes a scientific notation with two integers, representing a rational number that is either very small or very large and cannot be expressed exactly as a binary decimal number.
		/// This method is provided for precision, but avoid using it if a regular coefficient-only constructor can be used instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real FromScientificNotation(int coefficient, int exponent)
		{
			bool exponentIsPositive = exponent > 0;
			uint positiveExponent = (uint)(exponentIsPositive ? exponent : -exponent);
			int base10Power = Real.IntPow(x: 10, pow: positiveExponent);
			return exponentIsPositive ? FromInt(value: coefficient * base10Power) : Real.FromRational(numerator: coefficient, denominator: base10Power);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Tenth(int integerValue) => Real.FromScientificNotation(coefficient: integerValue, exponent: -1);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Hundredth(int integerValue) => Real.FromScientificNotation(coefficient: integerValue, exponent: -2);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Thousandth(int integerValue) => Real.FromScientificNotation(coefficient: integerValue, exponent: -3);
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static long LongValue(Real number)
		{
			return number.RawValue >> kFractionalBits;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int IntValue(Real number)
		{
			return (int)LongValue(number: number);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static uint UintValue(Real number)
		{
			return (uint)LongValue(number: number);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Frac(Real number)
		{
			return new Real(rawValue: number.RawValue & kLowest32BitsMask);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real FromConstFloat(float value)
		{
			const float truncateToFraction = 1f;

			return UnsafeFromFloat(value: value, truncateToFraction: truncateToFraction);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real UnsafeFromFloat(float value, float truncateToFraction)
		{
			return new Real(rawValue: (long)(checked((value * kOne) * truncateToFraction)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real UnsafeFromFloat(float value)
		{
			const float truncateToFraction = 1f;

			return UnsafeFromFloat(value: value, truncateToFraction: truncateToFraction);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real UnsafeFromDouble(double value)
		{
			return new Real(rawValue: (long)checked((value * kOne)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real UnsafeFromDecimal(decimal value)
		{
			return new Real(rawValue: (long)checked((value * kOne)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float UnsafeFloatValue(Real number)
		{
			return number.RawValue / (float)kOne;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static double UnsafeDoubleValue(Real number)
		{
			return number.RawValue / (double)kOne;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static decimal UnsafeDecimalValue(Real number)
		{
			return number.RawValue / (decimal)kOne;
		}

		#region comparators

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int CompareTo(Real value)
		{
			return RawValue.CompareTo(value.RawValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		int IComparable.CompareTo(object obj)
		{
			Real compare = ((Real)obj);
			return this.CompareTo(compare);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(Real obj)
		{
			return RawValue == obj.RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object obj)
		{
			return obj is Real && ((Real)obj).RawValue == RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			return RawValue.GetHashCode();
		}

		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return ToString((IFormatProvider)CultureInfo.CurrentCulture);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToString(string format)
		{
			return ToString(format, (IFormatProvider)CultureInfo.CurrentCulture);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToString(IFormatProvider provider)
		{
			return ToString(null, provider);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToString(string format, IFormatProvider provider)
		{
			return Real.UnsafeDecimalValue(number: this).ToString(format, provider);
		}

		#region parsing

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryParse(string numberString, out Real value)
		{
			if (numberString == null)
				throw new ArgumentNullException(nameof(numberString));

			return Real.TryParse(numberString, NumberStyles.Number, CultureInfo.CurrentCulture, out value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Parse(string numberString)
		{
			if (!Real.TryParse(numberString, out Real value))
				throw new FormatException($"'{numberString}' is not a number within the range of {nameof(Real)}.");

			return value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryParse(string numberString, NumberStyles numberStyles, CultureInfo cultureInfo, out Real value)
		{
			if (object.ReferenceEquals((object)numberString, null))
				throw new ArgumentNullException("");

			value = new Real();
			decimal number;
			if (!decimal.TryParse(numberString, numberStyles, cultureInfo, out number))
				return false;
			if (number > (decimal)kMaxRawValue / kOne || number < (decimal)kMinDoubleValue)
				return false;
			value = Real.UnsafeFromDecimal(value: number);
			return true;
		}

		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int IntPow(int x, uint pow)
		{
			int result = 1;
			while (pow != 0)
			{
				if ((pow & 1) == 1)
					result *= x;
				x *= x;
				pow >>= 1;
			}

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsNaN(Real value)
		{
			return value.RawValue == NaN.RawValue;
		}

		#endregion

		#region operators

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real operator +(Real x, Real y)
		{
			Real.DetectInfiniteAddition(x: x, y: y);

			return new Real(rawValue: x.RawValue + y.RawValue);
		}

		/// <summary>
		/// Detection of overflow or underflow when attempting addition, requires extra consideration about whether the mathematical expectation of addition is reasonably expected to always return a number that is consistent with a fixed point formatted number based on the kFractionalBits.
		/// Not all implementations of fixed point support this kind of overflow detection.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_FIXED_POINT_ERROR_DETECTION")]
		private static void DetectInfiniteAddition(Real x, Real y)
		{
		}

		/// <summary>
		/// Detection of overflow or underflow, only has any meaning about whether the mathematical expectation of addition is reasonably expected to always return a number that is consistent with a fixed point formatted number based on the kFractionalBits 
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_FIXED_POINT_ERROR_DETECTION")]
		private static void DetectAdditionOverflow(Real x, Real y, long sum)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real operator -(Real x)
		{
			if (x.RawValue == MinValue.RawValue)
				return MaxValue;
			return new Real(rawValue: -x.RawValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real operator -(Real x, Real y)
		{
			Real.DetectInfiniteSubtraction(x: x, y: y);

			long difference = x.RawValue - y.RawValue;

			return new Real(rawValue: difference);
		}

		/// <summary>
		/// Detection of overflow or underflow when attempting subtraction, requires extra consideration about whether the mathematical expectation of subtraction to behave in a certain way such as always return a number that is consistent with a fixed point formatted number based on the kFractionalBits.
		/// Not all implementations of fixed point support this kind of overflow detection.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_FIXED_POINT_ERROR_DETECTION")]
		private static void DetectInfiniteSubtraction(Real x, Real y)
		{
		}

		/// <summary>
		/// Detection of overflow or underflow, only has any meaning about whether the mathematical expectation of subtraction is reasonably expected to always return a number that is consistent with a fixed point formatted number based on the kFractionalBits 
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_FIXED_POINT_ERROR_DETECTION")]
		private static void DetectSubtractionOverflow(Real x, Real y, long difference)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real operator *(Real x, Real y)
		{
			long xl = x.RawValue;
			long yl = y.RawValue;
			
			var result = new Real(rawValue: (long)decimal.Floor(((decimal)xl) * ((decimal)yl) / kOne));

			return result;
		}

		/// <summary>
		/// Detection of overflow or underflow when attempting some kind of multiplication related function, requires extra consideration about whether the mathematical expectation of multiplication is reasonably expected to always return a number that is consistent with a fixed point formatted number based on the kFractionalBits.
		/// We have decided to use epsilon when single multiplicands are zero, instead of underflowing, even in the cases where this result is incorrect, so that there is no sudden overflow behavior between increasing numbers.
		/// In addition to this, a multiplication of a positive real value with an int value normally hits 32-bit integral precision unless the values are very large, and this is by design.
		/// Not all implementations of fixed point support this kind of overflow detection.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_FIXED_POINT_ERROR_DETECTION")]
		private static void DetectInfinityAndEpsilonMultiplication(Real x, Real y)
		{
		}

		/// <summary>
		/// Detection of overflow or underflow when attempting some kind of multiplicative function, only has meaning about whether the mathematical expectation of multiplication is reasonably expected to always return a number that is consistent with a fixed point formatted number based on the kFractionalBits
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_FIXED_POINT_ERROR_DETECTION")]
		private static void DetectMultiplicationOverflow(Real x, Real y, long highhigh, long sum, bool overflow) {
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real operator /(Real x, Real y)
		{
			if (y == Real.Zero)
			{
				if (x.RawValue == 0)
					return NaN;
				return (x.RawValue >= 0) == (y.RawValue >= 0) ? MaxValue : MinValue;
			}

			long rawValue = x.RawValue;
			long rawValue2 = y.RawValue;
			decimal quotient = decimal.Floor(((decimal)rawValue * kOne) / rawValue2);
			if (quotient > long.MaxValue || quotient < long.MinValue)
				throw new OverflowException("Divide overflow");

			Real obj = new Real(rawValue: (long)quotient);

			Real.DetectInfinityAndEpsilonMultiplication(x: x, y: y);
			return obj;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real operator %(Real x, Real y)
		{
			if (y == Real.Zero)
				return NaN;

			Real result = new Real(rawValue: x.RawValue % y.RawValue);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real operator <<(Real x, int y)
		{
			Real result = new Real(rawValue: x.RawValue * (long)System.Math.Pow(2, y));
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real operator >>(Real x, int y)
		{
			Real result = new Real(rawValue: x.RawValue / (long)System.Math.Pow(2, y));
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(Real x, Real y)
		{
			return x.RawValue == y.RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(Real x, Number<Real> y)
		{
			return x.RawValue == ((Real)y).RawValue;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(Number<Real> x, Real y)
		{
			return ((Real)x).RawValue == y.RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(Real x, Real y)
		{
			return x.RawValue != y.RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(Real x, Number<Real> y)
		{
			return x.RawValue != ((Real)y).RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(Number<Real> x, Real y)
		{
			return ((Real)x).RawValue != y.RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Obsolete("The result of the expression is always 'false' since a value of type 'Real' is never equal to 'null'", true)]
		public static bool operator ==(Real a, Real? b)
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Obsolete("The result of the expression is always 'true' since a value of type 'Real' is never equal to 'null'", true)]
		public static bool operator !=(Real a, Real? b)
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Obsolete("The result of the expression is always 'false' since a value of type 'Real' is never equal to 'null'", true)]
		public static bool operator ==(Real? a, Real b)
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Obsolete("The result of the expression is always 'true' since a value of type 'Real' is never equal to 'null'", true)]
		public static bool operator !=(Real? a, Real b)
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >=(Real x, Real y)
		{
			return x.RawValue >= y.RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <=(Real x, Real y)
		{
			return x.RawValue <= y.RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >(Real x, Real y)
		{
			return x.RawValue > y.RawValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <(Real x, Real y)
		{
			return x.RawValue < y.RawValue;
		}

		#endregion

		#region conversions and forwards the other files call

		/// <summary>
		/// Iterations of the bit-by-bit and Newton loops in <see cref="Math"/>: one a fractional bit.
		/// </summary>
		internal const int kIterations = kFractionalBits;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static implicit operator Real(int value) => FromInt(value: value);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static explicit operator Real(long value) => FromLong(value: value);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static explicit operator int(Real value) => IntValue(number: value);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static explicit operator float(Real value) => UnsafeFloatValue(number: value);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Abs(Real value) => Math.Abs(value);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Sign(Real value) => Math.Sign(value);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Min(Real x, Real y) => Math.Min(x, y);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Min(Real x, Real y, Real z) => Math.Min(Math.Min(x, y), z);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Max(Real x, Real y) => Math.Max(x, y);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Clamp(Real value, Real min, Real max) => Math.Clamp(value, min, max);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real Lerp(Real from, Real to, Real t) => Math.Lerp(from, to, t);

		#endregion
	}
}

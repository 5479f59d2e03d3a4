/*
 * Whole-number calculator that Number<int> uses. Arithmetic, comparison and shifts are plain C#
 * int operators. Trigonometry, powers and roots are computed in double through System.Math and
 * then truncated toward zero by the (int) cast, so those results are whole numbers. The constants
 * follow the same rule, so PI is 3.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Numerics
{
	public class IntCalculator : ICalculator<int>
	{
		/// <summary>
		/// π truncated to an integer.
		/// </summary>
		public int PI
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => 3;
		}

		public int Zero
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => 0;
		}

		public int One
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => 1;
		}

		public int MinValue
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => int.MinValue;
		}

		public int MaxValue
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => int.MaxValue;
		}

		/// <summary>
		/// Overflow follows the build's checked setting. When unchecked, int.MaxValue + 1 wraps to
		/// int.MinValue.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Add(int a, int b) => a + b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Subtract(int a, int b) => a - b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Multiply(int a, int b) => a * b;

		/// <summary>
		/// The result truncates toward zero, so -7 / 2 gives -3. A divisor of 0 throws
		/// DivideByZeroException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Divide(int a, int b) => a / b;

		/// <summary>
		/// When unchecked, negating int.MinValue gives int.MinValue again.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Negate(int value) => -value;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(int a, int b) => a == b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool LessThan(int a, int b) => a < b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool GreaterThan(int a, int b) => a > b;

		/// <summary>
		/// C# uses only the low 5 bits of the count, so 1 &lt;&lt; 33 gives 2. Right shift keeps
		/// the sign, so -8 &gt;&gt; 1 gives -4.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int LeftShift(int left, int right) => left << right;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int RightShift(int left, int right) => left >> right;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Increment(int value) => value + 1;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Decrement(int value) => value - 1;

		/// <summary>
		/// The sine of an integer is truncated, so it can only come out as -1, 0 or 1. For example,
		/// Sin(1) ≈ 0.84 gives 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Sin(int radians) => (int)System.Math.Sin(radians);

		/// <summary>
		/// Asin(1) ≈ 1.57 gives 1. Inputs outside [-1, 1] give NaN before the cast.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Asin(int radians) => (int)System.Math.Asin(radians);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Cos(int radians) => (int)System.Math.Cos(radians);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Acos(int radians) => (int)System.Math.Acos(radians);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Tan(int radians) => (int)System.Math.Tan(radians);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Atan2(int y, int x) => (int)System.Math.Atan2(y, x);

		/// <summary>
		/// Negative powers fall below 1 and truncate. For example, Pow(2, -1) = 0.5 gives 0, while
		/// Pow(2, 10) gives 1024.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Pow(int value, int power) => (int)System.Math.Pow(value, power);

		/// <summary>
		/// For example, Sqrt(10) ≈ 3.16 truncates to 3.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Sqrt(int value) => (int)System.Math.Sqrt(value);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int FromInt(int value) => value;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int ToInt(int value) => value;

		/// <summary>
		/// Integers above 2^24 may round, so 16777217 becomes 16777216f.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public float ToFloat(int value) => value;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real ToReal(int value) => value;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Min(int a, int b) => a < b ? a : b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Max(int a, int b) => a > b ? a : b;
	}
}

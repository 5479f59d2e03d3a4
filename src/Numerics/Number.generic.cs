/*
 * A generic number that wraps a struct value and sends every arithmetic, comparison, shift and
 * math operation to a calculator object for that value type. NumberManager picks the calculator
 * once per closed TValue: IntCalculator for int, RealCalculator for Q64.Real, and null for any
 * other type. Number's static constructor copies that choice into sCalculator. Implicit
 * conversions run both ways between Number and TValue. This lets calculator results, which are
 * TValue, come back as Number, and lets a Number be passed where the calculator expects TValue.
 * Integer operands in mixed operators first go through the calculator's FromInt.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics
{
	/// <summary>
	/// default(Number&lt;TValue&gt;) holds default(TValue), which is 0 for both supported types,
	/// without passing through any constructor.
	/// </summary>
	public struct Number<TValue> : System.IEquatable<Number<TValue>> where TValue : struct, System.IEquatable<TValue>
	{
		/// <summary>
		/// This is the only instance state, and equality, hashing and ToString all read it
		/// directly.
		/// </summary>
		private TValue mValue;
		/// <summary>
		/// There is one calculator per closed generic type, shared by every value of that TValue.
		/// It is null when TValue is neither int nor Q64.Real, and then every member that uses it
		/// throws NullReferenceException.
		/// </summary>
		private static ICalculator<TValue> sCalculator;

		/// <summary>
		/// Each constant property returns the calculator's TValue, which the implicit conversion
		/// wraps into a Number.
		/// </summary>
		public static Number<TValue> PI
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => sCalculator.PI;
		}
		public static Number<TValue> Zero
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => sCalculator.Zero;
		}
		public static Number<TValue> One
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => sCalculator.One;
		}
		public static Number<TValue> MinValue
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => sCalculator.MinValue;
		}
		public static Number<TValue> MaxValue
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => sCalculator.MaxValue;
		}

		/// <summary>
		/// This runs before the first static member is used, and operators are static members. It
		/// copies the calculator that NumberManager's field initializer has already chosen.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static Number() => sCalculator = NumberManager<TValue>.Calculator;

		/// <summary>
		/// The constructor is private, so the implicit conversion from TValue is the only way to
		/// build a non-default value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Number(TValue value) => mValue = value;

		// -------------------------------------------- IMPLICIT CONVERSION --------------------------------------------

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static implicit operator Number<TValue>(TValue value) => new Number<TValue>(value);

		/// <summary>
		/// Calls such as Negate, the shifts, Increment, Decrement and Sqrt pass a Number where the
		/// calculator expects TValue, and this conversion unwraps it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static implicit operator TValue(Number<TValue> number) => number.mValue;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString() => mValue.ToString();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int ToInt() => sCalculator.ToInt(mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public float ToFloat() => sCalculator.ToFloat(mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Q64.Real ToReal() => sCalculator.ToReal(mValue);

		// -------------------------------------------- OPERATORS - ARITHMETIC --------------------------------------------

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator +(Number<TValue> a, Number<TValue> b) => sCalculator.Add(a.mValue, b.mValue);
		/// <summary>
		/// The int operand is turned into TValue with FromInt before the same calculator operation
		/// runs. For example, a Real 2.5 + 1 becomes Add(2.5, FromInt(1)).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator +(Number<TValue> a, int b) => sCalculator.Add(a.mValue, sCalculator.FromInt(b));
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator +(int a, Number<TValue> b) => sCalculator.Add(sCalculator.FromInt(a), b.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator -(Number<TValue> a, Number<TValue> b) => sCalculator.Subtract(a.mValue, b.mValue);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator -(Number<TValue> a, int b) => sCalculator.Subtract(a.mValue, sCalculator.FromInt(b));
		/// <summary>
		/// Operand order is kept, so 10 - x computes FromInt(10) - x and not x - 10.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator -(int a, Number<TValue> b) => sCalculator.Subtract(sCalculator.FromInt(a), b.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator *(Number<TValue> a, Number<TValue> b) => sCalculator.Multiply(a.mValue, b.mValue);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator *(Number<TValue> a, int b) => sCalculator.Multiply(a.mValue, sCalculator.FromInt(b));
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator *(int a, Number<TValue> b) => sCalculator.Multiply(sCalculator.FromInt(a), b.mValue);

		/// <summary>
		/// Division by zero and rounding follow the calculator. For int this is C# integer
		/// division, which truncates.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator /(Number<TValue> a, Number<TValue> b) => sCalculator.Divide(a.mValue, b.mValue);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator /(Number<TValue> a, int b) => sCalculator.Divide(a.mValue, sCalculator.FromInt(b));
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator /(int a, Number<TValue> b) => sCalculator.Divide(sCalculator.FromInt(a), b.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator -(Number<TValue> number) => sCalculator.Negate(number);

		// -------------------------------------------- OPERATORS - COMPARISON --------------------------------------------

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object obj) => (obj is Number<TValue>) ? Equals(this.mValue, ((Number<TValue>)obj).mValue) : base.Equals(obj);

		/// <summary>
		/// The hash uses the same field as equality, so equal numbers hash alike.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode() => mValue.GetHashCode();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(Number<TValue> other) => Equals(this.mValue, other.mValue);

		/// <summary>
		/// Equality uses IEquatable&lt;TValue&gt;.Equals directly and does not go through the
		/// calculator.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(Number<TValue> a, Number<TValue> b) => a.mValue.Equals(b.mValue);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(Number<TValue> a, Number<TValue> b) => !a.mValue.Equals(b.mValue);
		/// <summary>
		/// Ordering goes through the calculator. Mixed int overloads convert the int with FromInt
		/// first.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <(Number<TValue> a, Number<TValue> b) => sCalculator.LessThan(a.mValue, b.mValue);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <(Number<TValue> a, int b) => sCalculator.LessThan(a.mValue, sCalculator.FromInt(b));
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <(int a, Number<TValue> b) => sCalculator.LessThan(sCalculator.FromInt(a), b.mValue);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >(Number<TValue> a, Number<TValue> b) => sCalculator.GreaterThan(a.mValue, b.mValue);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >(Number<TValue> a, int b) => sCalculator.GreaterThan(a.mValue, sCalculator.FromInt(b));
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >(int a, Number<TValue> b) => sCalculator.GreaterThan(sCalculator.FromInt(a), b.mValue);

		// -------------------------------------------- BITSHIFT --------------------------------------------

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator <<(Number<TValue> left, int right) => sCalculator.LeftShift(left, right);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator >>(Number<TValue> left, int right) => sCalculator.RightShift(left, right);

		// -------------------------------------------- INCREMENT / DECREMENT --------------------------------------------

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator ++(Number<TValue> number) => sCalculator.Increment(number);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> operator --(Number<TValue> number) => sCalculator.Decrement(number);

		// -------------------------------------------- MATHF --------------------------------------------

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Sin(Number<TValue> number) => sCalculator.Sin(number.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Asin(Number<TValue> number) => sCalculator.Asin(number.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Cos(Number<TValue> number) => sCalculator.Cos(number.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Acos(Number<TValue> number) => sCalculator.Acos(number.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Tan(Number<TValue> number) => sCalculator.Tan(number.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Atan2(Number<TValue> y, Number<TValue> x) => sCalculator.Atan2(y.mValue, x.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Pow(Number<TValue> number, Number<TValue> power) => sCalculator.Pow(number.mValue, power.mValue);
		/// <summary>
		/// The int base is converted with FromInt, and the exponent stays a Number.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Pow(int value, Number<TValue> power) => sCalculator.Pow(sCalculator.FromInt(value), power);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Sqrt(Number<TValue> number) => sCalculator.Sqrt(number);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Min(Number<TValue> a, Number<TValue> b) => sCalculator.Min(a.mValue, b.mValue);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Max(Number<TValue> a, Number<TValue> b) => sCalculator.Max(a.mValue, b.mValue);

		/// <summary>
		/// This gives the same result as the + operator, offered as a named method.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Number<TValue> Add(Number<TValue> a, Number<TValue> b) => sCalculator.Add(a.mValue, b.mValue);
	}

	/// <summary>
	/// Hands each <see cref="Number{TValue}"/> the calculator of its value type.
	/// </summary>
	internal static class NumberManager<TValue> where TValue : struct, System.IEquatable<TValue>
	{
		/// <summary>
		/// The intermediate cast to object is needed because C# cannot convert IntCalculator
		/// directly to ICalculator&lt;TValue&gt; while TValue is open. The typeof checks run once
		/// per closed type, when the type initializes.
		/// </summary>
		public static readonly ICalculator<TValue> Calculator =
			(ICalculator<TValue>)(typeof(TValue) == typeof(int) ? (object)new IntCalculator()
				: typeof(TValue) == typeof(Q64.Real) ? new RealCalculator() : null);
	}
}

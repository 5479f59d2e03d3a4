/*
 * Float math helpers for single-precision values. Most functions pass the argument to System.Math
 * as a double and cast the result back to float. The class also keeps unit-conversion constants
 * and a few operations written out by hand: sign, min/max, clamp, lerp and a tolerant equality
 * test. BigEnough is built on Approximately, and Approximately is built on Abs and Max, so
 * changing those helpers changes the equality rule. The class is partial, and Sin and Sqrt here
 * are the ones used by SinCos and SqrtTwo.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Float
{
	public static partial class Mathf
	{
		private static System.Random sRandomizer;

		public const float PI = 3.1415927f;
		public const float TwoPI = Mathf.PI * 2f;
		public const float RadiansToDegrees = 57.295776f;
		public const float DegreesToRadians = 0.017453292f;
		public const float DegreesInCircle = 360;
		public const float MetersPerSecondToKmPerHour = 3.6f;
		/// <summary>
		/// The reciprocal of MetersPerSecondToKmPerHour, since 1 / 3.6 ≈ 0.2777778.
		/// </summary>
		public const float KmPerHourToMetersPerSecond = 0.2777778f;
		public const float MaxPrecision = 0.001f;
		/// <summary>
		/// This is computed in double once, when the type initializes, and then narrowed to float,
		/// so it cannot be a const.
		/// </summary>
		public static readonly float SqrtTwo = (float)System.Math.Sqrt(2f);
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SinCos(float radians, out float sin, out float cos)
		{
			sin = Mathf.Sin(radians);
			// Cosine comes from the identity cos(x) = sin(x + π/2), with the offset written as a
			// float literal. For example, radians 0 gives Sin(1.5707964) = 1.
			cos = Mathf.Sin(radians + 1.57079637f);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Exp(float value) => (float)System.Math.Exp(value);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Log(float value) => (float)System.Math.Log(value);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Sin(float radians) => (float)System.Math.Sin(radians);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Asin(float radians) => (float)System.Math.Asin(radians);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Pow(float value, float power) => (float)System.Math.Pow(value, power);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Cos(float radians) => (float)System.Math.Cos(radians);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Acos(float radians) => (float)System.Math.Acos(radians);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Tan(float radians) => (float)System.Math.Tan(radians);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Atan(float f) => (float)System.Math.Atan(f);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Atan2(float y, float x) => (float)System.Math.Atan2(y, x);
		/// <summary>
		/// Zero and negative zero both give 1, because -0f &gt;= 0f is true. NaN gives -1, because
		/// every comparison with NaN is false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Sign(float f) => f >= 0f ? 1f : -1f;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void PointOnCircle(float radians, float radius, out float x, out float y)
		{
			// The angle is measured from the +x axis toward +y. For example, radians π/2 and
			// radius 2 give x ≈ 0 and y = 2.
			x = Mathf.Cos(radians) * radius;
			y = Mathf.Sin(radians) * radius;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Sqrt(float f) => (float)System.Math.Sqrt(f);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Ceiling(float f) => (float)System.Math.Ceiling(f);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Floor(float f) => (float)System.Math.Floor(f);
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Abs(float f) => System.Math.Abs(f);
		/// <summary>
		/// With NaN the result depends on argument order: Min(NaN, 1) returns 1, while Min(1, NaN)
		/// returns NaN. Max behaves the same way.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Min(float a, float b) => a < b ? a : b;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Max(float a, float b) => a > b ? a : b;
		/// <summary>
		/// The method does not check that min &lt;= max. For example, f 5 with bounds 0 and 3
		/// returns 3, and any f below min returns min.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Clamp(float f, float min, float max) => f < min ? min : (f > max ? max : f);

		/// <summary>
		/// A value counts as zero only when Approximately would call it equal to zero. For any
		/// nonzero value the relative term is smaller than the value itself, so only magnitudes
		/// below 8 × float.Epsilon return false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool BigEnough(float value) => !Mathf.Approximately(value, 0f);

		/// <summary>
		/// This form returns from exactly at t = 0 and to exactly at t = 1. t is not clamped, so
		/// values outside [0, 1] extrapolate. For example, from 2, to 6 and t 0.25 give 2·0.75 +
		/// 6·0.25 = 3.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Lerp(float from, float to, float t) => from * (1f - t) + (to * t);

		/// <summary>
		/// The tolerance is relative: 1e-6 times the larger magnitude, with a floor of 8 ×
		/// float.Epsilon so that values near zero still compare. For example, 1000 and 1000.0005
		/// differ by 0.0005, which is below 0.001, so they are equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool Approximately(float oneValue, float otherValue) => Mathf.Abs(otherValue - oneValue) < Mathf.Max(1E-06f * Mathf.Max(Mathf.Abs(oneValue), Mathf.Abs(otherValue)), float.Epsilon * 8f);
	}
}

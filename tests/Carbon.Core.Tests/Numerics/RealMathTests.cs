/*
 * Checks the fixed-point Real type and its Math library: arithmetic, shifts, comparisons, division
 * by zero, parsing and formatting, and the Number wrapper. It then checks square roots,
 * trigonometry, exponentials and rounding against known values. D and Near are internal so the
 * other numeric test classes can import them statically. Near compares within an absolute
 * tolerance, and the larger magnitudes pass wider tolerances.
 */
using System.Globalization;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Xunit;
using Math = Carbon.Core.Numerics.Q64.Math;

namespace Carbon.Core.Tests.Numerics
{
    public class RealMathTests
    {
        /// <summary>
        /// The double is used only to compare against literals in the assertions.
        /// </summary>
        internal static double D(Real value) => Real.UnsafeDoubleValue(value);

        /// <summary>
        /// An absolute tolerance, with inclusive bounds on both sides.
        /// </summary>
        internal static void Near(double expected, Real actual, double tolerance = 1e-6) =>
            Assert.InRange(D(actual), expected - tolerance, expected + tolerance);

        [Fact]
        public void RealArithmeticComparisonParseAndFormat()
        {
            Real a = Real.FromRational(7, 2);
            Assert.Equal(3.5, D(a));
            Assert.Equal(5.25, D(a * Real.FromRational(3, 2)));
            Assert.Equal(1.75, D(a / 2));
            Assert.Equal(0.5, D(a % 1));
            Assert.Equal(14.0, D(a << 2));
            // Shifting Epsilon left by 32 gives One, so One is 2^32 raw units and the type has 32
            // fractional bits.
            Assert.Equal(Real.One, Real.Epsilon << 32);
            Assert.Equal(Real.Epsilon, Real.One >> 32);
            Assert.True(a > 3 && a < 4 && -a < 0);
            Assert.Equal(3, (int)a);
            Assert.Equal(0.25, D(Real.Hundredth(25)));
            Assert.True(Real.IsNaN(Real.Zero / Real.Zero));
            Assert.Equal(Real.MaxValue, Real.One / Real.Zero);
            Assert.True(Real.TryParse("2.75", NumberStyles.Number, CultureInfo.InvariantCulture, out Real parsed));
            Assert.Equal(2.75, D(parsed));
            Assert.False(Real.TryParse("x", NumberStyles.Number, CultureInfo.InvariantCulture, out _));
            // 2147483648 is 2^31, which parsing is expected to reject as out of range.
            Assert.False(Real.TryParse("2147483648", NumberStyles.Number, CultureInfo.InvariantCulture, out _));
            Assert.Equal("2.75", parsed.ToString(CultureInfo.InvariantCulture));
            // Wrapping a Real in Number keeps equality with the raw value. Adding a plain 3 to
            // Number of 5 gives 8 for both Real and int.
            Assert.True(parsed == (Number<Real>)parsed);
            Assert.Equal(8, (int)((Number<Real>)Real.FromInt(5) + 3).ToInt());
            Assert.Equal(8, ((Number<int>)5 + 3).ToInt());
        }

        [Fact]
        public void SqrtIsRightOverTheRange()
        {
            Near(1.41421356, Math.Sqrt(2));
            // The root of 1e9 is about 31622.78. Its absolute error is larger than for small
            // inputs, hence the 1e-3 tolerance.
            Near(31622.7766, Math.Sqrt(1000000000), 1e-3);
            Near(0.001, Math.Sqrt(Real.UnsafeFromDouble(0.000001)));
        }

        [Fact]
        public void TrigonometryAndInverses()
        {
            Near(0.84147098, Math.Sin(1));
            Near(0.54030231, Math.Cos(1));
            Near(1.55740772, Math.Tan(1));
            // asin(1/2) = π/6, and acos(1/2) = π/3.
            Near(0.52359878, Math.Asin(Real.Half), 1e-7);
            Near(1.04719755, Math.Acos(Real.Half), 1e-7);
            Near(-0.52359878, Math.Asin(-Real.Half), 1e-7);
            // This covers an arctangent argument above 1 (3/2) as well as one below 1.
            Near(0.98279372, Math.Atan(Real.FromRational(3, 2)), 1e-7);
            Near(0.46364761, Math.Atan(Real.Half), 1e-7);
            // Both arguments negative lands in the third quadrant: −3π/4.
            Near(-2.35619449, Math.Atan2(-1, -1), 1e-7);
            // Here x < 0 and y > 0, which is the second quadrant: π − atan(1/2) = 3.14159 −
            // 0.46365 = 2.67795.
            Near(2.67794504, Math.Atan2(1, -2), 1e-7);
        }

        [Fact]
        public void ExponentsAndLogarithms()
        {
            Near(1.44269504, Math.Log2E, 1e-9);
            Near(0.69314718, Math.LN2, 1e-9);
            Near(1.41421356, Math.Exp2(Real.Half));
            // 2^3.5 = 8·√2 ≈ 11.3137. The larger magnitude gets the wider tolerance.
            Near(11.3137085, Math.Exp2(Real.FromRational(7, 2)), 1e-5);
            Near(0.25, Math.Exp2(-2));
            Near(1.5849625, Math.Log2(3));
            Near(-1, Math.Log2(Real.Half));
            Near(2.71828183, Math.Exp(1));
            Near(2.30258509, Math.Log(10));
            Near(9, Math.Pow(3, 2), 1e-5);
            // A negative base with a whole exponent must keep the sign: (−2)³ = −8.
            Near(-8, Math.Pow(-2, 3), 1e-5);
            Near(0.25, Math.Pow(Real.FromInt(4), -1), 1e-6);
            Near(2, Math.Pow(Real.FromInt(8), Real.FromRational(1, 3)), 1e-5);
        }

        [Fact]
        public void RoundingClampingAndQuadratic()
        {
            Real v = Real.FromRational(-7, 2);
            Assert.Equal(-4.0, D(Math.Floor(v)));
            Assert.Equal(-3.0, D(Math.Ceiling(v)));
            Assert.Equal(4.0, D(Math.Round(Real.FromRational(37, 10))));
            // The second bound is above the third here, and the expected result is 2.
            Assert.Equal(2.0, D(Math.Clamp(5, 2, 1)));
            Assert.Equal(2.5, D(Math.Lerp(2, 3, Real.Half)));
            Assert.Equal(2.0, D(Math.ApproachValueAtRate(0, 10, 2, 5, 1)));
            // 7 wraps into [0, 3) as 7 − 2·3 = 1.
            Assert.Equal(1.0, D(Math.Repeat(7, 3)));
            // x² − 3x + 2 = (x − 1)(x − 2), so the smaller root is 1 and the larger is 2.
            Assert.True(Math.TrySolveQuadraticEquation(1, -3, 2, out Real min, out Real max));
            Near(1, min);
            Near(2, max);
            // x² + 1 has a negative discriminant (0 − 4), so there are no real roots.
            Assert.False(Math.TrySolveQuadraticEquation(1, 0, 1, out _, out _));
        }
    }
}

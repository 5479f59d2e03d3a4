/*
 * Static helpers for the Real fixed-point type. Constants are built straight from raw bit
 * patterns, so no conversion from floating point happens at run time. Comparison, clamping and
 * wrapping helpers rest on Floor, which masks off the fraction bits. Sqrt uses Newton steps; Exp,
 * Log and Pow all go through Exp2 and Log2, which split off the integer part by bit shifting and
 * compute the fraction with a series or with repeated squaring. Sine and cosine come from a Taylor
 * series after wrapping the angle, arcsine from a polynomial, and arctangent is derived from
 * arcsine.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// Utility class containing constants, lookup tables and some basic mathematical functions for fixed-point calculations.
    /// </summary>
    public static class Math
    {
        /// <summary>
        /// Global constants.
        /// </summary>
        public static readonly Real OneFourth         = new Real(Real.kOne >> 2);
        /// <summary>
        /// Derived by shifting the raw one, so it is exact; Four below doubles the raw two the same
        /// way.
        /// </summary>
        public static readonly Real Half              = new Real(Real.kOne >> 1);
        public static readonly Real Two               = new Real(Real.kTwo);
        public static readonly Real Four              = new Real(Real.kTwo << 1);
        public static readonly Real NegativeOne       = new Real(-Real.kOne);
        public static readonly Real OneTenth          = new Real(0x1999999A); // 0.1
        public static readonly Real OneHundredth      = new Real(0x28F5C28); // 0.01
        public static readonly Real OneThousandth     = new Real(0x418937); // 0.001

        /// <summary>
        /// The raw long constants are compile-time consts, so these fields can use them even though
        /// they are declared further down.
        /// </summary>
        public static readonly Real PI                = new Real(kPi);
        public static readonly Real TwoPI             = new Real(kPiTimes2);
        public static readonly Real HalfPI            = new Real(kPiOver2);
        public static readonly Real PIOverFour        = new Real(3373259426);
        public static readonly Real RadiansToDegrees  = new Real(kRadiansToDegrees);
        public static readonly Real DegreesToRadians  = new Real(kDegreesToRadians);
        public static readonly Real SqrtTwo           = new Real(6074001000);
        public static readonly Real InvSqrtTwo        = new Real(3037000500);
        public static readonly Real E                 = new Real(kE);
        public static readonly Real Log2E             = new Real(kLogBase2E);
        public static readonly Real LN2               = new Real(kLogBase2EInverse);
        /// <summary>
        /// 63 is placed in the integer bits, so the value is exactly 63 and MinExponentOfTwo is
        /// -63.
        /// </summary>
        public static readonly Real MaxExponentOfTwo  = new Real(63L << Real.kFractionalBits);
        public static readonly Real MinExponentOfTwo  = new Real(-63L << Real.kFractionalBits);
        /// <summary>
        /// Sets the single raw bit at kFractionalBits + (kNumBits - kFractionalBits)/2 - 1, giving
        /// 2 to the power (integer bits / 2 - 1); squaring it uses two fewer integer bits than are
        /// available, so it cannot overflow.
        /// </summary>
        public static readonly Real SqrtMaxValue      = new Real((1L << (Real.kFractionalBits+((Real.kNumBits - Real.kFractionalBits)/2)-1)));
        /// <summary>
        /// The same shift expression evaluated on an int rather than as a Real raw value.
        /// </summary>
        public static readonly int  SqrtMaxValueInt   = (1 << (Real.kFractionalBits+((Real.kNumBits - Real.kFractionalBits)/2)-1));

        /// <summary>
        /// The tolerance for the Approximately and BigEnough checks: 32 raw steps of Epsilon.
        /// </summary>
        public static readonly Real WorkingPrecision       = Real.Epsilon*32;
        /// <summary>
        /// Written as the square of 32 * Epsilon, so BigEnoughSquared can test squared lengths
        /// without taking a Sqrt.
        /// </summary>
        public static readonly Real WorkingPrecisionSq     = (Real.Epsilon*Real.Epsilon*1024);
        /// <summary>
        /// Static fields are initialised in declaration order, so this call to Round relies on Half
        /// being declared above it.
        /// </summary>
        public static readonly Real OneOverWorkingPrecision= Round(1/(Real.Epsilon*32));
        public static readonly Real Log2Infinitesmal       = -63;
        public static readonly Real Log2Epsilon            = -Real.kFractionalBits;

        // Polynomial of asin(p) = PI/2 - sqrt(1-p)*(a0 + a1*p + ... + a7*p^7), within 2e-8 (Abramowitz and Stegun 4.4.46).
        private static readonly Real[] kAsinCoefficients =
        {
            Real.UnsafeFromDecimal(1.5707963050m), Real.UnsafeFromDecimal(-0.2145988016m), Real.UnsafeFromDecimal(0.0889789874m),
            Real.UnsafeFromDecimal(-0.0501743046m), Real.UnsafeFromDecimal(0.0308918810m), Real.UnsafeFromDecimal(-0.0170881256m),
            Real.UnsafeFromDecimal(0.0066700901m), Real.UnsafeFromDecimal(-0.0012624911m)
        };

        /// <summary>
        /// Used only by QuickAtan.
        /// </summary>
        private static readonly Real kQuickAtanCoeficient  = new Real(295147905179L);

        /// <summary>
        /// Raw fixed-point bit patterns for the public Real constants above.
        /// </summary>
        private const long kE                              = 11674931554;
        private const long kPi                             = 13493037704;
        private const long kPiTimes2                       = 26986075409;
        private const long kPiOver2                        = 6746518852;
        private const long kRadiansToDegrees               = 246083499207L;
        private const long kDegreesToRadians               = 74961320L;
        private const long kLogBase2EInverse               = 2977044472L;
        private const long kLogBase2E                      = 6196328019L;

        /// <summary>
        /// Bit 31 set, given as both uint and ulong; the mask below covers the upper 32 bits of a
        /// 64-bit word.
        /// </summary>
        private const uint kMSB32BitMask_uint              = ((uint)(1) << 31);
        private const ulong kMSB32BitMask_ulong            = ((ulong)(1) << 31);
        private const ulong kHighest32BitsMask             = (ulong)(uint.MaxValue) << 32;

        internal static class LookupTable
        {
            public const int kTrigLookupSize = 1 << 4;

            public const int kExpLookupSize = 56;

            public static readonly long[] Exp2 =
            {
                0xFFB1C1943D,
                0xFF58E0F1D7,
                0xFFB1C1943D,
                0xFF8F07F113,
                0xFF8F07F113,
                0xFF8F07F113,
                0xFF8F07F113,
                0xFF58E0F1D7,
                0xFF74BCE644,
                0xFF74BCE644,
                0xFF74BCE644,
                0xFF74BCE644,
                0xFF74BCE644,
                0xFF58E0F1D7,
                0xFF74BCE644,
                0xFF990E68DA,
                0xFF990E68DA,
                0xFF990E68DA,
                0xFF990E68DA,
                0xFF861D7A97,
                0xFF861D7A97,
                0xFF861D7A97,
                0xFF990E68DA,
                0xFF990E68DA,
                0xFFAC2FE039,
                0xFF861D7A97,
                0xFFBE7F5CE5,
                0xFFBE7F5CE5,
                0xFFD159F018,
                0xFFD159F018,
                0xFFBE7F5CE5,
                0xFFE2F2A47A,
                0xFFACA50231,
                0xFFF99C37C4,
                0xFFD159F018,
                0xFF3F113B77,
                0xFFBE7F5CE5,
                0xFFA7FB5FFD,
                0xFF8FE68DC1,
                0xFF3F113B77,
                0xFFF99C37C4,
                0xFF23725D03,
                0xFF4B53FA16,
                0xFF3F113B77,
                0xFF61C05B3E,
                0xFF2F7C630B,
                0xFF00BCB71C,
                0xFF4B53FA16,
                0xFF74661211,
                0xFF00BCB71C,
                0xFF2F7C630B,
                0xFF4B53FA16,
                0xFF897FC557,
                0xFF897FC557,
                0xFF2F7C630B,
                0xFF00BCB71C
            };

            public static readonly long[] Log2 =
            {
                0x00555555,
                0x009B067B,
                0x00161982,
                0x00084FF0,
                0x000E2ADE,
                0x0020E419,
                0x001FCAC0,
                0x001D8A6F,
                0x000A52AE,
                0x002FDC6E,
                0x00FA662F,
                0x007F1BD7,
                0x00AC9252,
                0x00114992,
                0x00E34F64,
                0x0064AEC8,
                0x0014B8EF,
                0x00DA85ED,
                0x00E52DB8,
                0x0021114A,
                0x00E06F2A,
                0x006801DF,
                0x008F170F,
                0x00133E45,
                0x00571AFA,
                0x004E8F89,
                0x002D8E90,
                0x00234E2D,
                0x001B1AF2,
                0x00F40E73,
                0x00CC1CF9,
                0x00A93223,
                0x008910B8,
                0x006C41B5,
                0x0052399F,
                0x0039E3EF,
                0x0023BB29,
                0x00155F6E,
                0x00036186,
                0x00F048D1,
                0x00D2EE7A,
                0x00B6C5E7,
                0x0099D469,
                0x007D070C,
                0x00618B34,
                0x0045EE27,
                0x002A8626,
                0x000F03D6,
                0x00F1E009,
                0x00CA22F4,
                0x00A235FC,
                0x007A5AB6,
                0x005287DF,
                0x002AC94B,
                0x00031467,
                0x00DA5B6A,
            };

            public static readonly long[] Sin =
            {
                1L << Real.kFractionalBits,
                0xF569F9,
                0xDB7FD1,
                0xBB254C,
                0x97CBE4,
                0x6AD3AA,
                0x42BC51,
                0x216119,
                0x00
            };
        }

        #region Range and Sign Comparisons
        /// <summary>
        /// Zero counts as positive, so Sign(0) is 1, not 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static Real Sign(Real value) { return (value >= 0 ? 1 : -1); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static int IntSign(Real value) { return (value >= 0 ? 1 : -1); }
        /// <summary>
        /// For int.MinValue the negation overflows in an unchecked context and the result stays
        /// negative.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static int IntAbs(int value) { if (value < 0) return -value; else return value; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static Real Abs(Real value) { if (value < 0) return -value; else return value; }
        /// <summary>
        /// Masking off the fraction rounds toward negative infinity in two's complement, e.g. -1.25
        /// becomes -2 and 1.75 becomes 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static Real Floor(Real value) { return new Real(value.RawValue & ~Real.kLowest32BitsMask); }
        /// <summary>
        /// Adds the largest value below one before flooring: 2.0 stays 2, while 2.1 becomes 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static Real Ceiling(Real value) { return Floor(value + new Real(Real.kLowest32BitsMask)); }
        /// <summary>
        /// The small subtraction makes an exact positive half round down, so 2.5 gives 2; the
        /// negative branch gives floor(-2.5 + 0.5) = -2, so halves go toward zero on both sides.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static Real Round(Real value) { if (value < 0) return Floor(value + Half); else return Floor(value + Half - Real.UnsafeFromDouble(0.000000001)); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static Real Min(Real x, Real y) { return (x < y) ? x : y; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static int Min(int x, int y) { return (x < y) ? x : y; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static Real Max(Real x, Real y) { return (x > y) ? x : y; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static int Max(int x, int y) { return (x > y) ? x : y; }
        #endregion

        #region Range Clamping
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static void MinMax(Real value1, Real value2, out Real minStore, out Real maxStore)
        {
            // On ties both outputs get the same value.
            minStore = Min(value1, value2);
            maxStore = Max(value1, value2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Clamp(Real f, Real min, Real max)
        {
            // Reversed bounds are swapped rather than rejected, so Clamp(5, 10, 0) gives 5 and
            // Clamp(-3, 10, 0) gives 0.
            if (min > max)
            {
                Real swap = min; min = max; max = swap;
            }
            return Min(Max(f, min), max);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static int Clamp(int i, int min, Int32 max)
        {
            if (min > max)
            {
                Int32 swap = min; min = max; max = swap;
            }
            return Min(Max(i, min), max);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Clamp01(Real f)
        {
            // The int literals convert implicitly to Real.
            return Clamp(f, 0, 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Repeat(Real f, Real length)
        {
            // Wraps into [0, length) even for negative input: Repeat(-1, 4) gives -1 -
            // Floor(-0.25) * 4 = -1 + 4 = 3.
            return f - Floor(f / length) * length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Repeat(Real f, Real min, Real max)
        {
            if (min > max)
            {
                Real swap = min; min = max; max = swap;
            }
            // Shifts by whole multiples of the span into [min, max): with f 7, min 2 and max 5,
            // Floor(5/3) is 1, so the result is 7 - 3 = 4.
            return f - Floor((f - min) / (max - min)) * (max -min);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static bool BigEnough(Real value)
        {
            // Strictly greater, so a magnitude exactly equal to WorkingPrecision counts as too
            // small.
            return Abs(value) > WorkingPrecision;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool BigEnoughPositiveValue(Real positiveValue)
        {
            // This and PositiveAndBigEnoughValue use the same expression; any negative input gives
            // false.
            return positiveValue > WorkingPrecision;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PositiveAndBigEnoughValue(Real value)
        {
            return value > WorkingPrecision;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Approximately(Real value, Real other)
        { return Abs(value - other) < WorkingPrecision; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GreaterThanOrApproximately(Real value, Real other)
        { return other <= value || Approximately(value,other); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SmallerThanOrApproximately(Real value, Real other)
        { return value <= other || Approximately(value,other); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool BigEnoughSquared(Real valueSquared)
        {
            return Abs(valueSquared) > WorkingPrecisionSq;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static bool IsInfinity(Real value) { return value.RawValue == long.MaxValue || value.RawValue == long.MinValue; }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static bool IsNegativeInfinity(Real value) { return value < 0 && IsInfinity(value); }
       
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static bool IsPositiveInfinity(Real value) { return value > 0 && IsInfinity(value); }
        #endregion

        #region Interpolation
        /// <summary>
        /// Linearly interpolates between two values.
        /// </summary>
        /// <param name="from">Value to interpolate from.</param>
        /// <param name="to">Value to interpolate towards.</param>
        /// <param name="t">0.0 to 1.0 value representing the amount of interpolation.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Lerp(Real from, Real to, Real t)
        {
            // t is not clamped, so t outside 0..1 extrapolates: Lerp(2, 4, 1.5) gives 5.
            return from + ((to - from) * t);
        }

        /// <summary>
        /// Calculates the linear parameter t that produces the interpolant value within the range [a, b].
        /// </summary>
        /// <param name="from">Float start value.</param>
        /// <param name="to">Float end value.</param>
        /// <param name="value">Float value between the start and end values.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real InverseLerp(Real from, Real to, Real value)
        {
            // Equal endpoints return 0 instead of dividing by zero; otherwise the result is
            // clamped, so InverseLerp(2, 4, 5) gives 1.
            if (from != to)
                return Clamp01((value - from) / (to - from));
            else
                return 0;
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real ApproachValueAtRate(Real from, Real to, Real rate, Real t)
        {
            // The step is t*rate, capped at the remaining distance: from 2 toward 5 at rate 1
            // gives 4 for t = 2 and 5 for t = 5.
            return from + Math.Min(t*rate,to - from);
        }

        /// <summary>
        /// Moves a from starting value to a to value by a rate during a time period specified by t.
        /// Will typically be used to approach a desired value by a rate, such as water level increase.
        /// If value is above the to value, will clamp at to value. Does not require a target value.
        /// </summary>
        /// <param name="from">Start value.</param>
        /// <param name="to">High target value.</param>
        /// <param name="increaseRate">Increase rate, to target value.</param>
        /// <param name="decreaseRate">Decrease rate, to low value.</param>
        /// <param name="t">Time period.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real ApproachValueAtRate(Real from, Real to, Real increaseRate, Real decreaseRate, Real t)
        {
            // increaseRate applies while from is below to; otherwise decreaseRate is passed on.
            return ApproachValueAtRate(from,to, from < to ? increaseRate : decreaseRate,t);
        }

        /// <summary>
        /// Newton-Raphson approximation of a square root.
        /// Presumes the value is a Positive Number [ >=0 ]
        /// </summary>
        /// <param name="value">Argument whose positive square root to find. Presumed to be >= 0.</param>
        /// <returns>Positive square root of the given argument.</returns>
        /// <see cref="https://en.wikipedia.org/wiki/Newton%27s_method"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real Sqrt(Real value)
        {
            Real result;

            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (value == 0 || value == 1)
            {
                // Returning early for 0 also keeps the loop from dividing by a zero estimate.
                return value;
            }

            if (value < 0)
            {
                // Negative input is treated as its absolute value.
                value = -value;
            }

            // The first estimate is the value itself, so large inputs need more of the fixed
            // kIterations steps to settle.
            result = value;

            for (int i = Real.kIterations; i-- > 0; )
            {
                // Newton step x = (x + v/x)/2; for v = 4 the estimates run 4, 2.5, 2.05, about
                // 2.0006, approaching 2.
                result = (result + value/result)*Half;
            }

            return result;
        }

        /// <summary>
        /// Presumes E.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real Exp(Real value)
        {
            // Uses e^v = 2^(v * log2 e), so accuracy and overflow follow Exp2.
            return Exp2(Log2E*value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Log(Real value)
        {
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (value == Real.Zero) return Real.MinValue;
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            else if (value == Real.One) return Real.Zero;
            else return Log2(value)*LN2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Log(Real value, Real logBase)
        {
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (value == Real.Zero) return Real.MinValue;
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            else if (value == Real.One) return Real.Zero;
            else return Log2(value)/Log2(logBase);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real Pow(Real value, Real exponent)
        {
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (value == Real.Zero)
            {
                // Zero raised to a negative power returns Real.MinValue; any other exponent gives
                // zero.
                if (exponent < 0) return Real.MinValue;
                else return Real.Zero;
            }
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            else if (value == Two)
            {
                // Base two skips Log2 and goes straight to Exp2.
                return Exp2(exponent);
            }
            else return Exp2(Log2(value)*exponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real Pow(Real value, int exponent)
        {
            // Same zero rules as the Real overload, tested on the raw value.
            if (value.RawValue == 0)
            {
                if (exponent < 0) return Real.MinValue;
                else return Real.Zero;
            }
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            else if (value == Two)
            {
                return Exp2(exponent);
            }
            bool reciprocal = exponent < 0;
            // Works with the magnitude and takes the reciprocal at the end, so Exp2 only sees a
            // non-negative multiple of Log2.
            exponent = IntAbs(exponent); // Support for too low exponents failing.
            // An odd exponent keeps a negative base's sign: (-2)^3 gives -1 * 2^(1*3) = -8, and
            // (-2)^-3 then gives 1 / -8.
            Real negative
                    = (
                    Sign(value) == -1 && (0b01 & exponent) == 1) ? -1 : 1;
            Real power = negative*Exp2(Log2(Abs(value))*exponent);
            return reciprocal ? Real.One / power : power;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPowerOfTwo(ulong x)
        {
            // Clearing the lowest set bit leaves zero only for a single-bit value: 8 & 7 is 0, 6 &
            // 5 is 4. Zero also returns true.
            return (x & (x - 1)) == 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real Exp2(Real exponent)
        {
            // avoiding negative values is a little bit hard. If desired, use unsigned fixed point for only the exponent so that it can't go wrong.
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (exponent == Real.Zero)   return Real.One;
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (exponent == Real.One)    return Two;
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (exponent == Two)    return Four;


            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (exponent < 0) return Real.One / Exp2(-exponent);
            
            // Separate integral and fractional part.
            long intPart = exponent.RawValue >> Real.kFractionalBits;

            // An integral part of >=31 will always overflow.
            if (intPart >= Real.kFractionalBits - 1) return Real.MaxValue;

            // 2^fraction = e^(fraction*ln2), whose Taylor series is within the precision after a few terms.
            Real x = Real.Frac(exponent) * LN2;
            Real term = Real.One;
            Real result = Real.One;
            // Adds Taylor terms until one rounds to a raw zero; the number of terms depends on the
            // fraction, not on a fixed count.
            for (int i = 1; term.RawValue != 0; ++i)
            {
                term = term * x / i;
                result += term;
            }
            // Multiplying by 2^intPart is a left shift of the raw value: Exp2(3.5) computes about
            // 1.41421 from the fraction and shifts it by 3 to about 11.3137.
            return new Real(result.RawValue << (int)intPart);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real Log2(Real argument)
        {
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (argument == Real.One) return Real.Zero;

            // A raw zero returns Real.MinValue, which stands in for negative infinity.
            if (argument.RawValue == 0) return Real.MinValue;
            argument = Math.Abs(argument);
            bool isNegativeOrZero = argument < 0 || argument == Real.Zero;
            if (isNegativeOrZero)
            {
                return Real.MinValue;
            }

            // Floating point approach:
            // Value    : 0101011010001.101111010111000110000101000111101011111 =>
            // Norm     : 1.01010110100011101111010111000110000101000111101011111 * 2^12
            // Exponent :(12), SignificandWithoutOne := 0101011010001011110101110001 100001010001111010111110

            // IntResult = 12
            long raw = argument.RawValue;
            // The index of the highest set raw bit minus the fraction bits gives floor(log2): for
            // 12.5 the top bit is worth 8, so intResult is 3.
            int intResult = 63 - System.Numerics.BitOperations.LeadingZeroCount((ulong)raw) - Real.kFractionalBits;

            // The significand, normalized to [1, 2).
            Real x0 = new Real(intResult >= 0 ? raw >> intResult : raw << -intResult);

            // Each squaring of the significand yields the next bit of its logarithm.
            long intPartSignificand = 0;
            // Squaring doubles the logarithm; when the square reaches 2, the next bit of the
            // fraction is 1 and halving brings it back into [1, 2).
            for (int i = Real.kIterations-1; i >= 0; --i)
            {
                x0 = x0 * x0;
                if (x0 >= Two)
                {
                    x0 = new Real(x0.RawValue >> 1);
                    intPartSignificand |= 1L << i;
                }
            }
            // For arguments below one intResult is negative, and in two's complement OR-ing the
            // fraction bits into the shifted value still gives intResult plus the fraction.
            return new Real(((long)intResult << Real.kFractionalBits) | intPartSignificand);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Sin(Real x)
        {
            // Wraps the angle into [-PI, PI) first, so the fixed-length series stays accurate for
            // large inputs.
            Real wrapped = Repeat(x + PI, TwoPI) - PI;
            Real wrappedSq = wrapped * wrapped;
            Real term = wrapped;
            Real result = wrapped;
            for (int i = 1; i < 8; ++i)
            {
                // Each term comes from the previous one: for i = 1 it is -x^3/6 and for i = 2 it
                // is x^5/120; eight terms in total, counting x itself.
                term = -term * wrappedSq / ((2 * i) * (2 * i + 1));
                result += term;
            }
            return result;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real SinH(Real x)
        {
            return (Exp(x)-Exp(-x))/2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Cos(Real radians)
        {
            // Uses cos x = sin(PI/2 - x), so the wrapping inside Sin covers any angle.
            return Sin(HalfPI-radians);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real CosH(Real x)
        {
            return (Exp(x)+Exp(-x))/2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Tan(Real x)
        {
            // Results near odd multiples of PI/2 depend on how Real handles division by a very
            // small Cos.
            return Sin(x)/Cos(x);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Tanh(Real x)
        {
            return SinH(x)/CosH(x);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real Asin(Real a)
        {
            Real p = Abs(a);
            Real asin = Real.Zero;
            // Horner's scheme from the highest coefficient down, giving a0 + a1*p + ... + a7*p^7.
            for (int i = kAsinCoefficients.Length; i-- > 0; )
            {
                asin = asin*p + kAsinCoefficients[i];
            }
            asin *= Sqrt(1 - p);
            // Multiplying by sqrt(1 - p) and subtracting PI/2 gives -asin(p); taking Abs below
            // makes it positive, and Sign restores the sign of a. For a = 1, sqrt(0) leaves -PI/2,
            // so the result is PI/2.
            asin -= HalfPI;

            return Sign(a) * Abs(asin);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real Acos(Real a)
        {
            // Follows from acos a = PI/2 - asin a.
            return HalfPI - Asin(a);
        }

        // Faster, but "good enough" atan function.
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Atan(Real tan)
        {
            // Also used for the exact -1 case below, so Atan(-1) returns -PI/4.
            Real negate = tan < 0 ? -1 : 1;
            Real halfpi = HalfPI;
            Real quarterpi = PIOverFour;
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (tan == Real.One) // (1,0) x,y
            {
                return quarterpi*negate;
            }
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            else if (tan == -Real.One) // (-1,0) 
            {
                return quarterpi*negate;
            }
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            else if (tan == Real.Zero)
            {
                return 0;
            }
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            else if (tan == Real.MinValue || tan == Real.MaxValue) // (0,-1) 
            {
                return  halfpi*negate;
            }

            Real atan;
            Real z = Abs(tan);

            // atan(z) = asin(z/sqrt(1+z^2)), taken on 1/z above one: atan(z) = PI/2 - atan(1/z).
            Real w = z > 1 ? 1 / z : z;
            atan = Asin(w / Sqrt(1 + w * w));
            if (z > 1)
            {
                atan = halfpi - atan;
            }

            if (tan < 0) // Negative
            {
                return (-atan);
            }

            return atan;
        }

        /// <summary>
        /// atan2(y, x) Returns the angle in radians, whose tangent is y/x.Angle results returned relative to X-axis.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static Real Atan2(Real y, Real x) 
        { 
            // A vertical direction gives +PI/2 or -PI/2; y = 0 with x = 0 also returns PI/2.
            if (x == 0) return y >= 0 ? HalfPI : -HalfPI;
            Real angle = Atan(y/x);
            // Shifts left-half-plane results by PI: y = 1, x = -1 gives Atan(-1) + PI = 3PI/4.
            if (x < 0) angle += y >= 0 ? PI : -PI;
            return angle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        private static Real QuickAtan(Real tan)
        {
            // Scales the tangent by one fixed coefficient, with no range reduction and no special
            // cases.
            return kQuickAtanCoeficient*tan;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static void SinCos(Real radians, out Real sin, out Real cos)
        {
            // A raw zero returns the exact pair (0, 1) without running the series.
            if (radians.RawValue == 0) { sin = Real.Zero; cos = Real.One; return; }
            // Wrapping once here means Cos, which shifts by PI/2 before Sin wraps again, starts
            // from a bounded angle.
            Real remainder = Repeat(radians, TwoPI);
            sin = Sin(remainder);
            cos = Cos(remainder);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static void SinCosH(Real x, out Real sin, out Real cos)
        {
            // Costs one Exp and one division rather than the two Exp calls that SinH and CosH
            // make.
            Real exp  = Exp(x);
            Real expi = 1 / exp;
            sin = (exp - expi) / 2;
            cos = (exp + expi) / 2;
        }

        #region Taylor series approximations
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static void PointOnCircle(Real radians, Real radius, out Real x, out Real y)
        {
            Real xr = 0;
            Real xy = 0;

            // SinCos writes sine into xy and cosine into xr, so x takes the cosine and y the sine.
            SinCos(radians, out xy, out xr);

            x = xr; x *= radius;
            y = xy; y *= radius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static int Factorial(int value)
        {
            int G = 1;
            // Multiplies by i before decrementing: 4 gives 4*3*2*1 = 24, while 0 and negative
            // inputs give 1. Results above 12! do not fit in an int.
            for (int i = value; i > 0; G *= i--) {}

            return G;
        }
        #endregion

        #region Quadratic
        /// <summary>
        /// Tries to solve the quadratic equation a*x^2 + b*x + c = 0,
        /// whose two solutions are labeled as minRoot and maxRoot.
        /// </summary>
        /// <returns> true if the discriminant is positive, else false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static bool TrySolveQuadraticEquation( Real a, Real b, Real c, out Real minRoot, out Real maxRoot )
        {
            Real rootDeterminant;
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if( !QuadraticDiscriminantIsValid(a, b, c, out rootDeterminant) )
            {
                minRoot = maxRoot = Real.Zero;
                return false;
            }
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if( a == Real.Zero )
            {
                // The equation is actually linear. Watch out for single-precision division overflow!
                if( !BigEnough( b ) )
                {
                    minRoot = maxRoot = Real.Zero;
                    return false;
                }
                minRoot = maxRoot = -c / b;
                return true;
            }
            Real rootDeterminantSqrt = Sqrt(rootDeterminant);
            // For a = 1, b = -3, c = 2 the discriminant is 1 and the inverse is 0.5, giving roots
            // 1 and 2. When a is negative the inverse is negative, so minRoot holds the larger of
            // the two values.
            Real inverseDenominator = (Real.One/ ( a * Two ));

            minRoot = ( -b - rootDeterminantSqrt ) * inverseDenominator;
            maxRoot = ( -b + rootDeterminantSqrt ) * inverseDenominator;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static bool TrySolveQuadraticEquation(Real a, Real b, Real c, QuadraticRoot whichRoot, out Real root)
        {
            Real rootDeterminant;
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (!QuadraticDiscriminantIsValid(a, b, c, out rootDeterminant))
            {
                root = Real.Zero;
                return false;
            }
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (a == Real.Zero)
            {
                // The equation is actually linear. Watch out for single-precision division overflow!
                if (!BigEnough(b))
                {
                    root = Real.Zero;
                    return false;
                }
                root = -c / b;
                return true;

            }
            Real rootDeterminantSqrt = Sqrt(rootDeterminant);
            Real inverseDenominator = (1/(a * Two));

            switch (whichRoot)
            {
                case QuadraticRoot.Min:
                    root = (-b - rootDeterminantSqrt) * inverseDenominator;
                    break;
                case QuadraticRoot.Max:
                    root = (-b + rootDeterminantSqrt) * inverseDenominator;
                    break;
                // Any value outside the two enum members reports no root.
                default:
                    root = Real.Zero;
                    return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool QuadraticDiscriminantIsValid(Real a, Real b, Real c, out Real discriminant)
        {
            // b^2 - 4ac; zero is allowed and gives a repeated root.
            discriminant = (b*b - (a * c * Four));

            if (discriminant < Real.Zero)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects which sign of the square root is used; the order of the resulting values also
        /// depends on the sign of a.
        /// </summary>
        public enum QuadraticRoot
        {
            Min,
            Max
        }
        #endregion
    }
}

/*
 * Evaluates cubic Hermite curves, which pass through two end values with given slopes, along with
 * their first and second derivatives, in fixed-point Real and in Vector2. Each evaluation turns
 * its position into t, nominally from 0 to 1, and combines the end values and slopes with four
 * basis polynomials. H_00 and H_01 weight the values, H_10 and H_11 weight the slopes, and the DH_
 * and DDH_ functions are their derivatives. The Relative01 methods take t directly. The Real
 * interval methods rescale slopes and derivatives for an interval of intervalLength, while the
 * Vector2 methods divide to get t but apply no such rescaling.
 */
using System.Runtime.CompilerServices;

using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Core.Numerics.Q64
{
    public static class CubicHermiteInterpolation
    {
        /// <summary>
        /// One end of a curve: its value and its slope with respect to the interpolation parameter.
        /// </summary>
        public struct ValueAndDerivative
        {
            public Real value;
            public Real derivative;
        }

        /// <summary>
        /// Constants converted to Real once and shared by every basis function.
        /// </summary>
        private static Real Two = (Real)2L;

        private static Real Three = (Real)3L;

        private static Real Four = (Real)4L;

        private static Real Six = (Real)6L;

        private static Real Twelve = (Real)12L;

        #region Hermite Basis

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real H_00(Real t)
        {
            // It is 1 at t = 0 and 0 at t = 1, with zero slope at both ends, so it carries only
            // the start value. Its mirror, H_01, goes from 0 to 1.
            return Two * (t * t * t) - Three * (t * t) + Real.One;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real DH_00(Real t)
        {
            return Six * (t * t) - Six * t;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real DDH_00(Real t)
        {
            return Twelve * t - Six;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real H_10(Real t)
        {
            // It is zero at both ends, with slope 1 at t = 0 (DH_10(0) = 1) and slope 0 at t = 1,
            // so it carries only the start slope.
            return t * t * t - Two * (t * t) + t;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real DH_10(Real t)
        {
            return Three * (t * t) - Four * t + Real.One;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real DDH_10(Real t)
        {
            return Six * t - Four;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real H_01(Real t)
        {
            // H_00 + H_01 = 1 for every t, so equal end values with zero slopes give a constant
            // curve.
            return Three * (t * t) - Two * (t * t * t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real DH_01(Real t)
        {
            return Six * t - Six * (t * t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real DDH_01(Real t)
        {
            return Six - Twelve * t;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real H_11(Real t)
        {
            // It is zero at both ends, with slope 0 at t = 0 and slope 1 at t = 1 (DH_11(1) = 3 -
            // 2), so it carries only the end slope.
            return t * t * t - t * t;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real DH_11(Real t)
        {
            return Three * (t * t) - (Two * t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real DDH_11(Real t)
        {
            return Six * t - Two;
        }

        #endregion

        #region Relative01

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueAndDerivative InterpolateRelative01(ValueAndDerivative from,
                                                               ValueAndDerivative to,
                                                               Real t)
        {
            // Example: from value 0 with slope 0 to value 1 with slope 0, at t = 0.5, the value is
            // H_01(0.5) = 0.75 - 0.25 = 0.5 and the derivative is DH_01(0.5) = 3 - 1.5 = 1.5.
            return new ValueAndDerivative()
            {
                value = from.value * H_00(t) + from.derivative * H_10(t) + to.value * H_01(t) + to.derivative * H_11(t),
                derivative = from.value * DH_00(t) + from.derivative * DH_10(t) + to.value * DH_01(t) + to.derivative * DH_11(t)
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueAndDerivative Interpolate(ValueAndDerivative from,
                                                     ValueAndDerivative to,
                                                     Real intervalValue,
                                                     Real intervalLength)
        {
            // Maps the position to t, with slopes given per unit of intervalValue. Example:
            // intervalValue 1 and intervalLength 4 give t = 0.25.
            Real t = intervalValue / intervalLength;

            // By the chain rule, slopes are multiplied by intervalLength to become per unit of t.
            // The derivative of the t-based curve is then divided by intervalLength to return per
            // unit of intervalValue, so for the slope terms the two factors cancel.
            return new ValueAndDerivative()
            {
                value = from.value * H_00(t) + from.derivative * intervalLength * H_10(t) + to.value * H_01(t) + to.derivative * intervalLength * H_11(t),
                derivative = from.value * DH_00(t) / intervalLength + from.derivative * DH_10(t) + to.value * DH_01(t) / intervalLength + to.derivative * DH_11(t)
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real InterpolateValueRelative01(ValueAndDerivative from,
                                                      ValueAndDerivative to,
                                                      Real t)
        {
            // Same value formula as InterpolateRelative01, without computing the derivative.
            return from.value * H_00(t) + from.derivative * H_10(t) + to.value * H_01(t) + to.derivative * H_11(t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real InterpolateDerivativeRelative01(ValueAndDerivative from,
                                                           ValueAndDerivative to,
                                                           Real t)
        {
            return from.value * DH_00(t) + from.derivative * DH_10(t) + to.value * DH_01(t) + to.derivative * DH_11(t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real InterpolateSecondDerivativeRelative01(ValueAndDerivative from,
                                                                 ValueAndDerivative to,
                                                                 Real t)
        {
            // Second derivative with respect to t, built from the DDH_ basis functions, which are
            // linear in t.
            return from.value * DDH_00(t) + from.derivative * DDH_10(t) + to.value * DDH_01(t) + to.derivative * DDH_11(t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real InterpolateValue(ValueAndDerivative from,
                                                     ValueAndDerivative to,
                                                     Real intervalValue,
                                                     Real intervalLength)
        {
            Real t = intervalValue / intervalLength;

            // Same value formula as Interpolate, with slopes scaled by intervalLength.
            return from.value * H_00(t) + from.derivative * intervalLength * H_10(t) + to.value * H_01(t) + to.derivative * intervalLength * H_11(t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real InterpolateDerivative(ValueAndDerivative from,
                                                     ValueAndDerivative to,
                                                     Real intervalValue,
                                                     Real intervalLength)
        {
            Real t = intervalValue / intervalLength;

            // Derivative per unit of intervalValue: value terms are divided by intervalLength, and
            // slope terms keep their plain basis weight.
            return from.value * DH_00(t) / intervalLength + from.derivative * DH_10(t) + to.value * DH_01(t) / intervalLength + to.derivative * DH_11(t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real InterpolateSecondDerivative(ValueAndDerivative from,
                                                       ValueAndDerivative to,
                                                       Real intervalValue,
                                                       Real intervalLength)
        {
            Real t = intervalValue / intervalLength;

            // The second derivative picks up 1 over intervalLength squared. Value terms divide by
            // the square, while slope terms, already scaled by intervalLength, divide by it once.
            return from.value * DDH_00(t) / (intervalLength * intervalLength) + from.derivative * DDH_10(t) / intervalLength + to.value * DDH_01(t) / (intervalLength * intervalLength) + to.derivative * DDH_11(t) / intervalLength;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 InterpolateValue(Vector2 fromValue,
                                               Vector2 fromDerivative,
                                               Vector2 toValue,
                                               Vector2 toDerivative,
                                               Real intervalValue,
                                               Real intervalLength)
        {
            Real t = intervalValue / intervalLength;

            // Unlike the Real overloads, the slopes are not multiplied by intervalLength, so
            // fromDerivative and toDerivative are read per unit of t. With intervalLength 1, the
            // two forms agree.
            return fromValue * H_00(t) + fromDerivative * H_10(t) + toValue * H_01(t) + toDerivative * H_11(t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 InterpolateDerivative(Vector2 fromValue,
                                               Vector2 fromDerivative,
                                               Vector2 toValue,
                                               Vector2 toDerivative,
                                               Real intervalValue,
                                               Real intervalLength)
        {
            Real t = intervalValue / intervalLength;

            // Returns the derivative with respect to t, with no division by intervalLength.
            return fromValue * DH_00(t) + fromDerivative * DH_10(t) + toValue * DH_01(t) + toDerivative * DH_11(t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 InterpolateSecondDerivative(Vector2 fromValue,
                                                          Vector2 fromDerivative,
                                                          Vector2 toValue,
                                                          Vector2 toDerivative,
                                                          Real intervalValue,
                                                          Real intervalLength)
        {
            Real t = intervalValue / intervalLength;

            // Returns the second derivative with respect to t, with no division by intervalLength.
            return fromValue * DDH_00(t) + fromDerivative * DDH_10(t) + toValue * DDH_01(t) + toDerivative * DDH_11(t);
        }

        #endregion
    }
}

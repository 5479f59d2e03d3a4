/*
 * Adds operators, equality, interpolation, rotation and distance helpers to Vector2, plus
 * lowercase and alternate member names that delegate to the main ones. Arithmetic operators build
 * new vectors component by component. == and Equals compare components exactly, while
 * IsApproximately applies Math.Approximately to each component. The nullable comparison overloads
 * are marked obsolete as errors, so comparing a Vector2 with null fails to compile.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public partial struct Vector2
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);

        /// <summary>
        /// Scalar multiplication is defined for both operand orders, and both give the same
        /// component-wise result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 operator *(Vector2 a, Real b) => new Vector2(a.X * b, a.Y * b);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 operator *(Real a, Vector2 b) => new Vector2(a * b.X, a * b.Y);

        /// <summary>
        /// Divides each component by the scalar; Segment2.Midpoint uses this with two.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 operator /(Vector2 a, Real b) => new Vector2(a.X / b, a.Y / b);


        // ** Comparison & Equivalence

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Vector2 a, Vector2 b) => a.X != b.X || a.Y != b.Y;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'false' since a value of type 'Vector2' is never equal to 'null'", true)]
        public static bool operator ==(Vector2 a, Vector2? b) => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'true' since a value of type 'Vector2' is never equal to 'null'", true)]
        public static bool operator !=(Vector2 a, Vector2? b) => true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'false' since a value of type 'Vector2' is never equal to 'null'", true)]
        public static bool operator ==(Vector2? a, Vector2 b) => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'true' since a value of type 'Vector2' is never equal to 'null'", true)]
        public static bool operator !=(Vector2? a, Vector2 b) => true;

        // ReSharper disable CompareOfFloatsByEqualityOperator
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Vector2 other) => X == other.X && Y == other.Y;
        // ReSharper restore CompareOfFloatsByEqualityOperator

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj) => obj is Vector2 && Equals((Vector2)obj);

        /// <summary>
        /// Tolerant comparison in which each axis is checked separately with Math.Approximately;
        /// suited to computed results where == would demand exact matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsApproximately(Vector2 other) => Math.Approximately(X, other.X) && Math.Approximately(Y, other.Y);

        // ** Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LerpTo(Vector2 other, Real t)
        {
            // Interpolates in place per component with Real.Lerp toward other.
            X = Real.Lerp(X, other.X, t);
            Y = Real.Lerp(Y, other.Y, t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 Lerp(Vector2 from, Vector2 to, Real t)
        {
            // Static form of LerpTo that returns a new vector instead of changing either argument.
            var x = Real.Lerp(from.X, to.X, t);
            var y = Real.Lerp(from.Y, to.Y, t);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Normalizes both inputs, takes the arc cosine of their dot product and converts to
        /// degrees, so the result has no sign: (1,0) against (0,1) and (1,0) against (0,-1) both
        /// give 90.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real AngleBetween(Vector2 from, Vector2 to) => Math.Acos(from.Normalized.Dot(to.Normalized)) * Math.RadiansToDegrees;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 Rotate(Vector2 v, Real radians)
        {
            var x = v.X;
            var y = v.Y;
            var cos = Math.Cos(radians);
            var sin = Math.Sin(radians);
            // Applies the matrix [cos sin; −sin cos], which turns Right toward Back for a positive
            // angle: (1,0) rotated by π/2 uses cos 0 and sin 1 and gives (0,-1).
            return new Vector2(cos * x + sin * y, -sin * x + cos * y);
        }

        /// <summary>
        /// Sine drives X and cosine drives Y, so angle 0 gives (0, radius) on the Forward axis and
        /// π/2 gives (radius, 0).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 PointOnCircle(Real radians, Real radius) =>
            new Vector2(Math.Sin(radians) * radius, Math.Cos(radians) * radius);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real SqrDistance(Vector2 v1, Vector2 v2)
        {
            // Squared distance without a square root: (1,1) and (4,5) give 9 + 16 = 25.
            var leg1 = v1.X - v2.X;
            var leg2 = v1.Y - v2.Y;
            return leg1 * leg1 + leg2 * leg2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() => "X:" + X + " Y:" + Y;

        /// <summary>
        /// XOR of component hashes; equal vectors always hash alike, and swapped components such as
        /// (a,b) and (b,a) also collide.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();

        // ** The names the other files call

        public Real x
        {
            // Lowercase aliases that read and write the same fields as X and Y.
            [MethodImpl(MethodImplOptions.NoInlining)] get => X;
            [MethodImpl(MethodImplOptions.NoInlining)] set => X = value;
        }

        public Real y
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => Y;
            [MethodImpl(MethodImplOptions.NoInlining)] set => Y = value;
        }

        /// <summary>
        /// Alias of LengthSquared.
        /// </summary>
        public Real SqrMagnitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => LengthSquared;
        }

        /// <summary>
        /// Gives the same value as ProjectionLengthAlong(direction).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real Dot(Orientation2 direction) => Dot(direction.Forward);
    }
}

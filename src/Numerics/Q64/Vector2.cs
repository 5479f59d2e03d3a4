/*
 * Defines a mutable two-component vector with public X and Y fields, common direction constants,
 * and length, normalization, projection and perpendicular helpers. Mutators such as ScaleBy,
 * Normalize and TruncateLength change the value in place. Normalized, the projections and the
 * perpendicular methods return new vectors and leave the original alone. Projections along an
 * Orientation2 go through ProjectionLengthAlong, which dots with that orientation's Forward
 * vector.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public partial struct Vector2 : IEquatable<Vector2>
    {

        /// <summary>
        /// Forward is +Y and Right is +X; Back and Left are their negatives.
        /// </summary>
        public static readonly Vector2 Zero = new Vector2(Real.Zero, Real.Zero);
        public static readonly Vector2 Forward = new Vector2(Real.Zero, Real.One);
        public static readonly Vector2 Back = new Vector2(Real.Zero, Math.NegativeOne);
        public static readonly Vector2 Left = new Vector2(Math.NegativeOne, Real.Zero);
        public static readonly Vector2 Right = new Vector2(Real.One, Real.Zero);

        /// <summary>
        /// Public mutable fields; a copy of a Vector2 changes independently of its source.
        /// </summary>
        public Real X;
        public Real Y;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2(Real x, Real y)
        {
            X = x;
            Y = y;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2(Vector2 other)
        {
            X = other.X;
            Y = other.Y;
        }

        /// <summary>
        /// Converts each integer through Real.FromInt; Segment2.DefaultInvalid is built this way
        /// from (-1,-1).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 CreateFromInts(int x, int y)
        {
            return new Vector2(Real.FromInt(x), Real.FromInt(y));
        }

        // ReSharper disable PossibleNullReferenceException
        public Real Length
        {
            // Square root of the summed squares: (3,4) has length 5.
            [MethodImpl(MethodImplOptions.NoInlining)]
            // ReSharper restore PossibleNullReferenceException
            get => Math.Sqrt(X * X + Y * Y);
        }

        public Real LengthSquared
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => X * X + Y * Y;
        }

        // ReSharper disable PossibleNullReferenceException
        public Vector2 Normalized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            // ReSharper restore PossibleNullReferenceException
            get
            {
                // Each component is divided by the length, so (3,4) becomes (0.6, 0.8); the vector
                // needs a nonzero length for this division.
                var len = Length;
                return new Vector2(X / len, Y / len);
            }
        }

        // ** Instance Mutators

        // ReSharper disable AssignmentIsFullyDiscarded

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ScaleBy(Real scale)
        {
            // Scales in place; called on a readonly field or a temporary, it changes only a copy.
            X *= scale;
            Y *= scale;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        // ReSharper disable PossibleNullReferenceException
        public void Normalize()
        {
            var len = Length;
            X /= len;
            Y /= len;
        }
        // ReSharper restore PossibleNullReferenceException

        [MethodImpl(MethodImplOptions.NoInlining)]
        // ReSharper disable PossibleNullReferenceException
        public void NormalizeAndScale(Real scale)
        {
            // Divides by the original length before multiplying by scale, so the result keeps its
            // direction and has length scale: (3,4) with scale 10 becomes (6,8).
            var len = Length;
            X = X  /  len  *  scale;
            Y = Y  /  len  *  scale;
        }
        // ReSharper restore PossibleNullReferenceException

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TruncateLength(Real maxLength)
        {
            // Compares squares so no square root is taken unless truncation is needed. (6,8) with
            // maxLength 5 has 100 > 25 and becomes (3,4); shorter vectors are left unchanged.
            if (LengthSquared > maxLength * maxLength)
                NormalizeAndScale(maxLength);
        }

        // ReSharper restore AssignmentIsFullyDiscarded

        // ** Vector Operations

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real Dot(Vector2 other) => X * other.X + Y * other.Y;

        // ** Static Operations

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clamp(Vector2 min, Vector2 max)
        {
            X = Real.Clamp(X, min.X, max.X);
            Y = Real.Clamp(Y, min.Y, max.Y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 PerpendicularTowards(Vector2 towards)
        {
            // If towards is approximately parallel to this vector the two cross terms match and
            // Zero is used. Otherwise (towards.Y, -towards.X) is perpendicular to towards, with
            // the same length. That vector is then negated if needed so it lies on the same side
            // as this vector: this (1,0) and towards (0,1) give perp (1,0) with dot 1, which is
            // kept.
            var perp = Math.Approximately(towards.X * Y, towards.Y * X) ? Vector2.Zero : new Vector2(towards.Y, -towards.X);
            // ReSharper disable once InvertIf
            if (Dot(perp) < Real.Zero)
                return -perp;
            return perp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 LeftPerpendicular()
        {
            // Quarter turn from Right toward Forward: (1,0) becomes (0,1).
            return new Vector2(-Y, X);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 RightPerpendicular()
        {
            // Quarter turn from Right toward Back: (1,0) becomes (0,-1).
            return new Vector2(Y, -X);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 ProjectionOnto(Vector2 other)
        {
            // Credit:  http://answers.unity3d.com/questions/324297/which-transform-is-closer-to-a-point.html
            var direction = other.Normalized;
            // other is normalized first, so only its direction matters: (3,4) onto (2,0) gives a
            // projected length of 3 along (1,0), i.e. (3,0).
            var projectedLength = Dot(direction);
            return direction * projectedLength;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 ProjectionAlong(Orientation2 direction)
        {
            // Credit:  http://answers.unity3d.com/questions/324297/which-transform-is-closer-to-a-point.html
            var projectedLength = ProjectionLengthAlong(direction);
            // Scales Forward by the dot with Forward; Forward is used exactly as the orientation
            // supplies it, without normalizing here.
            return direction.Forward * projectedLength;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real ProjectionLengthAlong(Orientation2 direction)
        {
            // Credit:  http://answers.unity3d.com/questions/324297/which-transform-is-closer-to-a-point.html
            return Dot(direction.Forward);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 Clamp(Vector2 v, Vector2 min, Vector2 max)
        {
            // Clamps each component on its own and returns a new vector; the instance Clamp does
            // the same in place.
            var x = Real.Clamp(v.X, min.X, max.X);
            var y = Real.Clamp(v.Y, min.Y, max.Y);
            return new Vector2(x, y);
        }
    }
}

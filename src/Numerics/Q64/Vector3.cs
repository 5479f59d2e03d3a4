/*
 * Defines a mutable three-component vector with public X, Y and Z fields, axis constants, and
 * length, normalization, cross product, projection and clamping helpers. In-place mutators change
 * this value, while Normalized, CrossProduct and the projection methods return new vectors.
 * ProjectionOntoPlane builds on ProjectionOnto by subtracting the normal component.
 * ClosestPointInSegment clamps a projection to the extent of a segment.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public partial struct Vector3 : IEquatable<Vector3>
    {

        /// <summary>
        /// Right is +X, Up is +Y and Forward is +Z; CrossProduct(Right, Up) gives Forward.
        /// </summary>
        public static readonly Vector3 Zero = new Vector3(Real.Zero, Real.Zero, Real.Zero);
        public static readonly Vector3 Forward = new Vector3(Real.Zero, Real.Zero, Real.One);
        public static readonly Vector3 Right = new Vector3(Real.One, Real.Zero, Real.Zero);
        public static readonly Vector3 Up = new Vector3(Real.Zero, Real.One, Real.Zero);

        /// <summary>
        /// Public mutable fields; a copy changes independently of its source.
        /// </summary>
        public Real X;
        public Real Y;
        public Real Z;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3(Real x, Real y, Real z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3(Vector3 other)
        {
            X = other.X;
            Y = other.Y;
            Z = other.Z;
        }

        // ReSharper disable PossibleNullReferenceException
        public Real Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            // ReSharper restore PossibleNullReferenceException
            get => Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public Real LengthSquared
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => X * X + Y * Y + Z * Z;
        }

        // ReSharper disable PossibleNullReferenceException
        public Vector3 Normalized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            // ReSharper restore PossibleNullReferenceException
            get
            {
                // Divides each component by the length, which must be nonzero: (2,3,6) has length
                // 7 and becomes (2/7, 3/7, 6/7).
                var len = Length;
                return new Vector3(X / len, Y / len, Z / len);
            }
        }

        // ** Instance Mutators

        // ReSharper disable AssignmentIsFullyDiscarded
        // ReSharper disable PossibleNullReferenceException

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ScaleBy(Real scale)
        {
            X *= scale;
            Y *= scale;
            Z *= scale;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Normalize()
        {
            var len = Length;
            X /= len;
            Y /= len;
            Z /= len;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NormalizeAndScale(Real scale)
        {
            // Divides by the original length and then multiplies by scale, so the result keeps its
            // direction and has length scale.
            var len = Length;
            X = X / len * scale;
            Y = Y / len * scale;
            Z = Z / len * scale;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TruncateLength(Real maxLength)
        {
            // Compares squares and rescales to maxLength only when the vector is longer; shorter
            // vectors are untouched.
            if (LengthSquared > maxLength * maxLength)
                NormalizeAndScale(maxLength);
        }

        // ReSharper restore AssignmentIsFullyDiscarded
        // ReSharper restore PossibleNullReferenceException

        // ** Vector Operations

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real Dot(Vector3 other) => X * other.X + Y * other.Y + Z * other.Z;

        // ** Static Operations

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 CrossProduct(Vector3 a, Vector3 b)
        {
            // Right-handed cross product: (1,0,0)×(0,1,0) is (0·0−0·1, 0·0−1·0, 1·1−0·0) =
            // (0,0,1).
            var x = a.Y * b.Z - a.Z * b.Y;
            var y = a.Z * b.X - a.X * b.Z;
            var z = a.X * b.Y - a.Y * b.X;
            return new Vector3(x, y, z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clamp(Vector3 min, Vector3 max)
        {
            X = Real.Clamp(X, min.X, max.X);
            Y = Real.Clamp(Y, min.Y, max.Y);
            Z = Real.Clamp(Z, min.Z, max.Z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 ProjectionOnto(Vector3 other)
        {
            // other is normalized so only its direction counts; the result is the component of
            // this vector along it.
            var unitOther = other.Normalized;
            var dotProduct = Dot(unitOther);
            var aProjB = unitOther * dotProduct;
            return aProjB;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 ProjectionOntoPlane(Vector3 normal)
        {
            // Subtracts the part along normal, leaving the part lying in the plane: (1,2,3) with
            // normal (0,0,5) gives (1,2,0).
            var onNormal = ProjectionOnto(normal);
            return this - onNormal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 Clamp(Vector3 v, Vector3 min, Vector3 max)
        {
            var x = Real.Clamp(v.X, min.X, max.X);
            var y = Real.Clamp(v.Y, min.Y, max.Y);
            var z = Real.Clamp(v.Z, min.Z, max.Z);
            return new Vector3(x, y, z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 ClosestPointInSegment(Vector3 p1, Vector3 p2)
        {
            // The length is saved before heading is normalized, so the dot product below is a
            // distance from p1 measured along the segment.
            var heading = p2 - p1;
            var magnitudeMax = heading.Length;
            heading = heading.Normalized;
            var lhs = this - p1;

            var dotP = lhs.Dot(heading);

            // Clamping that distance to [0, length] keeps the result between p1 and p2. With p1
            // (0,0,0), p2 (0,0,10) and this (3,0,12), the dot 12 becomes 10, giving (0,0,10).
            dotP = Real.Clamp(dotP, Real.Zero, magnitudeMax);
            return p1 + heading * dotP;
        }
    }
}

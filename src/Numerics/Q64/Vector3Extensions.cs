/*
 * Adds operators, exact equality, interpolation, angle, rotation and spherical helpers to Vector3,
 * plus lowercase property aliases. Scalar multiplication is provided for Real and int on either
 * side, each building a new vector component by component. SignedAngleBetween takes its size from
 * AngleBetween and its sign from the cross product. Rotate applies the axis-angle rotation matrix
 * directly to the components.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public partial struct Vector3
    {
        // ReSharper disable CompareOfFloatsByEqualityOperator
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Vector3 a, Vector3 b) => a.X != b.X || a.Y != b.Y || a.Z != b.Z;

        /// <summary>
        /// The nullable overloads are marked obsolete as errors, so comparing a Vector3 with a
        /// nullable Vector3 fails to compile instead of returning the fixed result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'false' since a value of type 'Vector3' is never equal to 'null'", true)]
        public static bool operator ==(Vector3 a, Vector3? b) => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'true' since a value of type 'Vector3' is never equal to 'null'", true)]
        public static bool operator !=(Vector3 a, Vector3? b) => true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'false' since a value of type 'Vector3' is never equal to 'null'", true)]
        public static bool operator ==(Vector3? a, Vector3 b) => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'true' since a value of type 'Vector3' is never equal to 'null'", true)]
        public static bool operator !=(Vector3? a, Vector3 b) => true;
        // ReSharper restore CompareOfFloatsByEqualityOperator


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 operator *(Real a, Vector3 b) => new Vector3(a * b.X, a * b.Y, a * b.Z);
        /// <summary>
        /// The int overloads multiply each component by the integer, just as the Real ones do.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 operator *(int a, Vector3 b) => new Vector3(a * b.X, a * b.Y, a * b.Z);


        // Safe because multiplication is commutative.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 operator *(Vector3 b, Real a) => new Vector3(a * b.X, a * b.Y, a * b.Z);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 operator *(Vector3 b, int a) => new Vector3(a * b.X, a * b.Y, a * b.Z);


        /// <summary>
        /// Exact component comparison, the same rule as ==.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        // ReSharper disable CompareOfFloatsByEqualityOperator
        public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
        // ReSharper restore CompareOfFloatsByEqualityOperator

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj) => obj is Vector3 && Equals((Vector3)obj);

        // ** Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LerpTo(Vector3 other, Real t)
        {
            // Moves this vector in place toward other, one component at a time with Real.Lerp.
            X = Real.Lerp(X, other.X, t);
            Y = Real.Lerp(Y, other.Y, t);
            Z = Real.Lerp(Z, other.Z, t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 Lerp(Vector3 from, Vector3 to, Real t)
        {
            var x = Real.Lerp(from.X, to.X, t);
            var y = Real.Lerp(from.Y, to.Y, t);
            var z = Real.Lerp(from.Z, to.Z, t);
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Unsigned angle in degrees, taken from the arc cosine of the normalized dot product, so
        /// it ranges from 0 to 180.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real AngleBetween(Vector3 from, Vector3 to) => Math.Acos(from.Normalized.Dot(to.Normalized)) * Math.RadiansToDegrees;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real SignedAngleBetween(Vector3 from, Vector3 to, Vector3 planeNormal)
        {
            var angle = AngleBetween(from, to);
            // The sign comes from which way from×to points relative to planeNormal; a zero
            // determinant, as for parallel vectors, keeps the angle positive. From (1,0,0), to
            // (0,1,0) and normal (0,0,1) give cross (0,0,1), det 1 and +90, while normal (0,0,-1)
            // gives −90.
            var a1 = CrossProduct(from, to);
            var det = planeNormal.Dot(a1);
            return (Real.Sign(det) >= 0 ? angle : -angle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 Rotate(Vector3 v, Vector3 axis, Real radians)
        {
            // Axis-angle rotation matrix. The diagonal terms such as xx + (yy + zz)·cos equal cos
            // + xx·(1 − cos) only when xx + yy + zz is 1, so axis must have unit length.
            var sinTheta = Math.Sin(radians);
            var cosTheta = Math.Cos(radians);

            var xx = axis.X * axis.X;
            var xy = axis.X * axis.Y;
            var xz = axis.X * axis.Z;
            var yy = axis.Y * axis.Y;
            var yz = axis.Y * axis.Z;
            var zz = axis.Z * axis.Z;

            // For v (1,0,0), axis (0,0,1) and π/2, xM is 0, yM is 1 and zM is 0, so Right turns to
            // Up. That is the opposite sense from Vector2.Rotate, which sends (1,0) to (0,−1).
            var xM = v.X * (xx + (yy + zz) * cosTheta) + v.Y * (xy * (1 - cosTheta) - axis.Z * sinTheta) + v.Z * (xz * (1 - cosTheta) + axis.Y * sinTheta);
            var yM = v.X * (xy * (1 - cosTheta) + axis.Z * sinTheta) + v.Y * (yy + (xx + zz) * cosTheta) + v.Z * (yz * (1 - cosTheta) - axis.X * sinTheta);
            var zM = v.X * (xz * (1 - cosTheta) - axis.Y * sinTheta) + v.Y * (yz * (1 - cosTheta) + axis.X * sinTheta) + v.Z * (zz + (xx + yy) * cosTheta);

            return new Vector3(xM, yM, zM);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 PointOnSphere(Real theta, Real phi, Real radius)
        {
            // theta is measured from the +Z axis and phi around it in the XY plane: theta 0 gives
            // (0,0,radius), and theta π/2 with phi 0 gives (radius,0,0).
            var x = radius * Math.Sin(theta) * Math.Cos(phi);
            var y = radius * Math.Sin(theta) * Math.Sin(phi);
            var z = radius * Math.Cos(theta);
            return new Vector3(x, y, z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real SqrDistance(Vector3 v1, Vector3 v2)
        {
            // Squared distance without a square root: (0,0,0) and (1,2,2) give 1 + 4 + 4 = 9.
            var leg1 = v1.X - v2.X;
            var leg2 = v1.Y - v2.Y;
            var leg3 = v1.Z - v2.Z;
            return leg1 * leg1 + leg2 * leg2 + leg3 * leg3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() => "X:" + X + " Y:" + Y + " Z:" + Z;

        /// <summary>
        /// XOR of component hashes; equal vectors always hash alike, and permuted components also
        /// collide.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
            => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();

        // ** The names the other files call

        public Real x
        {
            // Lowercase aliases that read and write X, Y and Z.
            [MethodImpl(MethodImplOptions.NoInlining)] get => X;
            [MethodImpl(MethodImplOptions.NoInlining)] set => X = value;
        }

        public Real y
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => Y;
            [MethodImpl(MethodImplOptions.NoInlining)] set => Y = value;
        }

        public Real z
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => Z;
            [MethodImpl(MethodImplOptions.NoInlining)] set => Z = value;
        }
    }
}

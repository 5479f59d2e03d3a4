/*
 * Represents a 2D direction as a unit vector in fixed-point Real. It serves both as a direction to
 * project points onto (SupportValue, a dot product) and as a rotation (LocalToWorld and the *
 * operator). FromDirection normalises through the private constructor, which fails validation if
 * dividing by the length disagrees with Vector2.Normalized. Derived orientations such as
 * LeftwardOrientation, ReverseOrientation and InverseOrientation are rebuilt through FromDirection
 * and so are normalised again. Equality compares the stored vectors exactly after asserting both
 * are valid, and the same vector is what binary serialization writes and reads.
 */
using System;
using System.Runtime.CompilerServices;

using Carbon.Core.IO.Streams;

using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Core.Numerics.Q64
{
    public struct Orientation2 : IEquatable<Orientation2>, IBinaryStreamSerializable
    {
        /// <summary>
        /// Unit axis directions: LocalForward is +x, LocalLeft +y, LocalBack -x and LocalRight -y.
        /// The diagonal ones below are normalised from (±1, ±1).
        /// </summary>
        public static Orientation2 LocalForward = FromDirection(new Vector2(Real.One, Real.Zero));
        public static Orientation2 LocalLeft = FromDirection(new Vector2(Real.Zero, Real.One));
        public static Orientation2 LocalBack = FromDirection(new Vector2(-Real.One, Real.Zero));
        public static Orientation2 LocalRight = FromDirection(new Vector2(Real.Zero, -Real.One));
        public static readonly Orientation2 UpRight = FromDirection(new Vector2(Real.One, Real.One));
        public static readonly Orientation2 UpLeft = FromDirection(new Vector2(-Real.One, Real.One));
        public static readonly Orientation2 DownRight = FromDirection(new Vector2(Real.One, -Real.One));
        public static readonly Orientation2 DownLeft = FromDirection(new Vector2(-Real.One, -Real.One));

        /// <summary>
        /// A normalized direction vector.
        /// </summary>
        private Vector2 mVector;

        #region Properties

        /// <summary>
        /// A default Orientation2 holds the zero vector and so is invalid, which the equality
        /// operators assert against.
        /// </summary>
        public bool IsValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mVector != Vector2.Zero;
        }

        /// <summary>
        /// True for the axis directions.
        /// </summary>
        public bool IsASCII8
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mVector.X == Real.Zero || mVector.Y == Real.Zero;
        }

        #endregion

        #region Factories

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Orientation2 FromDirection(Vector2 vector)
        {
            return new Orientation2(vector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Orientation2 FromDirectionOrDefault(Vector2 directionVector, Orientation2 defaultOrientation)
        {
            // A zero vector cannot be normalised, so the fallback is returned in its place.
            return directionVector == Vector2.Zero ? defaultOrientation : FromDirection(directionVector);
        }

        #endregion

        #region Coalgebraic Operations

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Orientation2 BisectorOrientation(Orientation2 oneOrientation, Orientation2 otherOrientation)
        {
            // The sum of the two unit vectors points halfway between them. Opposite directions sum
            // to zero and take the first one's left instead. Example: (1,0) and (-1,0) give (0,1).
            return FromDirectionOrDefault(oneOrientation.Forward + otherOrientation.Forward, oneOrientation.LeftwardOrientation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Orientation2 WorldToLocal(Orientation2 worldOrientation)
        {
            // For a unit vector, flipping y gives the inverse rotation, so this undoes
            // LocalToWorld.
            return InverseOrientation.LocalToWorld(worldOrientation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Orientation2 LocalToWorld(Orientation2 localOrientation)
        {
            Vector2 local = localOrientation.Forward;

            // Complex multiplication of the two unit vectors, which adds their angles. Example:
            // this = (0,1) and local (0,1) give (0*0 - 1*1, 0*1 + 1*0) = (-1,0).
            return FromDirection(new Vector2(mVector.x * local.x - mVector.y * local.y, mVector.x * local.y + mVector.y * local.x));
        }

        public Orientation2 LeftwardOrientation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => FromDirection(Left);
        }

        public Orientation2 RightwardOrientation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => FromDirection(Right);
        }

        public Orientation2 ReverseOrientation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => FromDirection(Back);
        }

        public Orientation2 InverseOrientation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => FromDirection(new Vector2(mVector.x, -mVector.y));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Orientation2(Vector2 directionVector)
        {
            this.mVector = NormalizeAndValidateVector(directionVector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 NormalizeAndValidateVector(Vector2 directionVector)
        {
            var magnitude = directionVector.Length;

            // Divides by the length. The result is checked against Vector2.Normalized, and a
            // mismatch fails validation.
            Vector2 normalized = directionVector / magnitude;

            if (normalized != directionVector.Normalized)
            {
                Validation.Fail("Orientation2 normalization didn't match the reference value. They should have.");
            }

            return normalized * Real.One;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Orientation2 RotatedBy(Real angleRadians)
        {
            // Rotates toward Left by the angle in radians. Example: a quarter turn, π/2, maps
            // Forward to Left.
            return FromDirection(Forward * Math.Cos(angleRadians) + Left * Math.Sin(angleRadians));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real AngleTo(Orientation2 other)
        {
            // The arccosine of the dot product gives the unsigned angle between the two
            // directions, from 0 to π, without telling which way the turn goes.
            return Math.Acos(Forward.Dot(other.Forward));
        }

        public Vector2 RawForward
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mVector;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mVector = value;
        }

        public Vector2 Forward
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mVector;
        }

        public Vector2 Back
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => -mVector;
        }

        /// <summary>
        /// Counterclockwise quarter turn: (x, y) becomes (-y, x). Right below is the clockwise
        /// turn, (y, -x).
        /// </summary>
        public Vector2 Left
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new Vector2(-mVector.y, mVector.x);
        }

        public Vector2 Right
        {

            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new Vector2(mVector.y, -mVector.x);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real SupportValue(Vector2 atPoint)
        {
            // Dot product with the unit vector, which gives the signed distance of atPoint along
            // this direction, measured from the origin.
            return mVector.Dot(atPoint);
        }

        #endregion

        #region Equality

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Orientation2 a, Orientation2 b)
        {
            return !(a == b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Orientation2 a, Orientation2 b)
        {
            Validation.Assert(a.IsValid);
            Validation.Assert(b.IsValid);

            return a.mVector == b.mVector;
        }

        /// <summary>
        /// Comparisons with a nullable Orientation2, such as against null, are rejected at compile
        /// time, because Obsolete is set with error true.
        /// </summary>
        [Obsolete("The result of the expression is always 'false' since a value of type 'Orientation2' is never equal to 'null'", error: true)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Orientation2 a, Orientation2? b)
        {
            return false;
        }

        [Obsolete("The result of the expression is always 'true' since a value of type 'Orientation2' is never equal to 'null'", error: true)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Orientation2 a, Orientation2? b)
        {
            return true;
        }

        [Obsolete("The result of the expression is always 'false' since a value of type 'Orientation2' is never equal to 'null'", error: true)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Orientation2? a, Orientation2 b)
        {
            return false;
        }

        [Obsolete("The result of the expression is always 'true' since a value of type 'Orientation2' is never equal to 'null'", error: true)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Orientation2? a, Orientation2 b)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 operator *(Orientation2 orientation, Vector2 vector)
        {
            Vector2 v = orientation.mVector;
            // Rotates vector by this orientation. This is the same product as LocalToWorld, but
            // the result is not normalised.
            return new Vector2(v.X * vector.X - v.Y * vector.Y, v.Y * vector.X + v.X * vector.Y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Orientation2 other)
        {
            Validation.Assert(IsValid);
            Validation.Assert(other.IsValid);

            return mVector.Equals(other.mVector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // Any object that is not an Orientation2, null included, compares unequal.
            return obj is Orientation2 && Equals((Orientation2)obj);
        }

        #endregion

        #region Overrides

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"{nameof(Orientation2)} {{ Raw {mVector}, Raw Forward = {Forward} }}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Hashes the same vector that equality compares, so equal values share a hash.
            return mVector.GetHashCode();
        }

        #endregion

        #region Binary Serialization

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(BinaryStreamWriter writer)
        {
            writer.WriteVector2r(mVector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(BinaryStreamReader reader)
        {
            // Reads the raw vector without normalising or validating it.
            mVector = reader.ReadVector2r();
        }

        #endregion
    }
}

/*
 * Defines two value types. SplineID names a spline by a collection and a spline name; its
 * equality, hash and operators all use both strings. BoneInfo is a mutable pair of a bone name and
 * a Vector3 position.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Serialization;

namespace Carbon.Core.Data
{
    public struct SplineID : IEquatable<SplineID>
    {
        public string CollectionName;
        public string SplineName;

        /// <summary>
        /// Both strings are null, and it equals any default-constructed SplineID. The field is
        /// static but not readonly.
        /// </summary>
        public static SplineID None = new SplineID();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SplineID UpdateSplineID(SplineID oldID)
        {
            // Keeps only the text after the last underscore and leaves the collection unchanged:
            // "a_b_c" becomes "c" and "abc" stays "abc". A trailing underscore, as in "a_", gives
            // an empty name. A null SplineName throws NullReferenceException.
            string[] nameParts = oldID.SplineName.Split('_');
            string name;
            if (nameParts.Length > 1)
            {
                name = nameParts[nameParts.Length - 1];
            }
            else
            {
                name = oldID.SplineName;
            }
            return new SplineID(oldID.CollectionName, name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SplineID(string splineName)
        {
            // This one-argument form always files the spline under the fixed collection "Player".
            CollectionName = "Player";
            SplineName = splineName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SplineID(string splineCollection, string splineName)
        {
            CollectionName = splineCollection;
            SplineName = splineName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(SplineID other)
        {
            // string == compares ordinally, so names that differ only in case are different IDs.
            return CollectionName == other.CollectionName && SplineName == other.SplineName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            if (other is SplineID)
            {
                return Equals((SplineID) other);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // A null string adds 0. XOR makes the hash symmetric: swapping the two names gives the
            // same hash, and two equal names give 0. Equal IDs still hash alike, as Equals
            // requires.
            return (CollectionName?.GetHashCode() ?? 0) ^ (SplineName?.GetHashCode() ?? 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(SplineID first, SplineID second)
        {
            // Gives the same result as Equals, checking the fields in the other order.
            return first.SplineName == second.SplineName && first.CollectionName == second.CollectionName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(SplineID first, SplineID second)
        {
            return first.SplineName != second.SplineName || first.CollectionName != second.CollectionName;
        }
    }

    /// <summary>
    /// A plain mutable pair whose default has a null Name and the default Vector3.
    /// </summary>
    public struct BoneInfo
    {
        private string mName;
        private Vector3 mPosition;

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mName = value; }
        }

        public Vector3 Position
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mPosition; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mPosition = value; }
        }
    }
}

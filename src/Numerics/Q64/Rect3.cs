/*
 * Represents an axis-aligned 3D box as two corner vectors, with mMin holding the smaller
 * coordinate on each axis and mMax the larger. The two-corner constructor sorts each axis on its
 * own, so callers may pass opposite corners in any order. The corner-plus-size constructor takes
 * the corner as Min and adds the sizes to get Max. Width, Height and Depth are recomputed from the
 * stored corners on each read. PointInsideClosestTo builds on Contains and clamps a point onto the
 * box one axis at a time.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public struct Rect3
    {
        /// <summary>
        /// Lowest corner on every axis; being readonly, it is written only by the constructors.
        /// </summary>
        private readonly Vector3 mMin;

        /// <summary>
        /// Highest corner on every axis, paired with mMin; the getters and queries read the two
        /// together.
        /// </summary>
        private readonly Vector3 mMax;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rect3(Vector3 corner1, Vector3 corner2)
        {
            // Each axis is compared separately, so neither stored corner need equal either input:
            // corners (1,5,2) and (4,0,9) give Min (1,0,2) and Max (4,5,9). When two coordinates
            // are equal the else branch runs and both fields get the same value.
            if (corner1.X < corner2.X)
            {
                mMin.X = corner1.X;
                mMax.X = corner2.X;
            }
            else
            {
                mMin.X = corner2.X;
                mMax.X = corner1.X;
            }
            if (corner1.Y < corner2.Y)
            {
                mMin.Y = corner1.Y;
                mMax.Y = corner2.Y;
            }
            else
            {
                mMin.Y = corner2.Y;
                mMax.Y = corner1.Y;
            }
            if (corner1.Z < corner2.Z)
            {
                mMin.Z = corner1.Z;
                mMax.Z = corner2.Z;
            }
            else
            {
                mMin.Z = corner2.Z;
                mMax.Z = corner1.Z;
            }
            // This should be equivalent to sorting X, Y, & Z independently.
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rect3(Vector3 corner, Real width, Real height, Real depth)
        {
            // The corner becomes Min as given and is not sorted, so Min stays below Max only when
            // width, height and depth are zero or positive. A corner (1,1,1) with sizes 2, 3 and 4
            // gives Max (3,4,5).
            mMin = corner;
            // Don't use the Width/Height/Depth properties, because we're not fully constructed yet.
            mMax = new Vector3(corner.X + width, corner.Y + height, corner.Z + depth);
        }

        /// <summary>
        /// Derived on each read as Max minus Min on X, so it always agrees with the stored corners
        /// whichever constructor built them; Height and Depth do the same for Y and Z.
        /// </summary>
        public Real Width
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMax.X - mMin.X;
        }

        public Real Height
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMax.Y - mMin.Y;
        }

        public Real Depth
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMax.Z - mMin.Z;
        }

        /// <summary>
        /// Returned by value, so changing fields on the result leaves this box unchanged.
        /// </summary>
        public Vector3 Min
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMin;
        }

        public Vector3 Max
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMax;
        }

        /// <summary>
        /// Single-coordinate shortcuts into Min and Max; the other five follow the same pattern.
        /// </summary>
        public Real MinX
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMin.X;
        }

        public Real MinY
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMin.Y;
        }

        public Real MinZ
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMin.Z;
        }

        public Real MaxX
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMax.X;
        }

        public Real MaxY
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMax.Y;
        }

        public Real MaxZ
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mMax.Z;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(Vector3 point)
        {
            // Note: a point on a border IS considered contained!
            bool validMinX = point.X >= mMin.X;
            bool validMinY = point.Y >= mMin.Y;
            bool validMinZ = point.Z >= mMin.Z;
            bool validMaxX = point.X <= mMax.X;
            bool validMaxY = point.Y <= mMax.Y;
            bool validMaxZ = point.Z <= mMax.Z;
            return validMinX && validMinY && validMinZ && validMaxX && validMaxY && validMaxZ;
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 PointInsideClosestTo(Vector3 point)
        {
            // A point already inside is returned unchanged, skipping the clamping below.
            if (Contains(point))
                return point;
            var x = point.X;
            var y = point.Y;
            var z = point.Z;
            // Each axis is clamped independently to its [Min, Max] range, which gives the nearest
            // point of an axis-aligned box. With Min (0,0,0), Max (2,2,2) and point (5,-1,1), X
            // becomes 2, Y becomes 0 and Z stays 1, giving (2,0,1).
            if (x < mMin.X)
                x = mMin.X;
            else if (x > mMax.X)
                x = mMax.X;
            if (y < mMin.Y)
                y = mMin.Y;
            else if (y > mMax.Y)
                y = mMax.Y;
            if (z < mMin.Z)
                z = mMin.Z;
            else if (z > mMax.Z)
                z = mMax.Z;

            return new Vector3(x, y, z);
        }
    }
}

/*
 * A corner of a convex hull: its position and the cone its edges form. Two corners are equal only
 * when both position and cone match, and the hash mixes both parts. Exterior-region and
 * circle-overlap queries go straight to the cone.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public struct ConvexCorner : IEquatable<ConvexCorner>
    {
        public readonly Vector2 Position;
        public readonly InfiniteCone2 CornerCone;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConvexCorner(Vector2 position, InfiniteCone2 cornerCone)
        {
            Position = position;
            CornerCone = cornerCone;
        }

        #region Equality

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(ConvexCorner other)
        {
            return Position.Equals(other.Position) && CornerCone.Equals(other.CornerCone);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Only a boxed ConvexCorner can be equal; null and other types give false.
            return obj is ConvexCorner && Equals((ConvexCorner)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked so overflow from the multiply by 397 wraps rather than throwing in
                // checked builds; both parts used by Equals feed the hash, so equal corners hash
                // alike.
                return (Position.GetHashCode() * 397) ^ CornerCone.GetHashCode();
            }
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfiniteCone2.ExteriorRegion GetExteriorRegionFor(Vector2 referencePosition)
        {
            return CornerCone.GetExteriorRegionFor(referencePosition);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CircleOverlapsExteriorRegion(Circle circle, InfiniteCone2.ExteriorRegion region)
        {
            return CornerCone.CircleOverlapsExteriorRegion(circle, region);
        }
    }
}

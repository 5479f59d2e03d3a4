using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// A semiplane is just one-half of a Cartesian plane.  In this implementation, the plane portion is encoded by a normal direction.
    /// The portion of the plane that is included is the part that the exterior normal is *NOT* pointing towards.  Note that the circle
    /// of normals is broken by any surface polygons in the context of Carbon, so the "inside" part of the semiplane is actually only the wrap-around
    /// portion that is attached to the end of the normal.
    /// </summary>
    public struct Semiplane : IEquatable<Semiplane>
    {
        public static readonly Semiplane DefaultInvalid = default; // default ends up being 0,0 for both a Vector2 and as semiplane (as default intialized)

        public readonly Orientation2 NormalDirection;

        /// <summary>
        /// The furthest-out parallel translation of the semiplane whose edge still touches the point (0,0)
        /// </summary>
        public readonly Real SupportValue;

        /// <summary>
        /// Create a semiplane from a normal direction and a support value
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Semiplane(Orientation2 exteriorNormalDirection, Real supportValue)
        {
            NormalDirection = exteriorNormalDirection;
            SupportValue = supportValue;
        }

        /// <summary>
        /// Create a semiplane from a normal direction and a point through the semiplane's boundary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Semiplane(Orientation2 exteriorNormal, Vector2 pointThroughBoundary)
        {
            NormalDirection = exteriorNormal;
            var normalVector = pointThroughBoundary - Vector2.Zero;
            SupportValue = normalVector.ProjectionLengthAlong(exteriorNormal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsPoint(Vector2 point)
        {
            var pointVector = point - Vector2.Zero;
            var projectedLength = pointVector.ProjectionLengthAlong(NormalDirection);
            return projectedLength <= SupportValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 PointOnBoundaryClosestTo(Vector2 point)
        {
            var pointVector = point - Vector2.Zero;
            var pointProjection = pointVector.ProjectionAlong(NormalDirection);
            var supportVector = NormalDirection.Forward * SupportValue;
            var supportProjection = supportVector.ProjectionAlong(NormalDirection);
            if (pointProjection.ProjectionLengthAlong(NormalDirection) <= supportProjection.ProjectionLengthAlong(NormalDirection))
                return pointVector - pointProjection + supportVector;
            return pointVector - pointProjection + supportVector;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 PointOnBoundaryClosestTo(Vector2 point, Real additionalGap)
        {
            var result = PointOnBoundaryClosestTo(point);
            var offset = NormalDirection.Forward * additionalGap;
            return result + offset;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DistanceToPoint(Vector2 point)
        {
            var pointOnBoundary = PointOnBoundaryClosestTo(point);
            return (pointOnBoundary - point).Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DistanceToSegment(Segment2 segment)
        {
            var recalcDist1 = segment.DistanceToPoint(PointOnBoundaryClosestTo(segment.From));
            var recalcDist2 = segment.DistanceToPoint(PointOnBoundaryClosestTo(segment.To));

            return Real.Min(recalcDist1, recalcDist2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Semiplane other) => SupportValue == other.SupportValue && NormalDirection == other.NormalDirection;
    }
}

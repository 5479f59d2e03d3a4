/*
 * Serves as the base for convex 2D shapes on Q64 reals. Subclasses supply signed distance, support
 * points, raycasting, equality and binary serialization. The base builds containment, circle
 * distance, padded support points and segment tests on top of those. Each shape also stores a uint
 * layer flag. PointOnBoundaryClosestTo approximates the boundary through repeated support and
 * distance queries, and the segment test with an out point tries that boundary point before
 * falling back to RaycastHits.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Extensions;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.IO.Streams;

namespace Carbon.Core.Numerics.Q64
{
    public abstract partial class ConvexBase : IEquatable<ConvexBase>, IBinaryStreamSerializable
    {
        private uint mLayerFlag;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLayerFlag(uint newLayer)
        {
            mLayerFlag = newLayer;
        }

        public uint LayerFlag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mLayerFlag;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool IntersectsSegment(Segment2 segment)
        {
            var axis  = new LineSegment(segment.From, segment.To);
            // Tests the segment point nearest Center first; if the shape contains that point, the
            // segment meets the shape.
            var boundaryNeigh = segment.ClosestPointTo(Center);

            if(ContainsPoint(boundaryNeigh))
                return true;

            // Otherwise a probe point is built beside whichever segment end is nearer that point.
            // The hit is then decided by the default proximity tolerance against a zero-radius
            // circle at the nearest point.
            var testPt = axis.From.DistanceToPoint(boundaryNeigh) < 
                axis.To.DistanceToPoint(boundaryNeigh) ? (axis.From + Vector2.RightDir) :
                (axis.To + Vector2.LeftDir);

            return Tolerances.DefaultProximity.CircleAcceptsPointAsHit(testPt, 
                new Circle(boundaryNeigh, Real.Zero));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool ContainsPoint(Vector2 point)
        {
            // Relies on the subclass distance being zero or negative inside. Capsule2 clamps
            // inside distances to zero, which still passes this test.
            return DistanceToPoint(point) <= Real.Zero;
        }

        public abstract Real DistanceToPoint(Vector2 point);

        public abstract Real DistanceToSegment(Segment2 segment);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DistanceToCircle(Vector2 point, Real circleRadius)
        {
            var dist = DistanceToPoint(point) - circleRadius;

            // Overlap clamps to zero: a point 3 away with radius 5 gives -2, which is returned as
            // 0.
            if (dist.IsNegative) dist = Real.Zero;

            return dist;
        }

        public abstract Vector2 PointAtMinimumDistanceClosestTo(Vector2 point, Real minimumDistance);

        public abstract Vector2 SupportPoint(Orientation2 supportDirection);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 SupportPoint(Orientation2 supportDirection, Real distanceFromConvex)
        {
            var supportPt = SupportPoint(supportDirection);

            // A zero pad skips the translation. Otherwise the support point moves outward along
            // supportDirection by distanceFromConvex.
            if (distanceFromConvex.IsZero)
                return supportPt;

            return 
                Vector2.Translate(supportPt, 
                supportDirection * distanceFromConvex);
        }

        public abstract bool Equals(ConvexBase other);

        public abstract bool RaycastHits(Vector2 rayOrigin, Orientation2 rayDirection, out Vector2 hitPoint);

        public abstract void Write(BinaryStreamWriter writer);

        public abstract void Read(BinaryStreamReader reader);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IntersectsSegment(Segment2 segment, out Vector2 pointOfIntersection)
        {
            Vector2 intersectionPoint;
            if(PointOnBoundaryClosestTo(segment.ClosestPointTo(this)).IntersectsRayAtPoint(
                segment.From, segment.Direction, out intersectionPoint))
            {
                pointOfIntersection = intersectionPoint;
                return true;
            }

            // The ray from segment.From counts only when the hit lies no farther from From than To
            // does, which keeps the hit within the segment's length.
            if(RaycastHits(segment.From, segment.Direction, out intersectionPoint) &&
               segment.From.DistanceToPoint(intersectionPoint) <= segment.From.DistanceToPoint(segment.To))
            {
                pointOfIntersection = intersectionPoint;
                return true;
            }

            pointOfIntersection = Vector2.Identity;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Vector2 PointOnBoundaryClosestTo(Vector2 point)
        {
            Vector2 projectedPoint,
                    cursor = point;

            Real distanceToPoint, prevDistance = DistanceToPoint(point);
            Orientation2 supportDirection = cursor.DirectionToPointFrom(Center);
            Vector2 pointOfSupport = SupportPoint(supportDirection);

            var steps = 0;
            do
            {
                if (cursor.DirectionToPointFrom(Center) == supportDirection)
                    cursor = Vector2.Translate(cursor, 
                                               supportDirection * Tolerances.DefaultProximity.PointDistAccuracy);

                cursor = pointOfSupport;

                new Segment2(cursor, cursor.RotatedRightAngleCCW()).ProjectPoint(point).IntersectsRayAtPoint(
                                                cursor, supportDirection, out projectedPoint);
                pointOfSupport = SupportPoint(supportDirection);
                distanceToPoint = DistanceToPoint(projectedPoint);

                // Stops once the new distance is not greater than the previous one. The loop also
                // ends when the projected x is within epsilon of zero, and the last projected
                // point is returned.
                if ((prevDistance - distanceToPoint).IsZeroOrPositive) break;

                prevDistance = distanceToPoint;
            } while (!projectedPoint.x.WithinEpsilon0(Real.Zero));

            return projectedPoint;
        }
    }
}

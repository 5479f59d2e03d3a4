/*
 * Groups static 2D helpers on fixed-point Real: a boundary orientation enum with its opposite,
 * circle against rect overlap with a penetration vector, a cell index choice from a direction, and
 * segment intersection. SegmentsIntersect runs a two-sided sign test through
 * EndpointsSeparatedBySegmentHelper. It returns a start point directly when that point gave a zero
 * sign, and otherwise solves for the crossing in SegmentIntersection.
 */
using System.Runtime.CompilerServices;

using Carbon.Core.Collections;

using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Core.Numerics.Q64
{
    public static partial class Geometry
    {
        public enum BoundaryOrientation
        {
            Positive = 1,
            Negative = -1,
            /// <summary>
            /// RightExterior and LeftExterior are aliases holding the same values as Positive and
            /// Negative.
            /// </summary>
            RightExterior = Positive,
            LeftExterior = Negative,
            OnBoundary = 0,
        }

        /// <summary>
        /// Lists only the two sided values; OnBoundary is left out.
        /// </summary>
        public static readonly BoundaryOrientation[] BoundaryOrientationValues = new[] { BoundaryOrientation.Positive, BoundaryOrientation.Negative };

        #region Orientation 

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BoundaryOrientation OppositeOrientation(this BoundaryOrientation orientation)
        {
            // Anything other than Positive, including OnBoundary, maps to Positive.
            return orientation == BoundaryOrientation.Positive ? BoundaryOrientation.Negative : BoundaryOrientation.Positive;
        }

        #endregion

        #region Predicates

        /// <summary>
        /// Whether the circle overlaps the rect: the point of the rect closest to its center lies within its radius.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RectIntersectCircle(Rect rect, Circle circle)
        {
            return RectIntersectCircle(rect, circle, out _);
        }

        /// <summary>
        /// As above; the penetration vector is how far the circle reaches into the rect, pointing out of it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RectIntersectCircle(Rect rect, Circle circle, out Vector2 penetrationVector)
        {
            // Vector from the rect point nearest the centre to the centre itself; it is zero when
            // the centre lies inside the rect.
            var fromClosest = circle.Center - rect.PointInsideClosestTo(circle.Center);
            var distanceSquared = fromClosest.LengthSquared;
            // The comparison is strict, so a circle that only touches the rect does not count as
            // overlapping.
            var overlaps = distanceSquared < circle.Radius * circle.Radius;

            // Example: for a rect from (0,0) to (2,2) and a circle at (3,1) with radius 1.5,
            // fromClosest is (1,0) and the squared distance is 1 < 2.25, so the penetration is
            // (1,0) times 0.5 = (0.5,0). A centre inside the rect overlaps but gets a zero vector.
            penetrationVector = overlaps && distanceSquared > Real.Zero
                ? fromClosest.Normalized * (circle.Radius - fromClosest.Length)
                : Vector2.Zero;
            return overlaps;
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetFirstCellIndex(Orientation2 normalizedDirection, int maxXQuadrant, int maxYQuadrant, out int quadrantX, out int quadrantY)
        {
            Validation.Assert(normalizedDirection.IsValid);

            // Left.x equals -Forward.y, so the two values compare the direction's x with its
            // negated y.
            Real forwardSupportValue = normalizedDirection.Forward.x, leftSupportValue = normalizedDirection.Left.x;
            Real maxSupportValue = Real.Max(forwardSupportValue, leftSupportValue);

            // Each index is the max alone, or the max plus (max - 1) when its value is the larger
            // one; on a tie both indices are raised. Example: direction (1,0) with both maxima 2
            // gives Forward.x 1 and Left.x 0, so quadrantY = 3 and quadrantX = 2, and the method
            // returns true.
            quadrantY = maxYQuadrant + (maxYQuadrant - 1) * (forwardSupportValue == maxSupportValue ? 1 : 0);
            quadrantX = maxXQuadrant + (maxXQuadrant - 1) * (leftSupportValue == maxSupportValue ? 1 : 0);

            return normalizedDirection.Forward.x > Real.Zero;
        }

        #region Intersection

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SegmentsIntersect(Segment2 oneSegment, Segment2 otherSegment, out Vector2 intersectionPoint)
        {
            // Both tests must pass, meaning each segment's endpoints get different signs with
            // respect to the other segment.
            if (!EndpointsSeparatedBySegmentHelper(otherSegment, oneSegment, out bool endPointOverlapThis) ||
                !EndpointsSeparatedBySegmentHelper(oneSegment, otherSegment, out bool endPointOverlapOther))
            {
                intersectionPoint = Vector2.Zero;
                return false;
            }

            // endPointOverlapThis means oneSegment.A gave sign zero against otherSegment, so A is
            // returned as the meeting point.
            if (endPointOverlapThis)
            {
                intersectionPoint = oneSegment.A;

                return true;
            }

            if (endPointOverlapOther)
            {
                intersectionPoint = otherSegment.A;

                return true;
            }

            // Only reached when both sign tests pass and neither start point gave zero.
            intersectionPoint = SegmentIntersection(oneSegment, otherSegment);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SegmentsIntersect(Segment2 oneSegment, Segment2 otherSegment)
        {
            if (!EndpointsSeparatedBySegmentHelper(otherSegment, oneSegment, out _) ||
                !EndpointsSeparatedBySegmentHelper(oneSegment, otherSegment, out _))
            {
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool EndpointsSeparatedBySegmentHelper(Segment2 separator, Segment2 endPointsOwner, out bool endPointOverlap)
        {
            // Sign of endpoint A as measured by separator.DirectionToCap.
            Real stepsSign = Real.Sign(separator.DirectionToCap(endPointsOwner.A));

            endPointOverlap = stepsSign == 0;

            // Equal signs mean the endpoints are not separated. This includes both endpoints
            // giving zero, so such a pair is reported as not intersecting.
            if (Real.Sign(separator.DirectionToCap(endPointsOwner.B)) == stepsSign)
            {
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 SegmentIntersection(Segment2 oneSegment, Segment2 otherSegment)
        {
            //No degenerate case!

            Vector2 oneDirection = oneSegment.B - oneSegment.A;
            Vector2 otherDirection = otherSegment.B - otherSegment.A;
            Vector2 offset = otherSegment.A - oneSegment.A;

            Real denominator = oneDirection.x * otherDirection.y - oneDirection.y * otherDirection.x;
            // Cross-product solution for the parameter along oneSegment. Example: for (0,0)-(2,0)
            // against (1,-1)-(1,1), the denominator is 2*2 - 0*0 = 4 and the numerator is 1*2 -
            // (-1)*0 = 2, so t = 0.5 and the point is (1,0).
            Real t = (offset.x * otherDirection.y - offset.y * otherDirection.x) / denominator;

            return oneSegment.A + oneDirection * t;
        }


        #endregion
    }
}

using System.Runtime.CompilerServices;

using Carbon.Core.Collections;

using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Core.Numerics.Q64
{
    public static class Geometry
    {
        public enum BoundaryOrientation
        {
            Positive = 1,
            Negative = -1,
        }

        public static readonly BoundaryOrientation[] BoundaryOrientationValues = new[] { BoundaryOrientation.Positive, BoundaryOrientation.Negative };

        #region Orientation 

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BoundaryOrientation OppositeOrientation(this BoundaryOrientation orientation)
        {
            return orientation == BoundaryOrientation.Positive ? BoundaryOrientation.Negative : BoundaryOrientation.Positive;
        }

        #endregion

        #region Predicates

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PointInsideCircle(Vector2 point, Vector2 center, Real radius)
        {
            Validation.Assert(radius > Real.Zero);

            return radius.SqrMagnitude() - Vector2.SqrMagnitude(point.x - center.x, point.y - center.y) > Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PointInsideTangentCircle(Vector2 point, Vector2 pointThroughTangent, Orientation2 tangentDirection, Real radius)
        {
            Validation.Assert(radius > Real.Zero, "Circle radius must be positive.");

            var orthoGonalized = tangentDirection.InverseOrientation.SupportValue(point.To(pointThroughTangent));

            var result = orthoGonalized < (radius.SqrMagnitude() - radius.SqrRep() + EqnSqrtQ64.SqrtToSqrtRelError1(radius.SqrMagnitude()));

            return result;
        }
        #endregion

        #region Projection

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 TangentPointInCircle(Vector2 center, Real radius, Vector2 pointAtTangentMeet, Geometry.BoundaryOrientation orientation)
        {
            //Compute the projection point
            var tangentLineDirection = pointAtTangentMeet.Orthogonalized;

            //tangentDirection = center - pointAtTangentMeet, thus -direction = pointAtTangentMeet - center
            var centerToTangentMeet = tangentLineDirection.InverseOrientation.SupportValue(pointAtTangentMeet - center);

            Validation.Assert(centerToTangentMeet.SqrRep() == 0L);

            var intersectionPoint = pointAtTangentMeet + tangentLineDirection.Forward * (centerToTangentMeet + ((int)orientation) * ((radius.SqrMagnitude() - centerToTangentMeet.SqrMagnitude()).SquareRoot()));

            Validation.Assert(Vector2.Dot((intersectionPoint - center), intersectionPoint.To(pointAtTangentMeet)) == 0 &&
                       (intersectionPoint - center).SqrMagnitude == (intersectionPoint - pointAtTangentMeet).SqrMagnitude + radius.SqrRep());

            return intersectionPoint;
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetFirstCellIndex(Orientation2 normalizedDirection, int maxXQuadrant, int maxYQuadrant, out int quadrantX, out int quadrantY)
        {
            Validation.Assert(normalizedDirection.IsValid);

            Real forwardSupportValue = normalizedDirection.Forward.x, leftSupportValue = normalizedDirection.Left.x;
            Real maxSupportValue = Real.Max(forwardSupportValue, leftSupportValue);

            quadrantY = maxXQuadrant + (maxXQuadrant - 1) * (forwardSupportValue == maxSupportValue ? 1 : 0);
            quadrantX = maxYQuadrant + (maxYQuadrant - 1) * (leftSupportValue == maxSupportValue ? 1 : 0);

            return normalizedDirection.Forward.x > Real.Zero;
        }

        #region Intersection

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SegmentsIntersect(Segment2 oneSegment, Segment2 otherSegment, out Vector2 intersectionPoint)
        {
            if (!EndpointsSeparatedBySegmentHelper(otherSegment, oneSegment, out bool endPointOverlapThis) ||
                !EndpointsSeparatedBySegmentHelper(oneSegment, otherSegment, out bool endPointOverlapOther))
            {
                intersectionPoint = Vector2.Zero;
                return false;
            }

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
            Real stepsSign = Real.Sign(separator.DirectionToCap(endPointsOwner.A));

            endPointOverlap = stepsSign == 0;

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
            Real t = (offset.x * otherDirection.y - offset.y * otherDirection.x) / denominator;

            return oneSegment.A + oneDirection * t;
        }


        #endregion
    }
}

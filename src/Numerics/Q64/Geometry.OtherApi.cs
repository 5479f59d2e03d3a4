// Left out of the build: methods of Geometry moved here verbatim. Nothing calls them, and they rest on
// another version of the fixed-point API (SqrMagnitude(), SqrRep(), EqnSqrtQ64, Orthogonalized).
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public static partial class Geometry
    {
        #region Predicates

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PointInsideCircle(Vector2 point, Vector2 center, Real radius)
        {
            // The assertion requires a strictly positive radius; a zero or negative radius fails
            // it.
            Validation.Assert(radius > Real.Zero);

            // Squared radius is compared with squared distance, so no square root is taken, and
            // the difference must be strictly positive: a point exactly on the circle is outside.
            // Example: radius 2 and a point offset (1,1) from the center give 4 − 2 = 2 > 0, so it
            // is inside.
            return radius.SqrMagnitude() - Vector2.SqrMagnitude(point.x - center.x, point.y - center.y) > Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PointInsideTangentCircle(Vector2 point, Vector2 pointThroughTangent, Orientation2 tangentDirection, Real radius)
        {
            Validation.Assert(radius > Real.Zero, "Circle radius must be positive.");

            // The vector from point to pointThroughTangent is measured along the inverse of the
            // tangent direction, giving one signed value for the comparison below.
            var orthoGonalized = tangentDirection.InverseOrientation.SupportValue(point.To(pointThroughTangent));

            // The bound is built from the squared radius, its SqrRep and a square-root error
            // allowance from EqnSqrtQ64, and the comparison is strict.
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

            // The result is the meet point moved along the tangent line by the projection plus or
            // minus √(r² − projection²); the integer value of orientation picks the sign and
            // scales the root.
            var intersectionPoint = pointAtTangentMeet + tangentLineDirection.Forward * (centerToTangentMeet + ((int)orientation) * ((radius.SqrMagnitude() - centerToTangentMeet.SqrMagnitude()).SquareRoot()));

            // The result is checked to form a right angle at the intersection and to satisfy
            // Pythagoras with the radius.
            Validation.Assert(Vector2.Dot((intersectionPoint - center), intersectionPoint.To(pointAtTangentMeet)) == 0 &&
                       (intersectionPoint - center).SqrMagnitude == (intersectionPoint - pointAtTangentMeet).SqrMagnitude + radius.SqrRep());

            return intersectionPoint;
        }
        #endregion
    }
}

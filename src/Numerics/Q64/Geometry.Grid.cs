/*
 * The two geometry helpers that GridCellTriangle.CircleBlocked calls (written by the grid area):
 * a disc-against-disc reach test and the closest segment along a segment's line.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public static partial class Geometry
    {
        /// <summary>
        /// Whether the disc of radiusA around a and the disc of radiusB around b touch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool WithinRadiusRagged(Vector2 a, Real radiusA, Vector2 b, Real radiusB)
        {
            var reach = radiusA + radiusB;
            return (a - b).LengthSquared <= reach * reach;
        }

        /// <summary>
        /// The segment of the same length and direction whose From is the point of this segment
        /// closest to point, so it lies on the same line and LeftOf answers as for this segment.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Segment2 ClosestSegment(this Segment2 segment, Vector2 point)
        {
            var from = segment.ClosestPointInSegmentTo(point);
            return new Segment2(from, from + (segment.To - segment.From));
        }
    }
}

/*
 * Checks fixed-point vectors, orientations, segments, rects, circles, 3D boxes, and integer rects,
 * vectors and segments, with inputs chosen so results are exact or close to simple decimals.
 */
using Carbon.Core.Numerics.Q64;
using Xunit;
using static Carbon.Core.Tests.Numerics.RealMathTests;
using Math = Carbon.Core.Numerics.Q64.Math;

namespace Carbon.Core.Tests.Numerics
{
    public class GeometryTests
    {
        /// <summary>
        /// Internal, so ConvexTests can use it through using static.
        /// </summary>
        internal static Vector2 V(int x, int y) => Vector2.CreateFromInts(x, y);

        [Fact]
        public void VectorsMeasureRotateAndProject()
        {
            Assert.Equal(5.0, D(V(3, 4).Length));
            Near(0.6, V(3, 4).Normalized.x);
            // Projection onto the x axis keeps only x = 3.
            Assert.Equal(V(3, 0), V(3, 4).ProjectionOnto(V(2, 0)));
            Near(90, Vector2.AngleBetween(V(1, 0), V(0, 5)), 1e-4);
            Vector2 rotated = Vector2.Rotate(V(1, 0), Math.HalfPI);
            Near(0, rotated.x);
            // Rotating (1, 0) by +π/2 gives (0, -1), a clockwise turn.
            Near(-1, rotated.y);
            Assert.Equal(25.0, D(Vector2.SqrDistance(V(0, 0), V(3, 4))));
            Assert.True(V(1, 2).IsApproximately(V(1, 2) + new Vector2(Real.Epsilon, Real.Zero)));
            Assert.False(V(1, 2).IsApproximately(V(1, 3)));
            Assert.Equal(V(1, 0), V(1, 0).PerpendicularTowards(V(0, 1)));
            // A parallel target gives the zero vector.
            Assert.Equal(Vector2.Zero, V(1, 0).PerpendicularTowards(V(2, 0)));

            var a = new Vector3(1, 0, 0);
            var b = new Vector3(0, 1, 0);
            Assert.Equal(new Vector3(0, 0, 1), Vector3.CrossProduct(a, b));
            Near(90, Vector3.AngleBetween(a, b), 1e-4);
            // About the -z axis, the turn from x to y counts as -90 degrees.
            Near(-90, Vector3.SignedAngleBetween(a, b, new Vector3(0, 0, -1)), 1e-4);
            // The closest point is clamped to the segment's end (1, 0, 0).
            Assert.Equal(new Vector3(1, 0, 0), new Vector3(5, 0, 0).ClosestPointInSegment(new Vector3(0, 0, 0), new Vector3(1, 0, 0)));
        }

        [Fact]
        public void OrientationRotatesBetweenLocalAndWorld()
        {
            Orientation2 up = Orientation2.FromDirection(V(0, 2));
            Assert.Equal(V(0, 1), up.Forward);
            // FromDirection normalises (0, 2) to (0, 1), and Left is Forward turned a quarter
            // counter-clockwise.
            Assert.Equal(V(-1, 0), up.Left);
            Assert.Equal(V(0, 1), up.LocalToWorld(Orientation2.LocalForward).Forward);
            Assert.Equal(V(-1, 0), up.LocalToWorld(Orientation2.LocalLeft).Forward);
            Assert.Equal(V(1, 0), up.WorldToLocal(up).Forward);
            // Local (1, 2) maps to 1·Forward + 2·Left = (0, 1) + (-2, 0) = (-2, 1).
            Assert.Equal(V(-2, 1), up * V(1, 2));
            Near(1.57079633, up.AngleTo(Orientation2.LocalForward), 1e-6);
            // Unlike Vector2.Rotate above, RotatedBy with +π/2 turns counter-clockwise, taking (0,
            // 1) to (-1, 0).
            Near(-1, up.RotatedBy(Math.HalfPI).Forward.x);
            // The support value along (0, 1) is the point's y.
            Assert.Equal(3.0, D(up.SupportValue(V(5, 3))));
        }

        [Fact]
        public void SegmentDistancesAndIntersection()
        {
            var segment = new Segment2(V(0, 0), V(2, 0));
            Assert.Equal(1.0, D(segment.DistanceToPoint(V(0, 1))));
            Assert.Equal(V(2, 0), segment.ClosestPointInSegmentTo(V(5, 3)));
            Assert.Equal(V(1, 0), segment.Midpoint);
            // (1, -1) lies below the segment, which counts as its right exterior side.
            Assert.Equal(Geometry.BoundaryOrientation.RightExterior, segment.SideRelativeToNormal(V(1, -1)));
            // The nearest points are (1, 0) and the end (1, 1).
            Near(1, segment.DistanceToSegment(new Segment2(V(1, 1), V(1, 3))));
            // Parallel segments: measured without the shift by three units that the code once added.
            Near(1, segment.DistanceToSegment(new Segment2(V(0, 1), V(2, 1))));
            Near(1, segment.DistanceToSegmentSquared(new Segment2(V(0, -1), V(2, -1))));
            // Crossing, separate and short-against-long parallel pairs.
            var other = new Segment2(V(1, 1), V(5, 1));
            // The segment x = 3 from y 0 to 2 crosses y = 1 at (3, 1), so the distance is 0; the
            // one from (3, 5) down to (3, 2) stops 1 short.
            Near(0, other.DistanceToSegment(new Segment2(V(3, 0), V(3, 2))));
            Near(0, other.DistanceToSegmentSquared(new Segment2(V(3, 0), V(3, 2))));
            Near(1, other.DistanceToSegment(new Segment2(V(3, 5), V(3, 2))));
            Near(1, other.DistanceToSegmentSquared(new Segment2(V(3, 5), V(3, 2))));
            // A short segment and a longer parallel one at y = 3 lie 2 apart, 4 squared.
            Near(2, new Segment2(V(1, 1), V(2, 1)).DistanceToSegment(new Segment2(V(-9, 3), V(5, 3))));
            Near(4, new Segment2(V(1, 1), V(2, 1)).DistanceToSegmentSquared(new Segment2(V(-9, 3), V(5, 3))));

            Assert.True(Geometry.SegmentsIntersect(new Segment2(V(0, 0), V(2, 2)), new Segment2(V(0, 2), V(2, 0)), out Vector2 crossing));
            Assert.Equal(V(1, 1), crossing);
            // The segment from (0, 2) to (2, 1) stays above y = 0.
            Assert.False(Geometry.SegmentsIntersect(new Segment2(V(0, 0), V(1, 0)), new Segment2(V(0, 2), V(2, 1))));
        }

        [Fact]
        public void RectsContainOverlapClipAndIntersect()
        {
            // A corner with width and height 2 spans (0, 0) to (2, 2).
            var rect = new Rect(V(0, 0), 2, 2);
            Assert.True(rect.Contains(new Vector2(Real.Half, Real.Half)));
            Assert.Equal(V(2, 1), rect.PointInsideClosestTo(V(5, 1)));
            Assert.True(rect.OverlapsRect(new Rect(V(1, 1), V(3, 3))));
            Assert.False(rect.OverlapsRect(new Rect(V(3, 3), V(4, 4))));
            Assert.True(rect.OverlapsCircle(new Circle(V(3, 1), Real.FromRational(3, 2)), out Vector2 penetration));
            // The circle at (3, 1) with radius 1.5 reaches x = 1.5, which is 0.5 past the edge x =
            // 2.
            Near(0.5, penetration.x);
            // The nearest corner (2, 2) is √8 ≈ 2.83 from (4, 4), beyond radius 2.
            Assert.False(rect.OverlapsCircle(new Circle(V(4, 4), 2)));
            Assert.Equal(new Rect(V(1, 1), V(2, 2)), rect.Clip(new Rect(V(1, 1), V(5, 5))));
            // Along (1, -1)/√2 the furthest corner is (2, 0), with value 2/√2; multiplying by √2
            // gives 2, compared to five decimal places.
            Assert.Equal(2.0, D(rect.MaxSupportValue(Orientation2.FromDirection(V(1, -1))) * Math.SqrtTwo), 5);
            Assert.Equal(V(2, 2), rect.MaxSupportCorner(Orientation2.UpRight));
            Assert.Equal(V(0, 0), rect.MinSupportCorner(Orientation2.UpRight));
            // LocalLeft through (1, 5) is the vertical line x = 1, which crosses the rect;
            // LocalForward through (0, 5) is y = 5, which passes above it.
            Assert.True(rect.IntersectsLine(V(1, 5), Orientation2.LocalLeft));
            Assert.False(rect.IntersectsLine(V(0, 5), Orientation2.LocalForward));
            Assert.True(rect.IntersectsSegment(new Segment2(V(-1, 1), V(3, 1))));
            Assert.False(rect.IntersectsSegment(new Segment2(V(3, 0), V(3, 2))));
            // The segment lies on x + y = 6, beyond the corner (2, 2), where x + y = 4.
            Assert.False(rect.IntersectsSegment(new Segment2(V(2, 4), V(4, 2))));
            // With the corner at the origin, Normalize halves (2, 2) to (1, 1) and
            // TransformNormalized doubles (2, 2) to (4, 4).
            Assert.Equal(V(1, 1), rect.Normalize(V(2, 2)));
            Assert.Equal(V(4, 4), rect.TransformNormalized(V(2, 2)));
        }

        [Fact]
        public void CircleAndIntRectBounds()
        {
            Assert.Equal(new Rect(V(1, 1), V(5, 5)), new Circle(V(3, 3), 2).BoundingRect);
            var box = new Rect3(new Vector3(1, 1, 1), 1, 2, 3);
            // Rect3 from (1, 1, 1) with sizes 1, 2 and 3 spans to (2, 3, 4), and that far corner
            // counts as inside.
            Assert.True(box.Contains(new Vector3(2, 3, 4)));
            // (5, 0, 4) is clamped per axis to (2, 1, 4).
            Assert.Equal(new Vector3(2, 1, 4), box.PointInsideClosestTo(new Vector3(5, 0, 4)));

            var a = new IntRect(0, 0, 4, 4);
            // Read as x, y, width, height, (0, 0, 4, 4) and (2, 2, 4, 4) share the 2x2 square at
            // (2, 2).
            Assert.Equal(new IntRect(2, 2, 2, 2), IntRect.Intersect(a, new IntRect(2, 2, 4, 4)));
            Assert.Equal(IntRect.Zero, IntRect.Intersect(a, new IntRect(5, 5, 1, 1)));
            Assert.Equal(new IntRect(0, 0, 6, 6), IntRect.Union(a, new IntRect(2, 2, 4, 4)));
            // Expand grows one unit on every side, so width 4 becomes 6.
            Assert.Equal(new IntRect(-1, -1, 6, 6), IntRect.Expand(a, IntVector2.One));
            // Contains includes the far edge x = 4.
            Assert.True(a.Contains(4, 4) && !a.Contains(5, 0));
            // Scale(2) doubles both corner and size: (1, 1) with size 2 becomes (2, 2) to (6, 6).
            Assert.Equal(new Rect(V(2, 2), V(6, 6)), new IntRect(1, 1, 2, 2).Scale(2));
            // OpAll needs every component to compare true and OpAny needs one, so (1, 5) passes
            // only through x.
            Assert.True(new IntVector2(1, 2).OpAll < new IntVector2(2, 3));
            Assert.False(new IntVector2(1, 5).OpAll < new IntVector2(2, 3));
            Assert.True(new IntVector2(1, 5).OpAny < new IntVector2(2, 3));

            var segment = new IntLineSegment2(new IntVector2(1, 0), new IntVector2(3, 2));
            // Two clockwise quarter turns negate both ends, and a clockwise turn followed by a
            // counter-clockwise one cancel.
            Assert.Equal(new IntLineSegment2(new IntVector2(-1, 0), new IntVector2(-3, -2)), segment.Rotate90CW().Rotate90CW());
            Assert.Equal(segment, segment.Rotate90CW().Rotate90CCW());
        }
    }
}

/*
 * Checks convex hulls, polygon intersection and enclosure, common tangents between two polygons
 * and the semiplanes built from them, convex polygon queries, dual polygons made of semiplanes,
 * and infinite cones. Polygons are built as hulls of point clouds given as flat x, y lists.
 */
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Xunit;
using static Carbon.Core.Tests.Numerics.GeometryTests;
using static Carbon.Core.Tests.Numerics.RealMathTests;

namespace Carbon.Core.Tests.Numerics
{
    public class ConvexTests
    {
        private static Collection<Vector2> Points(params int[] xy)
        {
            var points = new Collection<Vector2>();
            // Numbers are read as x, y pairs; an odd count makes xy[i + 1] run past the end and
            // throw.
            for (int i = 0; i < xy.Length; i += 2)
                points.Add(V(xy[i], xy[i + 1]));
            return points;
        }

        private static ConvexPolygon Polygon(params int[] xy)
        {
            var polygon = new ConvexPolygon();
            ConvexPolygon.SetFromPointCloud(polygon, Points(xy), new ConvexHullScratchpad());
            return polygon;
        }

        /// <summary>
        /// The four vertices lie one unit from (centreX, 0) along each axis, so the diamond spans
        /// centreX - 1 to centreX + 1 in x.
        /// </summary>
        private static ConvexPolygon Diamond(int centreX) => Polygon(centreX, -1, centreX + 1, 0, centreX, 1, centreX - 1, 0);

        [Fact]
        public void ConvexHullKeepsTheCornersCounterClockwise()
        {
            var scratchpad = new ConvexHullScratchpad();
            ConvexAlgorithms.FindConvexHullIndices(Points(0, 0, 2, 2, 1, 1, 2, 0, 0, 2, 1, 0), scratchpad);
            // The hull keeps (0,0), (2,0), (2,2) and (0,2) counter-clockwise from index 0, and
            // drops the interior point (1,1) and the edge point (1,0).
            Assert.Equal(new[] { 0, 3, 1, 4 }, scratchpad.ConvexHullIndices.Items);

            ConvexAlgorithms.FindConvexHullIndices(Points(5, 5, 3, 1, 1, 3, 4, 4, 2, 2), scratchpad);
            // (2,2) lies on the edge from (3,1) to (1,3) and (4,4) lies inside, so only the
            // triangle remains, listed counter-clockwise from (1,3).
            Assert.Equal(new[] { 2, 1, 0 }, scratchpad.ConvexHullIndices.Items);
        }

        [Fact]
        public void PolygonsIntersectEncloseAndBound()
        {
            // Diamonds centred 4 apart span -1..1 and 3..5 and do not meet; centred 1 apart they
            // overlap.
            Assert.False(ConvexAlgorithms.PolygonsIntersect(Diamond(0), Diamond(4)));
            Assert.True(ConvexAlgorithms.PolygonsIntersect(Diamond(0), Diamond(1)));
            // The triangle's nearest vertex, (1,1), has x + y = 2, past the diamond's edge x + y =
            // 1.
            Assert.False(ConvexAlgorithms.PolygonsIntersect(Diamond(0), Polygon(1, 1, 3, 1, 3, 3)));
            Assert.True(ConvexAlgorithms.EitherPolygonIsEnclosed(Polygon(-3, -3, 3, -3, 3, 3, -3, 3), Diamond(0)));
            Assert.False(ConvexAlgorithms.EitherPolygonIsEnclosed(Diamond(0), Diamond(1)));
            Assert.Equal(new Rect(V(3, -1), V(5, 1)), ConvexAlgorithms.CalculateAABB(Diamond(4)));
        }

        [Fact]
        public void CommonTangentsAndTheirSemiplanes()
        {
            var scratchpad = new CommonTangentsScratchpad();
            ConvexPolygon left = Diamond(0), right = Diamond(4);
            // Both diamonds are hulled from points given in the same order, so their top and
            // bottom vertices have the same indices and one index serves either polygon.
            int top = left.SupportIndex(Orientation2.LocalLeft), bottom = left.SupportIndex(Orientation2.LocalRight);

            // The exterior tangents are the lines y = 1 and y = -1, each through the top or the
            // bottom vertex of both diamonds.
            Assert.True(ConvexAlgorithms.TryFindCommonExteriorTangents(left, right, scratchpad));
            Assert.Equal(2, scratchpad.NumberOfTangents);
            Assert.Contains((top, top), Pairs(scratchpad));
            Assert.Contains((bottom, bottom), Pairs(scratchpad));

            scratchpad.Clear();
            Assert.True(ConvexAlgorithms.TryFindCommonInteriorTangents(left, right, scratchpad));
            // The interior tangents cross between the diamonds, each running from one diamond's
            // bottom to the other's top; sorting makes their order irrelevant.
            Assert.Equal(new[] { (bottom, top), (top, bottom) }, Sorted(Pairs(scratchpad)));

            scratchpad.Clear();
            // Overlapping diamonds have no line between them, so no interior tangent exists.
            Assert.False(ConvexAlgorithms.TryFindCommonInteriorTangents(left, Diamond(1), scratchpad));

            Semiplane semiplane = ConvexAlgorithms.ComputeSemiplaneFromSharedTangentContaining(left, right, top, top,
                ConvexAlgorithms.SharedTangentHint.ContainsBoth);
            // The tangent through both tops is y = 1, so the semiplane with normal (0, 1) and
            // support value 1 holds both diamonds.
            Assert.Equal(V(0, 1), semiplane.NormalDirection.Forward);
            Assert.Equal(1.0, D(semiplane.SupportValue));

            // A segment lying on the tangent: the hint picks the side.
            ConvexPolygon segment = Polygon(-1, 5, 0, 5, 1, 5), buddy = Polygon(3, 5, 4, 4, 5, 5);
            // The flat segment lies on y = 5 itself, so the hint alone picks the side: Separating
            // keeps the side with (0, 6), away from the buddy's (4, 4), and ContainsBoth keeps the
            // side holding it.
            Semiplane separating = ConvexAlgorithms.ComputeSemiplaneFromSharedTangentContaining(segment, buddy, 1, 0,
                ConvexAlgorithms.SharedTangentHint.Separating);
            Assert.False(separating.ContainsPoint(V(4, 4)));
            Assert.True(separating.ContainsPoint(V(0, 6)));
            Assert.True(ConvexAlgorithms.ComputeSemiplaneFromSharedTangentContaining(segment, buddy, 1, 0,
                ConvexAlgorithms.SharedTangentHint.ContainsBoth).ContainsPoint(V(4, 4)));
        }

        private static (int, int)[] Pairs(CommonTangentsScratchpad scratchpad)
        {
            var pairs = new (int, int)[scratchpad.NumberOfTangents];
            for (int i = 0; i < pairs.Length; ++i)
                pairs[i] = (scratchpad.TangentIndices1[i], scratchpad.TangentIndices2[i]);
            return pairs;
        }

        private static (int, int)[] Sorted((int, int)[] pairs)
        {
            // Sorts in place by first index, then second, and returns the same array.
            System.Array.Sort(pairs);
            return pairs;
        }

        [Fact]
        public void ConvexPolygonQueries()
        {
            ConvexPolygon square = Polygon(0, 0, 2, 0, 2, 2, 0, 2, 1, 1);
            // The centre point (1,1) is not a corner, so four vertices remain.
            Assert.Equal(4, square.VertexCount);
            Assert.Equal(2.0, D(square[square.RightMostIndex].x));
            Assert.True(square.ContainsPoint(V(1, 1)));
            Assert.False(square.ContainsPoint(V(3, 1)));
            // (3, 1) is one unit right of the edge x = 2.
            Near(1, square.DistanceToPoint(V(3, 1)));
            Assert.True(square.IntersectsSegment(new Segment2(V(-1, 1), V(3, 1))));
            Assert.False(square.IntersectsRect(new Rect(V(3, 3), V(4, 4))));
            Assert.True(square.IntersectsRect(new Rect(V(1, 1), V(4, 4))));
            Assert.Equal(0.0, D(square[square.LeftMostIndex].x));
            // A ray from (-2, 1) along +x first meets the left edge at (0, 1).
            Assert.True(square.RaycastHits(V(-2, 1), Orientation2.LocalForward, out Vector2 hit));
            Assert.Equal(V(0, 1), hit);
            Assert.Equal(V(2, 2), square.SupportPoint(Orientation2.FromDirection(V(1, 1))));
            Assert.Equal(2.0, D(square.MaxSupportValue(Orientation2.LocalForward)));

            var box = new ConvexPolygon();
            box.SetFromRect(new Rect(V(3, 3), V(5, 4)));
            Assert.Equal(3.0, D(box[box.LeftMostIndex].x));
            Assert.Equal(5.0, D(box[box.RightMostIndex].x));
        }

        [Fact]
        public void DualPolygonSemiplaneAndCone()
        {
            var dual = new DualPolygon();
            dual.AddSemiplane(new Semiplane(Orientation2.LocalForward, 2));
            dual.AddSemiplane(new Semiplane(Orientation2.LocalLeft, 2));
            // The two semiplanes keep x ≤ 2 and y ≤ 2, so (3, 1) is outside and Diamond(2), which
            // reaches x = 3, is not fully contained.
            Assert.True(dual.Contains(V(1, 1)));
            Assert.False(dual.Contains(V(3, 1)));
            Assert.True(dual.FullyContains(Diamond(0)));
            Assert.False(dual.FullyContains(Diamond(2)));

            var semiplane = new Semiplane(Orientation2.LocalLeft, V(5, 2));
            // The support value comes from the given point: (5, 2) along normal (0, 1) gives 2.
            Assert.Equal(2.0, D(semiplane.SupportValue));
            Assert.Equal(3.0, D(semiplane.DistanceToPoint(V(1, 5))));
            // Distance is unsigned: (1, 0), 2 below the boundary, gives 2 just as (1, 5), 3 above
            // it, gives 3.
            Assert.Equal(2.0, D(semiplane.DistanceToPoint(V(1, 0))));

            var cone = new InfiniteCone2(Orientation2.LocalRight, Orientation2.LocalBack);
            Assert.Equal(InfiniteCone2.ExteriorRegion.Both, cone.GetRegionForPoint(V(1, 1)));
            Assert.Equal(InfiniteCone2.ExteriorRegion.None, cone.GetRegionForPoint(V(-1, -1)));
            Assert.Equal(InfiniteCone2.ExteriorRegion.Right, cone.GetRegionForPoint(V(1, -1)));
            Assert.Equal(V(-1, 0), cone.GetPolarCone().RightExteriorNormal.Forward);
        }
    }
}

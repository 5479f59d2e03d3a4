/*
 * Exercises cell geometry on a 5x5 bounded grid laid out from the origin with unit cells: circle
 * and segment cell iterators, corner-triangle blocking, flood fills that follow open triangle
 * contacts, baking of obstacle and component IDs on a pathfinding layer, and raycasts. Points are
 * given in tenths of a unit, so Point(15, 15) is the centre of cell (1,1). Most cell results are
 * turned into sorted (column, row) lists, so they check which cells are yielded and not their
 * order.
 */
using System.Collections.Generic;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Grid;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Xunit;

namespace Carbon.Core.Tests.Grid
{
    public class GridBlockingTests
    {
        private static readonly Grid2 kGrid = new Grid2(5, 5, Grid2Topology.Bounded);
        private static readonly GridRect kRect = new GridRect(Vector2.Zero, Real.One, kGrid);

        /// <summary>
        /// Built from the integer ratio tenths/10, so Tenths(15) is 15/10 = 1.5.
        /// </summary>
        private static Real Tenths(int tenths) => Real.FromRational(tenths, 10);

        private static Vector2 Point(int xTenths, int yTenths) => new Vector2(Tenths(xTenths), Tenths(yTenths));

        private static GridCellID Cell(int column, int row) => kGrid.GetCellID(column, row);

        private static List<(int, int)> Coordinates(IEnumerable<GridCellID> cells)
        {
            var coordinates = new List<(int, int)>();
            foreach (var cell in cells)
                coordinates.Add((kGrid.ColumnIndex(cell), kGrid.RowIndex(cell)));
            coordinates.Sort();
            return coordinates;
        }

        private static List<(int, int)> TriangleFill<TRule>(GridCellID start, TRule rule) where TRule : IGridFillRule
        {
            var scratchpad = new GridTriangleFloodFillScratchpad(16);
            GridAlgorithms.GridTriangleFloodFill(start, kGrid, rule, scratchpad);
            // Every fill is expected to close as many cells as it floods.
            Assert.Equal(scratchpad.ClosedCells.Count, scratchpad.FloodedCells.Count);
            return Coordinates(scratchpad.FloodedCells);
        }

        /// <summary>A wall of full blocks up column 2, and cell (1,1) open only in its min corner.</summary>
        private static PathfindingGridLayer WalledLayer()
        {
            var layer = new PathfindingGridLayer();
            for (int row = 0; row < 5; row++)
                layer.SetBlockData(GridCellModification.BlockFullCell.ToGridCellTriangle(), Cell(2, row));
            layer.SetBlockData(GridCellTriangle.MinCornerOpen, Cell(1, 1));
            return layer;
        }

        [Fact]
        public void CircleIteratorYieldsTheCellsTheCircleTouches()
        {
            // The centre (1.5, 1.5) with radius 0.6 reaches from 0.9 to 2.1 on each axis, crossing
            // into the four side neighbours, while the nearest cell corners are √0.5 ≈ 0.71 away,
            // so no diagonal cell is touched.
            var cells = new GridCircleIterator(kRect, new Circle(Point(15, 15), Tenths(6)));
            var touched = new List<GridCellID>();
            while (cells.MoveNext())
                touched.Add(cells.Current);
            Assert.Equal(new[] { (0, 1), (1, 0), (1, 1), (1, 2), (2, 1) }, Coordinates(touched));
        }

        private static List<GridCellID> WalkSegment(Vector2 from, Vector2 to, GridRect? rect = null)
        {
            var cells = new SegmentCellIterator(rect ?? kRect, new Segment2(from, to));
            // Current is read before the first MoveNext and again after the loop; since the
            // expected lists below hold each cell once, the iterator starts on the start cell and
            // leaves Current on the end cell when MoveNext returns false.
            var walked = new List<GridCellID> { cells.Current };
            while (cells.MoveNext())
                walked.Add(cells.Current);
            walked.Add(cells.Current);
            return walked;
        }

        [Fact]
        public void SegmentIteratorWalksFromTheStartCellToTheEndCell()
        {
            Assert.Equal(new[] { (0, 1), (1, 1), (2, 1), (3, 1) }, Coordinates(WalkSegment(Point(5, 15), Point(35, 15))));
            Assert.Equal(new[] { (2, 0), (2, 1), (2, 2), (2, 3) }, Coordinates(WalkSegment(Point(25, 35), Point(25, 5))));
            // An exact diagonal passes through the grid corners (3,3) and (2,2), so the walk steps
            // from cell to cell diagonally without visiting the side neighbours of those corners.
            Assert.Equal(new[] { (1, 1), (2, 2), (3, 3) }, Coordinates(WalkSegment(Point(35, 35), Point(15, 15))));
        }

        [Fact]
        public void SegmentIteratorWalksTheSameCellsOnAGridAwayFromTheOrigin()
        {
            // A whole-unit shift of both the rect and the segment must give the same cell IDs in
            // the same order, since these lists are compared unsorted.
            var position = Vector2.CreateFromInts(-20, -10);
            var shifted = new GridRect(position, Real.One, kGrid);
            var walks = new[] { (Point(5, 15), Point(35, 15)), (Point(25, 35), Point(25, 5)), (Point(5, 5), Point(35, 35)), (Point(35, 35), Point(15, 15)), (Point(5, 35), Point(35, 5)) };
            foreach (var (from, to) in walks)
                Assert.Equal(WalkSegment(from, to), WalkSegment(from + position, to + position, shifted));
        }

        [Fact]
        public void CornerTriangleBlocksTheFarSideOfItsDiagonal()
        {
            var triangle = GridCellTriangle.MinCornerOpen;
            var cell = Cell(0, 0);
            // The open triangle of MinCornerOpen lies below the cell's diagonal x + y = 1: (0.2,
            // 0.2) sums to 0.4 and is open, (0.8, 0.8) sums to 1.6 and is blocked.
            Assert.False(triangle.PointBlocked(cell, kRect, Point(2, 2)));
            Assert.True(triangle.PointBlocked(cell, kRect, Point(8, 8)));
            Assert.True(triangle.TryGetClosestPointTo(Point(8, 8), cell, kRect, out Vector2 closest));
            // The nearest point on the diagonal to (0.8, 0.8) is (0.5, 0.5), matched within 0.001.
            Assert.True((closest - Point(5, 5)).Length < Real.FromRational(1, 1000));
            // The circle at (0.2, 0.2) lies about 0.42 from the diagonal, more than its 0.1
            // radius; the one at (0.4, 0.4) lies about 0.14 away, less than its 0.4 radius.
            Assert.False(triangle.CircleBlocked(cell, kRect, new Circle(Point(2, 2), Tenths(1))));
            Assert.True(triangle.CircleBlocked(cell, kRect, new Circle(Point(4, 4), Tenths(4))));
            Assert.True(triangle.CircleBlocked(cell, kRect, new Circle(Point(7, 7), Tenths(1))));
            Assert.False(GridCellTriangle.AllBlocked.TryGetClosestPointTo(Point(8, 8), cell, kRect, out _));
            Assert.Equal((uint)GridCellID.NeighbourShift.DiagonalContactMask.OpenMinMin, triangle.GetOpenNeighbourContactFlag());
        }

        [Fact]
        public void ModificationsTurnIntoTriangles()
        {
            Assert.Equal(GridCellTriangle.AllBlocked, GridCellModification.BlockFullCell.ToGridCellTriangle());
            Assert.Equal(GridCellTriangle.AllOpen, GridCellModification.Neutral.ToGridCellTriangle());
            Assert.Equal(GridCellTriangle.MaxMinCornerOpen, GridCellModification.BlockMaxMinCorner.ToGridCellTriangle());
        }

        [Fact]
        public void FloodFillFillsEveryReachableCellOnce()
        {
            // An always-true predicate from (0,0) must reach all 25 cells, and off-grid
            // neighbours, which the bounded grid gives as None, must never be added.
            var pad = new GridAlgorithms.FloodFillScratchPad { TouchedCells = new SELRENEXHashSet<GridCellID>(), FloodedCells = new Collection<GridCellID>(), DiscoveredCells = new Stack<GridCellID>() };
            GridAlgorithms.FloodFill(Cell(0, 0), kGrid, new TruePredicate<GridCellID>(), pad);
            Assert.Equal(25, pad.FloodedCells.Count);
            Assert.DoesNotContain(GridCellID.None, pad.FloodedCells);
        }

        [Fact]
        public void TriangleFillFollowsOpenContactsInEveryDirection()
        {
            var open = new PathfindingGridLayer();
            // With no block data every cell is open, so fills from opposite corners both reach all
            // 25 cells.
            Assert.Equal(25, TriangleFill(Cell(4, 4), new ConnectedCellTriangleFillRule(open.GridConnectivity)).Count);
            Assert.Equal(25, TriangleFill(Cell(0, 0), new ConnectedCellTriangleFillRule(open.GridConnectivity)).Count);

            var layer = WalledLayer();
            // Columns 0 and 1 in every row: the wall in column 2 stops the fill, and (1,1) is
            // entered through its open triangle, which touches (0,1) and (1,0).
            var left = new[] { (0, 0), (0, 1), (0, 2), (0, 3), (0, 4), (1, 0), (1, 1), (1, 2), (1, 3), (1, 4) };
            Assert.Equal(left, TriangleFill(Cell(0, 4), new BlockedCellTriangleFillRule(layer.GridConnectivity)));
            Assert.Equal(left, TriangleFill(Cell(0, 4), new BlockedAndPlayableCellTriangleFillRule(layer)));
            // The connected rule is expected to leave out the partly blocked (1,1), which both
            // blocked rules include.
            Assert.DoesNotContain((1, 1), TriangleFill(Cell(0, 4), new ConnectedCellTriangleFillRule(layer.GridConnectivity)));

            // A corridor (1,0), (1,1), (1,2) where (1,1) is open only in its min corner: its open
            // triangle touches (1,0) below but not (1,2) above.
            var corridor = new GridConnectivity();
            // Every cell is closed first, so only the cells set below can be filled.
            for (int cellIndex = 0; cellIndex < kGrid.TotalCells; cellIndex++)
                corridor[kGrid.GetCellID(cellIndex)] = GridCellTriangle.AllBlocked;
            corridor[Cell(1, 0)] = GridCellTriangle.AllOpen;
            corridor[Cell(1, 2)] = GridCellTriangle.AllOpen;
            corridor[Cell(1, 1)] = GridCellTriangle.MinCornerOpen;
            Assert.Equal(new[] { (1, 0), (1, 1) }, TriangleFill(Cell(1, 0), new BlockedCellTriangleFillRule(corridor)));
            // From (1,2) the fill stops at once, because the blocked half of (1,1) faces it.
            Assert.Equal(new[] { (1, 2) }, TriangleFill(Cell(1, 2), new BlockedCellTriangleFillRule(corridor)));

            // Triangles that meet only at the corner point (2,2): the fill steps across it diagonally, both ways.
            corridor[Cell(1, 2)] = GridCellTriangle.MaxMinCornerOpen;
            corridor[Cell(2, 1)] = GridCellTriangle.MinMaxCornerOpen;
            Assert.Equal(new[] { (1, 2), (2, 1) }, TriangleFill(Cell(1, 2), new BlockedCellTriangleFillRule(corridor)));
            Assert.Equal(new[] { (1, 2), (2, 1) }, TriangleFill(Cell(2, 1), new BlockedCellTriangleFillRule(corridor)));
            // A min-corner triangle right of an open cell touches it along their shared side.
            corridor[Cell(2, 0)] = GridCellTriangle.MinCornerOpen;
            Assert.Equal(new[] { (1, 0), (1, 1), (2, 0) }, TriangleFill(Cell(1, 0), new BlockedCellTriangleFillRule(corridor)));
        }

        [Fact]
        public void BoundaryFillRulesKeepToTheGridBoundary()
        {
            var open = new GridConnectivity();
            // The 16 cells are the outer ring of the 5x5 grid: 25 minus the 3x3 interior.
            var ring = TriangleFill(Cell(0, 0), new ConnectedBoundaryTriangleFillRule(kGrid, open));
            Assert.Equal(16, ring.Count);
            Assert.DoesNotContain((1, 1), ring);
            // Left of the wall, the border cells are column 0 plus (1,0) and (1,4); (1,1) to (1,3)
            // are interior and so excluded.
            var leftBorder = new[] { (0, 0), (0, 1), (0, 2), (0, 3), (0, 4), (1, 0), (1, 4) };
            Assert.Equal(leftBorder, TriangleFill(Cell(0, 0), new BlockedBoundaryTriangleFillRule(kGrid, WalledLayer().GridConnectivity)));
        }

        [Fact]
        public void LayerBakesObstaclesAndComponentsAndFindsOverlaps()
        {
            var layer = WalledLayer();
            layer.BakeObstacleIDs(kGrid);
            layer.BakeConnectedComponents(kGrid);

            ushort wall = layer.ObstacleIDs[Cell(2, 0)];
            Assert.NotEqual(PathfindingGridLayer.kInvalidID, wall);
            Assert.Equal(wall, layer.ObstacleIDs[Cell(2, 4)]);
            // The blocked half of (1,1) touches the wall at (2,1), so it takes the wall's obstacle
            // ID; fully open (0,0) has none.
            Assert.Equal(wall, layer.ObstacleIDs[Cell(1, 1)]);
            Assert.Equal(PathfindingGridLayer.kInvalidID, layer.ObstacleIDs[Cell(0, 0)]);

            ushort leftSide = layer.ConnectedComponents[Cell(0, 0)];
            Assert.Equal(leftSide, layer.ConnectedComponents[Cell(1, 4)]);
            // The wall splits the open cells into a left and a right component, and a fully
            // blocked cell belongs to neither.
            Assert.NotEqual(leftSide, layer.ConnectedComponents[Cell(4, 4)]);
            Assert.Equal(PathfindingGridLayer.kInvalidID, layer.ConnectedComponents[Cell(2, 2)]);

            // A 0.2 circle at (2.5, 3.5) lies inside wall cell (2,3), while the one at (0.5, 3.5)
            // stays inside open cell (0,3); the second call passes centre and radius separately.
            Assert.True(layer.CircleOverlapsObstacles(kRect, new Circle(Point(25, 35), Tenths(2))));
            Assert.False(layer.CircleOverlapsObstacles(kRect, Point(5, 35), Tenths(4)));
            Assert.True(layer.ValidOccupationPosition(kRect, Point(5, 35), Tenths(4), leftSide));
            // (4.5, 3.5) is clear of obstacles, so it fails only because it lies in the right-hand
            // component rather than leftSide.
            Assert.False(layer.ValidOccupationPosition(kRect, Point(45, 35), Tenths(4), leftSide));
        }

        [Fact]
        public void RaycastIsStoppedByTheFirstBlockedCell()
        {
            var layer = WalledLayer();
            // Blocked before the bake, so (4,0) has an obstacle ID for the hit to report.
            layer.SetBlockData(GridCellTriangle.AllBlocked, Cell(4, 0));
            layer.BakeObstacleIDs(kGrid);
            var raycaster = new GridRaycaster(kRect, layer);

            // The ray starts inside blocked (4,0), so it is stopped there before it reaches the
            // wall.
            var hit = raycaster.Raycast(new RaycastRequest(Point(45, 5), Point(5, 35)));
            Assert.False(hit.Success);
            Assert.Equal(layer.ObstacleIDs[Cell(4, 0)], hit.HitObstacle);

            // Going from (3.5, 3.5) to (0.5, 4.5), the ray enters column 2 at x = 3 with y ≈ 3.67,
            // so the first wall cell it meets is (2,3).
            var wallHit = raycaster.Raycast(new RaycastRequest(Point(35, 35), Point(5, 45)));
            Assert.Equal(layer.ObstacleIDs[Cell(2, 3)], wallHit.HitObstacle);

            Assert.True(raycaster.Raycast(new RaycastRequest(Point(5, 5), Point(15, 5))).Success);
            // Inside (1,1) both ends have local x + y = 0.6, within the open min-corner triangle;
            // the end (1.8, 1.8) has local sum 1.6 and lies in the blocked half.
            Assert.True(raycaster.Raycast(new RaycastRequest(Point(11, 15), Point(15, 11))).Success);
            Assert.False(raycaster.Raycast(new RaycastRequest(Point(11, 15), Point(18, 18))).Success);
        }
    }
}

/*
 * Checks cell layout on bounded grids: packing a cell ID from column and row and back, neighbour
 * steps that stop at the edge, sub-grids mapped onto a parent, rectangle, ring, boundary and
 * vertex iterators, an entity occupancy layer and a sparse per-cell property. Walk records yielded
 * cells in order, so the expected lists pin both the cells and their order.
 */
using System.Collections.Generic;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Pathfinding;
using Xunit;

namespace Carbon.Core.Tests.Grid
{
    public class GridCellTests
    {
        private static readonly Grid2 kGrid = new Grid2(10, 10, Grid2Topology.Bounded);

        /// <summary>
        /// MoveNext is called before each read of Current, as IEnumerator requires.
        /// </summary>
        private static List<(int, int)> Walk<TEnumerator>(TEnumerator cells, Grid2 grid) where TEnumerator : IEnumerator<GridCellID>
        {
            var walked = new List<(int, int)>();
            while (cells.MoveNext())
                walked.Add((grid.ColumnIndex(cells.Current), grid.RowIndex(cells.Current)));
            return walked;
        }

        [Fact]
        public void CellIDsPackColumnAndRowAndBack()
        {
            var grid = new Grid2(4, 3, Grid2Topology.Bounded);
            var cell = grid.GetCellID(2, 1);
            Assert.Equal(7u, cell.IndexID);
            Assert.Equal((2, 1), (grid.ColumnIndex(cell), grid.RowIndex(cell)));
            Assert.Equal(cell, grid.GetCellID(cell.CellIndex));
            // A 4x3 grid has cells 0 to 11, so index 12 and column 4 both fall off it and give
            // None.
            Assert.Equal(GridCellID.None, GridCellID.MakeCellIDFromIndex(12, grid));
            Assert.Equal(GridCellID.None, grid.GetCellID(4, 0));
        }

        [Fact]
        public void CellZeroZeroIsAValidCellOfItsOwn()
        {
            var origin = new GridCellID(0, 0, 4);
            // Cell (0,0) must not be confused with None.
            Assert.True(origin.IsValid);
            Assert.Equal(GridCellID.MakeCellIDFromIndex(0, kGrid), origin);
        }

        [Fact]
        public void NeighboursStepByDirectionAndStopAtTheEdge()
        {
            var cell = kGrid.GetCellID(0, 5);
            // From (0,5), RightUp adds one to both column and row, South lowers the row, and Left
            // leaves the bounded grid and gives None.
            Assert.Equal(kGrid.GetCellID(1, 6), kGrid.GetNeighbourCellID(cell, GridCellNeighbour.RightUp));
            Assert.Equal(kGrid.GetCellID(0, 4), kGrid.GetNeighbourCellID(cell, GridCellNeighbour.South));
            Assert.Equal(GridCellID.None, kGrid.GetNeighbourCellID(cell, GridCellNeighbour.Left));
            // Three DownRight steps from (0,5) reach (3,2), so the delta between them is +3
            // columns and -3 rows.
            Assert.Equal(kGrid.GetCellID(3, 2), kGrid.GetCellIDByDirectedDelta(cell, GridCellNeighbour.DownRight, 3));
            kGrid.GetCellDelta(cell, kGrid.GetCellID(3, 2), out int columns, out int rows);
            Assert.Equal((3, -3), (columns, rows));
            // Column 0 lies on the left edge; (1,5) touches no edge of the 10x10 grid.
            Assert.True(kGrid.CellOnAnyBoundary(cell));
            Assert.False(kGrid.CellOnAnyBoundary(kGrid.GetCellID(1, 5)));
        }

        [Fact]
        public void SubGridSpansItsCornerCellsAndMapsToTheParent()
        {
            var subGrid = new SubGrid2(kGrid, kGrid.GetCellID(2, 3), kGrid.GetCellID(4, 6));
            // The corner cells are inclusive: columns 2 to 4 and rows 3 to 6 give 3 columns and 4
            // rows.
            Assert.Equal((3, 4), (subGrid.Columns, subGrid.Rows));
            Assert.Equal(kGrid.GetCellID(2, 3), subGrid.GetCellID(0, 0));
            Assert.Equal(kGrid.GetCellID(3, 4), subGrid.GetNeighbourCellID(kGrid.GetCellID(2, 3), GridCellNeighbour.RightUp));
            // Local indices are offsets from the corner (2,3), so (3,5) becomes (1,2).
            Assert.Equal((1, 2), (subGrid.ColumnIndex(kGrid.GetCellID(3, 5)), subGrid.RowIndex(kGrid.GetCellID(3, 5))));
            Assert.False(subGrid.Contains(kGrid.GetCellID(5, 3)));
            // (1,4) is in the parent but outside the sub-grid, so the sub-grid reports None.
            Assert.Equal(GridCellID.None, subGrid.GetNeighbourCellID(kGrid.GetCellID(2, 4), GridCellNeighbour.Left));
        }

        [Fact]
        public void PartialGridIteratorWalksTheRectangleRowByRow()
        {
            var cells = new PartialGridIterator(kGrid, kGrid.GetCellID(1, 2), kGrid.GetCellID(2, 3));
            // Both corners are inclusive, and each row is finished before the next begins.
            Assert.Equal(new[] { (1, 2), (2, 2), (1, 3), (2, 3) }, Walk(cells, kGrid));
        }

        [Fact]
        public void InteriorVertexIteratorWidensOneCell()
        {
            var vertices = GridInteriorVertexIterator.MakeIteratorForAdjacentInteriorVertices(kGrid, kGrid.GetCellID(3, 2));
            var walked = new List<(int, int)>();
            while (vertices.MoveNext())
                walked.Add((vertices.Current.Column, vertices.Current.Row));
            // Six vertices: columns 2 to 4, one past each side of column 3, over rows 2 and 3.
            Assert.Equal(new[] { (2, 2), (3, 2), (4, 2), (2, 3), (3, 3), (4, 3) }, walked);
        }

        [Fact]
        public void RingEnumeratorYieldsTheRingAroundTheCentre()
        {
            var ring = Walk(new GridRingEnumerator(kGrid, kGrid.GetCellID(5, 5), 1), kGrid);
            // Radius 1 gives the eight cells around (5,5) row by row, skipping the centre; radius
            // 0 gives the centre alone.
            Assert.Equal(new[] { (4, 4), (5, 4), (6, 4), (4, 5), (6, 5), (4, 6), (5, 6), (6, 6) }, ring);
            Assert.Equal(new[] { (5, 5) }, Walk(new GridRingEnumerator(kGrid, kGrid.GetCellID(5, 5), 0), kGrid));
        }

        [Fact]
        public void BoundaryIteratorYieldsTheBorderCells()
        {
            var border = Walk(new PartialGridBoundaryIterator(kGrid, kGrid.GetCellID(1, 1), kGrid.GetCellID(3, 3)), kGrid);
            // Only the edges of the 3x3 region, row by row; the centre (2,2) is skipped.
            Assert.Equal(new[] { (1, 1), (2, 1), (3, 1), (1, 2), (3, 2), (1, 3), (2, 3), (3, 3) }, border);
        }

        [Fact]
        public void BoundaryIteratorEndsOnAOneColumnRegion()
        {
            var column = new PartialGridBoundaryIterator(kGrid, kGrid.GetCellID(4, 1), kGrid.GetCellID(4, 3));
            var walked = new List<(int, int)>();
            // The count guard bounds the loop, so an iterator that never ends fails the assertion
            // instead of hanging.
            while (column.MoveNext() && walked.Count < 10)
                walked.Add((kGrid.ColumnIndex(column.Current), kGrid.RowIndex(column.Current)));
            // In a one-column region every cell lies on the boundary, and each must come exactly
            // once.
            Assert.Equal(new[] { (4, 1), (4, 2), (4, 3) }, walked);
        }

        private sealed class Unit : EntityType
        {
        }

        [Fact]
        public void OccupancyLayerRecordsTheEntityInACell()
        {
            var layer = new EntityOccupancyGridLayer<Unit>();
            layer.Grid2EntityOccupants[kGrid.GetCellID(1, 1)] = new Entity<Unit> { Index = 3, Generation = 1 };
            Assert.Equal(3, layer.Grid2EntityOccupants[kGrid.GetCellID(1, 1)].Index);
            // A cell never written reads as the default entity.
            Assert.Equal(default(Entity<Unit>), layer.Grid2EntityOccupants[kGrid.GetCellID(2, 1)]);
        }

        [Fact]
        public void SparsePropertyKeepsOnlyValuesOtherThanTheDefault()
        {
            // ushort.MaxValue is the default, which every cell reads until it is set.
            var property = new Grid2SparseProperty<ushort>(ushort.MaxValue);
            var cell = kGrid.GetCellID(2, 2);
            Assert.Equal(ushort.MaxValue, property[cell]);
            property[cell] = 5;
            Assert.Equal(5, property.GetValueForCell(cell));
            var affected = new List<GridCellID>();
            foreach (var affectedCell in property.AffectedCells)
                affected.Add(affectedCell);
            Assert.Equal(new[] { cell }, affected);
            var copy = new Grid2SparseProperty<ushort>(ushort.MaxValue);
            copy.CopyContentsFrom(property);
            // Setting the cell back to the default drops its entry, while the copy taken earlier
            // still holds 5.
            property.SetValueForCell(cell, ushort.MaxValue);
            Assert.Equal(0, property.SpecializedCellCount);
            Assert.Equal(5, copy[cell]);
        }
    }
}

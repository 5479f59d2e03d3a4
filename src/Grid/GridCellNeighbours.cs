/*
 * Neighbour lookups for the grid walks. A packed GridCellID does not know its grid's column count,
 * so each lookup takes the grid.
 */
namespace Carbon.Core.Grid
{
    public static class GridCellNeighbours
    {
        public static GridCellID GetNeighbourByIndex(GridCellID cell, GridCellNeighbour neighbour, Grid2 grid) =>
            grid.GetNeighbourCellID(cell, neighbour);

        /// <summary>
        /// The diagonal neighbour on the side of both directions: NorthEast for North and East, and
        /// for North and NorthEast.
        /// </summary>
        public static GridCellID DiagonalMostLikely(GridCellID cell, GridCellNeighbour likelyNeighbour, GridCellNeighbour rareNeighbour, Grid2 grid)
        {
            var delta = Grid2.NeighbourDelta(likelyNeighbour) + Grid2.NeighbourDelta(rareNeighbour);
            return grid.GetCellIDByDelta(cell, System.Math.Sign(delta.x), System.Math.Sign(delta.y));
        }
    }
}

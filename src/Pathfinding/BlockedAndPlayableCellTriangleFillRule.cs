/*
 * Fill rule that reads the pathfinding grid layer instead of raw connectivity: a cell is accepted
 * when AnyTriangleOpen holds for it, and the open corners of its triangle give its diagonal
 * contact flag.
 */
using Carbon.Core.Algorithms;
using Carbon.Core.Grid;

namespace Carbon.Core.Pathfinding
{

    public struct BlockedAndPlayableCellTriangleFillRule : IGridFillRule
    {
        private readonly PathfindingGridLayer mPathfindLayer;

        public BlockedAndPlayableCellTriangleFillRule(PathfindingGridLayer pathfindLayer) =>
            mPathfindLayer = pathfindLayer;

        public uint NeighbourContactFlag(GridCellID cell) =>
            mPathfindLayer.GetGridCellTriangle(cell).GetOpenNeighbourContactFlag();

        public bool CellFilter(GridCellID cell) =>
            mPathfindLayer.AnyTriangleOpen(cell);
    }

}

/*
 * Fill rule for obstacles: a grid fill enters every cell with a blocked part and follows the
 * blocked corners of its triangle, so one fill covers one obstacle.
 */
using Carbon.Core.Algorithms;
using Carbon.Core.Grid;

namespace Carbon.Core.Pathfinding
{

    public struct SameObstacleFill : IGridFillRule
    {
        private readonly PathfindingGridLayer mPathfindLayer;

        public SameObstacleFill(PathfindingGridLayer pathfindLayer) =>
            mPathfindLayer = pathfindLayer;

        public uint NeighbourContactFlag(GridCellID cell) =>
            mPathfindLayer.GetGridCellTriangle(cell).GetBlockedNeighbourContactFlag();

        public bool CellFilter(GridCellID cell) =>
            !mPathfindLayer.GridConnectivity.IsFullyConnected(cell);
    }

}

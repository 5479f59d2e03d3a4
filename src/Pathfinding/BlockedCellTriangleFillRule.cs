/*
 * Fill rule that accepts every cell not fully blocked in the connectivity data and, for every
 * cell, reports the open diagonal contacts of its triangle; an AllOpen cell gives all four.
 */
using Carbon.Core.Algorithms;
using Carbon.Core.Grid;

namespace Carbon.Core.Pathfinding
{

    public struct BlockedCellTriangleFillRule : IGridFillRule
    {
        private readonly GridConnectivity mConnectivity;

        public BlockedCellTriangleFillRule(GridConnectivity connectivity) =>
            mConnectivity = connectivity;

        public uint NeighbourContactFlag(GridCellID cell) =>
            mConnectivity.GetTriangle(cell).GetOpenNeighbourContactFlag();

        public bool CellFilter(GridCellID cell) =>
            !mConnectivity.IsFullyBlocked(cell);
    }

}

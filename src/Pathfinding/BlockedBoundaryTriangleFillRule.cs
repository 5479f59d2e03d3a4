/*
 * Fill rule that lets a grid fill enter any cell not fully blocked in the connectivity data, while
 * only cells on a grid boundary report diagonal contacts. A boundary cell returns its triangle's
 * open-corner contact flag, so a MinCornerOpen cell gives OpenMinMin. Every interior cell returns
 * 0, so no diagonal contact is reported for it.
 */
using static Carbon.Core.Grid.GridCellID.NeighbourShift;
using static Carbon.Core.Grid.GridCellID.NeighbourShift.DiagonalContactMask;
using static Carbon.Core.Grid.GridCellID.NeighbourShift.Mask;
using static Carbon.Core.Grid.Grid2;

using Carbon.Core.Algorithms;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Collections;


namespace Carbon.Core.Pathfinding
{
    public struct BlockedBoundaryTriangleFillRule : IGridFillRule
    {
        private readonly Grid2 mGrid;
        private readonly GridConnectivity mConnectivity;

        public BlockedBoundaryTriangleFillRule(Grid2 grid, GridConnectivity connectivity)
        {
            mGrid = grid;
            mConnectivity = connectivity;
        }

        public uint NeighbourContactFlag(GridCellID cell)
        {
            if (mGrid.CellOnAnyBoundary(cell))
                return mConnectivity.GetTriangle(cell).GetOpenNeighbourContactFlag();
            return 0;
        }

        public bool CellFilter(GridCellID cell) =>
            !mConnectivity.IsFullyBlocked(cell);

    }

}

/*
 * Fill rule that lets a grid fill enter only cells the connectivity data marks as fully connected,
 * while only cells on a grid boundary report diagonal contacts. A boundary cell returns its
 * triangle's open-corner flag, so MaxCornerOpen gives OpenMaxMax and AllBlocked gives 0. Interior
 * cells always return 0.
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
    public struct ConnectedBoundaryTriangleFillRule : IGridFillRule
    {
        private readonly Grid2 mGrid;
        private readonly GridConnectivity mConnectivity;

        public ConnectedBoundaryTriangleFillRule(Grid2 grid, GridConnectivity connectivity)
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
            mConnectivity.IsFullyConnected(cell);
    }

}

/*
 * Fill rule that accepts only cells marked fully connected and reports, for every cell, the open
 * diagonal contacts of its triangle taken from the connectivity data.
 */
using Carbon.Core.Algorithms;
using Carbon.Core.Grid;


namespace Carbon.Core.Pathfinding
{
    public struct ConnectedCellTriangleFillRule : IGridFillRule
    {
        private readonly GridConnectivity mConnectivity;

        public ConnectedCellTriangleFillRule(GridConnectivity connectivity) =>
            mConnectivity = connectivity;

        public uint NeighbourContactFlag(GridCellID cell) =>
            mConnectivity.GetTriangle(cell).GetOpenNeighbourContactFlag();

        public bool CellFilter(GridCellID cell) =>
            mConnectivity.IsFullyConnected(cell);
    }

}

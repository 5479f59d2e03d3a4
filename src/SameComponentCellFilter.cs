/*
 * Accepts only cells whose connected-component value equals a target, which is either given
 * directly or read from a reference cell.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;

namespace Carbon.Core
{
    // Filter for restricting cells to those of the same connected component
    public struct SameComponentCellFilter : IGridCellFilter
    {
        private readonly Grid2SparseProperty<ushort> mConnectedComponents;
        private readonly ushort mComponentToMatch;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SameComponentCellFilter(ushort componentToMatch, Grid2SparseProperty<ushort> connectedComponents)
        {
             mComponentToMatch = componentToMatch;
             mConnectedComponents = connectedComponents;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SameComponentCellFilter(GridCellID cellToMatch, Grid2SparseProperty<ushort> connectedComponents)
        {
            mConnectedComponents = connectedComponents;
            // This must follow the assignment above, because it reads the target through the
            // stored property. The target id is captured once, at construction.
            mComponentToMatch = mConnectedComponents.GetValueForCell(cellToMatch);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Filter(GridCellID cell)
        {
             // This is a pure equality test, so a cell with the same component value passes
             // wherever it lies in the grid.
             return mConnectedComponents.GetValueForCell(cell) == mComponentToMatch;
        }
    }
}

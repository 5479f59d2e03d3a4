/*
 * Accepts only cells whose tier value equals that of a reference cell or a given tier.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;

namespace Carbon.Core
{
    // Filter for restricting neighbor comparisons to cells of the same tier/height
    public struct SameTierHeightCellFilter : IGridCellFilter
    {
        private readonly Grid2SparseProperty<ushort> mTiers;
        private readonly ushort mTierToMatch;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SameTierHeightCellFilter(GridCellID cellToMatch, Grid2SparseProperty<ushort> tiers)
        {
            mTiers = tiers;
            // This reads mTiers after it is set on the line above; the reference cell's tier is
            // taken once, here.
            mTierToMatch = mTiers.GetValueForCell(cellToMatch);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SameTierHeightCellFilter(ushort tierToMatch, Grid2SparseProperty<ushort> tiers)
        {
            mTierToMatch = tierToMatch;
            mTiers = tiers;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Filter(GridCellID cell)
        {
            // Exact ushort equality, so any cell with the same tier passes, whether or not it is
            // adjacent.
            return mTiers.GetValueForCell(cell) == mTierToMatch;
        }
    }
}

using System.Runtime.CompilerServices;
using Carbon.Core.Grid;

namespace Carbon.Core
{
    // Filter for restricting neighbor comparisons to cells of the same tier/height
    public struct SameTierHeightCellFilter : IGridCellFilter
    {
        private readonly Grid2Property<ushort> mTiers;
        private readonly ushort mTierToMatch;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SameTierHeightCellFilter(GridCellID cellToMatch, Grid2Property<ushort> tiers)
        {
            mTiers = tiers;
            mTierToMatch = mTiers.Get(cellToMatch);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SameTierHeightCellFilter(ushort tierToMatch, Grid2Property<ushort> tiers)
        {
            mTierToMatch = tierToMatch;
            mTiers = tiers;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Filter(GridCellID cell)
        {
            return mTiers.Get(cell) == mTierToMatch;
        }
    }
}

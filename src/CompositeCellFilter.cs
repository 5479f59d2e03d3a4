/*
 * Combines two cell filters into one that accepts a cell only when both accept it, and nests such
 * pairs to combine three. The filter types are struct type parameters, so the combined filter
 * stays a struct and calls the inner filters without boxing them.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;

namespace Carbon.Core
{
    // A cell filter that ANDs together the results of two other filters.
    public struct CompositeCellFilter<TFilter1, TFilter2> : IGridCellFilter
        where TFilter1 : struct, IGridCellFilter
        where TFilter2 : struct, IGridCellFilter
    {
        /// <summary>
        /// These fields are not readonly, so Filter runs on the stored filters in place rather than
        /// on defensive copies.
        /// </summary>
        private TFilter1 mFilter1;
        private TFilter2 mFilter2;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompositeCellFilter(TFilter1 filter1, TFilter2 filter2)
        {
            mFilter1 = filter1;
            mFilter2 = filter2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Filter(GridCellID cell)
        {
            // The && short-circuits, so mFilter2 is never evaluated for a cell that mFilter1
            // rejects. Putting the cheaper or more selective filter first saves work.
            return mFilter1.Filter(cell) && mFilter2.Filter(cell);
        }
    }

    // Utility methods to simplify creating these filters
    public class CompositeCellFilter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CompositeCellFilter<TFilter1, TFilter2> Create<TFilter1, TFilter2>(TFilter1 filter1, TFilter2 filter2)
            where TFilter1 : struct, IGridCellFilter
            where TFilter2 : struct, IGridCellFilter
        {
            return new CompositeCellFilter<TFilter1, TFilter2>(filter1, filter2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CompositeCellFilter<CompositeCellFilter<TFilter1, TFilter2>, TFilter3> Create<TFilter1, TFilter2, TFilter3>(TFilter1 filter1,
            TFilter2 filter2, TFilter3 filter3)
            where TFilter1 : struct, IGridCellFilter
            where TFilter2 : struct, IGridCellFilter
            where TFilter3 : struct, IGridCellFilter
        {
            // Nests as ((filter1 AND filter2) AND filter3), so the filters are evaluated in the
            // order filter1, filter2, filter3, and evaluation stops at the first rejection.
            return CompositeCellFilter.Create(CompositeCellFilter.Create(filter1, filter2), filter3);
        }
    }
}

using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Algorithms
{
    /// <summary>
    /// Basic predicate which wraps a <see cref="System.Predicate{T}"/> delegate.
    /// </summary>
    /// <typeparam name="T">Type predicate operates on.</typeparam>
    public struct BasicPredicate<T> : IPredicate<T>
    {
        private System.Predicate<T> mPredicate;

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicPredicate{T}"/> struct
        /// </summary>
        /// <param name="predicate"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BasicPredicate(System.Predicate<T> predicate)
        {
            mPredicate = predicate;
        }

        /// <summary>
        /// Somewhat of a runtime binding operator which evaluates our instantiated
        /// predicate
        /// </summary>
        /// <param name="t"></param>
        /// <returns>True, if our predicate evaluates to true with the given type <see cref="t"/></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Invoke(T t)
        {
            return mPredicate(t);
        }
    }

    /// <summary>
    /// Various collection algorithms.
    /// </summary>
    public static class CollectionAlgorithms
    {
        /// <summary>
        /// A selection algorithm which selects the k-smallest element, given the index k, through partial
        /// quicksort on a collection
        /// </summary>
        /// <typeparam name="TCollection">The collection to select from</typeparam>
        /// <typeparam name="TComparable">A comparable type</typeparam>
        /// <param name="collection">The collection instance</param>
        /// <param name="from">Array index to start at</param>
        /// <param name="to">Array index to stop at</param>
        /// <param name="selectIndex">
        ///     The arrangement index to select:
        ///     -1 = Partial Sort
        ///     0 = Representative element
        ///     1 = Next representative element
        /// </param>
        /// <param name="comparison">Comparison delegate</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void QuickSelect<TCollection, TComparable>(TCollection collection, int from, int to, int selectIndex, System.Comparison<TComparable> comparison)
            where TCollection : IList<TComparable>
        {
            while (from < to)
            {
                // Partition around the middle element, moved to the end, then keep to the side that holds selectIndex.
                SwapValues<TCollection, TComparable>(collection, from + (to - from) / 2, to);
                int pivot = from;
                for (int i = from; i < to; ++i)
                {
                    if (comparison(collection[i], collection[to]) < 0)
                    {
                        SwapValues<TCollection, TComparable>(collection, i, pivot++);
                    }
                }
                SwapValues<TCollection, TComparable>(collection, pivot, to);

                if (selectIndex < 0)
                {
                    QuickSelect(collection, from, pivot - 1, selectIndex, comparison);
                    from = pivot + 1;
                }
                else if (selectIndex == pivot)
                {
                    return;
                }
                else if (selectIndex < pivot)
                {
                    to = pivot - 1;
                }
                else
                {
                    from = pivot + 1;
                }
            }
        }

        /// <summary>
        /// Given two indices in a collection, swap the values at these locations.
        /// </summary>
        /// <typeparam name="TCollection">The collection to swap in</typeparam>
        /// <typeparam name="TComparable">A comparable type</typeparam>
        /// <param name="collection">The collection to instance</param>
        /// <param name="i">Index to swap</param>
        /// <param name="j">Index to swap</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SwapValues<TCollection, TComparable>(TCollection collection, int i, int j)
            where TCollection : IList<TComparable>
        {
            TComparable swap = collection[i];
            collection[i] = collection[j];
            collection[j] = swap;
        }

        /// <summary>
        /// In-place sorting algorithm which entails repeatedly taking the next item and inserting it
        /// into the final data structure.
        /// </summary>
        /// <typeparam name="TCollection"></typeparam>
        /// <typeparam name="TComparable"></typeparam>
        /// <param name="array"></param>
        /// <param name="comparison"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertionSort<TCollection, TComparable>(TCollection array, System.Comparison<TComparable> comparison)
            where TCollection : IList<TComparable>
        {
            for (int i = 1; i < array.Count; ++i)
            {
                TComparable item = array[i];
                int j = i - 1;
                for (; j >= 0 && comparison(array[j], item) > 0; --j)
                {
                    array[j + 1] = array[j];
                }
                array[j + 1] = item;
            }
        }
    }
}

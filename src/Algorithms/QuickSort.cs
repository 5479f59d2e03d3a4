/*
 * Sorts an array range in place with a caller-supplied comparer. Partition puts a middle-element
 * pivot at its final index, and Run recurses on the part left of the pivot while looping on the
 * part to its right.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Algorithms
{
    public static class QuickSort<T>
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static void Run(T[] array, int left, int right, IComparer<T> comparer)
		{
			while (left < right)
			{
				int pivot = Partition(array, left, right, comparer);
				Run(array, left, pivot - 1, comparer);
				left = pivot + 1;
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private static int Partition(T[] array, int left, int right, IComparer<T> comparer)
		{
			// The middle element is the pivot: it is moved to the right end, the smaller elements gather on its left.
			T pivot = array[left + (right - left) / 2];
			array[left + (right - left) / 2] = array[right];
			array[right] = pivot;

			int store = left;
			for (int i = left; i < right; ++i)
			{
				if (comparer.Compare(array[i], pivot) < 0)
				{
					T swap = array[i];
					array[i] = array[store];
					array[store++] = swap;
				}
			}

			// The first element not smaller than the pivot moves to the right end and the pivot
			// takes its slot, so store is the pivot's final index.
			array[right] = array[store];
			array[store] = pivot;
            return store;
		}
	}
}

using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Algorithms
{
    public static class QuickSort<T>
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static void Run(T[] array, int left, int right, IComparer<T> comparer)
		{
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private static int Partition(T[] array, int left, int right, IComparer<T> comparer)
		{
            return 0;
		}
	}
}

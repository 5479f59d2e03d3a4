/*
 * Two array helpers. Populate writes one value into every slot and returns the same array for
 * chaining, and IndexOfOrFirst falls back to index 0 when the item is absent.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections.Extensions
{
    public static class ArrayExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T[] Populate<T>(this T[] array, T value)
        {
            for (int i = 0; i < array.Length;)
                array[i++] = value;
            return array;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int IndexOfOrFirst<T>(this T[] array, T item)
            where T : class
        {
            int index = System.Array.IndexOf(array, item);
            if (index != -1) return index;
            return 0;
        }
    }
}

// ListExtensions: removal of one entry from a list, as the application message broker calls it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Removes the first occurrence of the item; false when the list does not hold it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RemoveSingle<T>(this List<T> source, T item)
        {
            return source.Remove(item);
        }
    }
}

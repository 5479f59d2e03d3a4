/*
 * Index-based helpers for IList, List, arrays and the project's Collection type: emptiness and
 * element-wise equality checks, First and Single that read slots directly, copying, searching,
 * filling and shuffling. The Contains and fill loops handle four slots per pass and then the
 * remainder. Fill and Shuffle work on Collection's InternalArray, whose length can exceed Count.
 */
using Carbon.Core.Debugging;
using Carbon.Core.Numerics.Q64;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections.Extensions
{
    public static class ListExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNullOrEmpty<T>(this IList<T> source)
        {
            // A null list counts as empty, so no null check is needed before calling it.
            return (source == null || source.Count == 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SequenceEqual<T>(this IList<T> source, IList<T> target)
        {
            // Lists of different length are unequal without comparing any element; otherwise slots
            // are compared in order with object.Equals and the first mismatch returns false.
            var size = source.Count;
            if (size != target.Count)
                return false;
            for (int i = 0; i < size; ++i)
            {
                if (!Equals(source[i], target[i]))
                    return false;
            }
            return true;
        }

        #region Optimized static enumeration for GetEnumerator

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult[] OutToArray<TResult>(this List<TResult> source)
        {
            // Copies the List's Count elements into a new array in index order.
            TResult[] array = new TResult[source.Count];
            using (var enumerator = source.GetEnumerator())
                for (int i = 0; enumerator.MoveNext(); ++i)
                    array[i] = enumerator.Current;
            return array;
        }

        #endregion

        #region Individual optimizations for every build-in type of First

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult First<TResult>(this IList<TResult> source)
        {
            // Reads slot 0 directly; the empty case throws a plain System.Exception.
            if (source.Count != 0)
                return source[0];
            throw new Exception("First operation attempted on an empty enumeration");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult FirstOrDefault<TResult>(this IList<TResult> source)
        {
            if (source.Count != 0)
                return source[0];
            return default(TResult);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult Single<TResult>(this IList<TResult> source)
        {
            // Requires exactly one element; zero, or two and more, both throw.
            if (source.Count == 1)
                return source[0];
            throw new Exception("Source enumeration was empty or had more than one element");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult SingleOrDefault<TResult>(this IList<TResult> source)
        {
            // Returns default for both an empty list and one with two or more elements.
            if (source.Count == 1)
                return source[0];
            return default(TResult);
        }

        #endregion

        /// <summary> Removes the first occurrence of item; false when the list does not hold it. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RemoveSingle<T>(this List<T> source, T item)
        {
            return source.Remove(item);
        }

        #region Individual optimizations for unrolled loops of Contains

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Contains<T>(this List<T> source, T target)
        {
            var size = source.Count;
            // Splits the scan into size / 4 passes of four comparisons plus size % 4 single ones;
            // for 10 elements that is 2 passes covering indices 0 to 7, then indices 8 and 9.
            int sizeDivFour = (size >> 0x02), sizeModFour = (size & 0x03), i = 0;
            while (--sizeDivFour >= 0)
            {
                if (Equals(source[i++], target)) return true;
                if (Equals(source[i++], target)) return true;
                if (Equals(source[i++], target)) return true;
                if (Equals(source[i++], target)) return true;
            }
            while (--sizeModFour >= 0)
                if (Equals(source[i++], target)) return true;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Contains<T>(this T[] source, T target)
        {
            var size = source.Length;
            // Same unrolled scan as the List overload, over the array's Length.
            int sizeDivFour = (size >> 2), sizeModFour = (size & 0x03), i = 0;
            while (--sizeDivFour >= 0)
            {
                if (Equals(source[i++], target)) return true;
                if (Equals(source[i++], target)) return true;
                if (Equals(source[i++], target)) return true;
                if (Equals(source[i++], target)) return true;
            }
            while (--sizeModFour >= 0)
                if (Equals(source[i++], target)) return true;
            return false;
        }

        #endregion

        // Allowing us to assign a full Collection without using AddRange

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<TValue> Populate<TValue>(this Collection<TValue> source, TValue value)
        {
            // Overwrites only the existing Count slots and leaves Count unchanged, so an empty
            // Collection stays empty.
            int size = source.Count;
            int sizeDivFour = (size >> 2), sizeModFour = (size & 0x03), i = 0;
            while (--sizeDivFour >= 0)
            {
                source[i++] = value;
                source[i++] = value;
                source[i++] = value;
                source[i++] = value;
            }
            while (--sizeModFour >= 0)
                source[i++] = value;
            return source;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<TValue> Fill<TValue>(this Collection<TValue> source, TValue value, int fillCount = -1)
        {
            // A negative fillCount, the default, targets the length of the backing array; a
            // fillCount below the current Count is refused with an error and nothing is written.
            if (fillCount < 0)
            {
                fillCount = source.InternalArray.Length;
            }
            else if (fillCount < source.Count)
            {
                Debug.Error("The fill count being inputted cannot be smaller than the size of the source to fill");
                return source;
            }
            int sourceCount = source.Count;
            int sizeDivFour = (sourceCount >> 2), sizeModFour = (sourceCount & 0x03), i = 0;
            while (--sizeDivFour >= 0)
            {
                source[i++] = value;
                source[i++] = value;
                source[i++] = value;
                source[i++] = value;
            }
            while (--sizeModFour >= 0)
                source[i++] = value;

            // After the existing slots are overwritten, Add appends fillCount - Count more copies;
            // with Count 3 and fillCount 8 that is 5 appends, one pass of four and one single.
            sizeDivFour = ((fillCount - sourceCount) >> 2);
            sizeModFour = ((fillCount - sourceCount) & 0x03);
            while (--sizeDivFour >= 0)
            {
                source.Add(value);
                source.Add(value);
                source.Add(value);
                source.Add(value);
            }
            while (--sizeModFour >= 0)
                source.Add(value);
            return source;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shuffle<TValue>(this Collection<TValue> source, System.Random rand)
        {
            // Fisher–Yates shuffle in place on the backing array: walking down from the last live
            // slot, each slot swaps with a random slot at or below it, so slots past Count are
            // never touched.
            var items = source.InternalArray;
            int size = source.Count;
            for (int i = size - 1; i >= 0; --i)
            {
                // Next(i + 1) returns 0 to i inclusive; on the final pass i is 0 and the slot
                // swaps with itself.
                int randomIndex = rand.Next(i + 1);
                var tempValue = items[randomIndex];
                items[randomIndex] = items[i];
                items[i] = tempValue;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shuffle<TValue>(this Collection<TValue> source, Numerics.Q64.Random rand)
        {
            var items = source.InternalArray;
            int size = source.Count;
            for (int i = size - 1; i >= 0; --i)
            {
                // Passes 0 and i + 1 as the bounds, in the same role as the System.Random overload
                // above.
                int randomIndex = rand.Next(0, i + 1);
                var tempValue = items[randomIndex];
                items[randomIndex] = items[i];
                items[i] = tempValue;
            }
        }
    }
}

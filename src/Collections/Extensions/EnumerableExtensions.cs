/*
 * LINQ-like helpers written against enumerators directly: emptiness checks, equality search, first
 * and single element reads, array copies and counting. Sequences are walked only as far as each
 * answer needs, and failures throw a plain System.Exception. Overloads for ICollection read Count
 * where it decides the result, while the IEnumerable forms enumerate.
 */
using Carbon.Core.Debugging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections.Extensions
{
    public static class EnumerableExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNullOrEmpty(this IEnumerable source)
        {
            if (source == null) return true;
            // Only the first MoveNext runs: any element, even null, ends the loop with false, and
            // foreach disposes the enumerator on that early return.
            foreach (object item in source)
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            if (source == null) return true;
            foreach (T item in source)
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNullOrEmpty(this string source)
        {
            // Uses IsNullOrWhiteSpace, so a string of only spaces or tabs also counts as empty.
            return string.IsNullOrWhiteSpace(source);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNullOrEmpty<T>(this ICollection<T> source)
        {
            // Reads Count instead of starting an enumeration.
            return (source == null || source.Count == 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Contains<T>(this IEnumerable<T> source, T target)
        {
            // Compares with static object.Equals, which handles a null current element or target
            // and boxes value types before calling their Equals override.
            using (var enumerator = source.GetEnumerator())
                while (enumerator.MoveNext())
                    if (Equals(enumerator.Current, target)) return true;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Contains<T>(this ICollection<T> source, T target)
        {
            using (var enumerator = source.GetEnumerator())
                while (enumerator.MoveNext())
                    if (Equals(enumerator.Current, target)) return true;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult First<TResult>(this IEnumerable<TResult> source)
        {
            using (var enumerator = source.GetEnumerator())
                if (enumerator.MoveNext())
                    return enumerator.Current;
            // Reached only when the sequence yields nothing; a null first element is returned, not
            // treated as empty.
            throw new Exception("First operation attempted on an empty enumeration");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult FirstOrDefault<TResult>(this IEnumerable<TResult> source)
        {
            using (var enumerator = source.GetEnumerator())
                if (enumerator.MoveNext())
                    return enumerator.Current;
            return default(TResult);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult Single<TResult>(this IEnumerable<TResult> source)
        {
            using (var enumerator = source.GetEnumerator())
            {
                // At most two elements are read: a second successful MoveNext proves there is more
                // than one and falls through to the throw.
                if (enumerator.MoveNext())
                {
                    var result = enumerator.Current;
                    if (!enumerator.MoveNext())
                        return result;
                }
                throw new Exception("Source enumeration was empty or had more than one element");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult SingleOrDefault<TResult>(this IEnumerable<TResult> source)
        {
            using (var enumerator = source.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    var result = enumerator.Current;
                    if (!enumerator.MoveNext())
                        return result;
                }
            }
            // Returns default both for an empty sequence and for one with two or more elements, so
            // the caller cannot tell those cases apart.
            return default(TResult);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult[] OutToArray<TResult>(this TResult[] source)
        {
            // Hands back the same array instance, not a copy; writes to the result change the
            // source.
            return source;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult[] OutToArray<TResult>(this ICollection<TResult> source)
        {
            var array = new TResult[source.Count];
            using (var enumerator = source.GetEnumerator())
                for (int i = 0; enumerator.MoveNext(); ++i)
                    array[i] = enumerator.Current;
            return array;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult[] OutToArray<TResult>(this IEnumerable<TResult> source)
        {
            // Count enumerates the whole sequence unless it is a non-generic ICollection, so a
            // lazy source is walked twice: once to size the array and once to fill it.
            int sourceCount = source.Count();
            var array = new TResult[sourceCount];
            using (var enumerator = source.GetEnumerator())
                for (int i = 0; enumerator.MoveNext(); ++i)
                    array[i] = enumerator.Current;
            return array;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearProperly<T>(this LinkedList<T> source)
        {
            // Issues one RemoveFirst per node, so the loop runs once for each element until First
            // is null.
            while (source.First != null)
                source.RemoveFirst();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Count(this IEnumerable source)
        {
            // A non-generic ICollection answers from Count; anything else is counted by a full
            // enumeration.
            if (source is ICollection collection) return collection.Count;
            int count = 0;
            foreach (object item in source) ++count;
            return count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Count(this ICollection source)
        {
            return source.Count;
        }
    }
}

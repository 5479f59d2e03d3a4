/*
 * HashSet-specific ToArray, First and FirstOrDefault that use the set's own enumerator. Results
 * follow the set's enumeration order, which HashSet does not tie to insertion order, so first
 * means first in that order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections.Extensions
{
    public static class HashSetExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult[] ToArray<TResult>(this HashSet<TResult> source)
        {
            // Sized from Count, so the copy loop fills every slot exactly once.
            TResult[] array = new TResult[source.Count];
            using (var enumerator = source.GetEnumerator())
                for (int i = 0; enumerator.MoveNext(); ++i)
                    array[i] = enumerator.Current;
            return array;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult First<TResult>(this HashSet<TResult> source)
        {
            using (var enumerator = source.GetEnumerator())
                if (enumerator.MoveNext())
                    return enumerator.Current;
            // Thrown only for an empty set; FirstOrDefault returns default instead.
            throw new Exception("First operation attempted on an empty enumeration");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult FirstOrDefault<TResult>(this HashSet<TResult> source)
        {
            using (var enumerator = source.GetEnumerator())
                if (enumerator.MoveNext())
                    return enumerator.Current;
            return default(TResult);
        }
    }
}

/*
 * Lets callers walk only the keys or only the values of a Dictionary through struct iterators that
 * wrap the dictionary's own enumerator, and adds find-or-create lookups. Keys() and Values() build
 * an iterator, which also serves as its own enumerable so a foreach can consume it directly. Every
 * member forwards to the wrapped Dictionary enumerator, so changing the dictionary during a walk
 * behaves as it does for the dictionary's own enumerator. FindOrAddNew fills a missing key with a
 * default-constructed value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections.Extensions
{
    public static class DictionaryExtensions
    {
        public struct KeyIterator<TKey, TValue> : IEnumerator<TKey>
        {
            /// <summary>
            /// The wrapped enumerator is a mutable struct held by value, so copies of a KeyIterator
            /// advance independently.
            /// </summary>
            Dictionary<TKey, TValue>.Enumerator mDictionaryEnumerator;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal KeyIterator(Dictionary<TKey, TValue> dictionary)
            {
                mDictionaryEnumerator = dictionary.GetEnumerator();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public KeyIterator<TKey, TValue> GetEnumerator()
            {
                // Returns a copy of this struct, so a foreach advances that copy and leaves the
                // caller's variable where it was.
                return this;
            }

            public TKey Current
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mDictionaryEnumerator.Current.Key;
                }
            }
            object IEnumerator.Current
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mDictionaryEnumerator.Current.Key;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool MoveNext()
            {
                return mDictionaryEnumerator.MoveNext();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Reset()
            {
                // Dictionary's enumerator implements Reset only explicitly, so it is boxed, reset,
                // and unboxed back into the field; skipping the copy-back would leave the field
                // unchanged.
                IEnumerator enumerator = mDictionaryEnumerator;
                enumerator.Reset();
                mDictionaryEnumerator = (Dictionary<TKey, TValue>.Enumerator)enumerator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void System.IDisposable.Dispose()
            {
                // Replacing the enumerator with its default value drops the dictionary reference
                // it held.
                mDictionaryEnumerator = default(Dictionary<TKey, TValue>.Enumerator);
            }
        }
        /// <summary>
        /// Same design as KeyIterator, yielding each entry's Value instead of its Key.
        /// </summary>
        public struct ValueIterator<TKey, TValue> : IEnumerator<TValue>
        {
            Dictionary<TKey, TValue>.Enumerator mDictionaryEnumerator;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal ValueIterator(Dictionary<TKey, TValue> dictionary)
            {
                mDictionaryEnumerator = dictionary.GetEnumerator();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ValueIterator<TKey, TValue> GetEnumerator()
            {
                return this;
            }

            public TValue Current
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mDictionaryEnumerator.Current.Value;
                }
            }
            object IEnumerator.Current
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mDictionaryEnumerator.Current.Value;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool MoveNext()
            {
                return mDictionaryEnumerator.MoveNext();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Reset()
            {
                IEnumerator enumerator = mDictionaryEnumerator;
                enumerator.Reset();
                mDictionaryEnumerator = (Dictionary<TKey, TValue>.Enumerator)enumerator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void System.IDisposable.Dispose()
            {
                mDictionaryEnumerator = default(Dictionary<TKey, TValue>.Enumerator);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static KeyIterator<TKey, TValue> Keys<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return new KeyIterator<TKey, TValue>(dictionary);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueIterator<TKey, TValue> Values<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return new ValueIterator<TKey, TValue>(dictionary);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetIterator<T>(ref T iterator) where T : IEnumerator
        {
            iterator.Reset();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TValue FindOrAddNew<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
            where TValue : new()
        {
            // A missing key costs two hash lookups, one in TryGetValue and one in Add; the new
            // value is both stored and returned.
            if (!dictionary.TryGetValue(key, out TValue value))
                dictionary.Add(key, value = new TValue());
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool FindOrAddNew<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, out TValue value)
            where TValue : new()
        {
            // Returns true when the key already existed and false when a fresh value was created
            // and added, so callers can tell a first-time initialisation apart.
            if (dictionary.TryGetValue(key, out value))
                return true;
            value = new TValue();
            dictionary.Add(key, value);
            return false;
        }
    }
}

/*
 * Stores key/value pairs in one positional list, mCollection, and exposes them as a generic
 * dictionary, as a non-generic IDictionary and by integer position. Every lookup by key goes
 * through GetIndex. That covers Remove, TryGetValue, ContainsKey, IndexOfKey and both key
 * indexers. GetIndex is a linear scan that tests keys with mComparer, so cost grows with Count and
 * the lowest matching position wins. Add checks for nulls and refuses a key that is already
 * stored before handing the pair to mCollection.Add. Keys and Values are views created on first
 * use that read the owner's list on every call. All enumerators wrap the list's own enumerator and
 * project pairs, keys, values or DictionaryEntry values.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections
{
    public partial class SortedCollection<TKey, TItem> : IDictionary<TKey, TItem>, IDictionary
    {
        /// <summary>
        /// Cached element types that ICollection.CopyTo uses to choose how each entry is written
        /// into an untyped array.
        /// </summary>
        private static readonly Type kObjectType = typeof(object);
        private static readonly Type kDictionaryEntryType = typeof(DictionaryEntry);
        /// <summary>
        /// Computed once per closed generic type. When true, the matching null check is skipped
        /// because a value type can't be a null reference. For example, for TItem int? IsValueType
        /// is also true, so a null nullable value passes Add.
        /// </summary>
        private static readonly bool kKeyTypeIsValueType = typeof(TKey).IsValueType;
        private static readonly bool kItemTypeIsValueType = typeof(TItem).IsValueType;

        /// <summary>
        /// Evaluated once per closed generic type when the static fields are initialized.
        /// </summary>
        private static readonly IComparer<TKey> sDefaultComparer = DefaultComparer;

        /// <summary>
        /// Returns Comparer&lt;TKey&gt;.Default only when TKey implements the non-generic
        /// IComparable or IComparable&lt;TKey&gt;, otherwise null. For example, int, string and a
        /// type that implements only IComparable&lt;TKey&gt; get the default comparer.
        /// </summary>
        private static IComparer<TKey> DefaultComparer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (typeof(IComparable).IsAssignableFrom(typeof(TKey)) || typeof(IComparable<TKey>).IsAssignableFrom(typeof(TKey)))
                {
                    return Comparer<TKey>.Default;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The only store of entries; its positions are the indexes used by IndexOfKey,
        /// IndexOfValue, RemoveAt and the integer indexer.
        /// </summary>
        private Collection<KeyValuePair<TKey, TItem>> mCollection;
        /// <summary>
        /// Created on first access of Keys or Values and reused on every later access.
        /// </summary>
        private KeyCollection mKeysCollection;
        private ValueCollection mValuesCollection;
        /// <summary>
        /// Used by GetIndex for every key lookup: two keys count as equal when Compare returns
        /// zero, and Equals and GetHashCode are never consulted.
        /// </summary>
        private readonly IComparer<TKey> mComparer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SortedCollection()
        {
            mCollection = new Collection<KeyValuePair<TKey, TItem>>();
            mComparer = sDefaultComparer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsCompatibleKey(object key)
        {
            return key is TKey;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Enumerator GetEnumerator()
        {
            // Returns the struct enumerator, so foreach over the concrete type walks entries in
            // list position order without boxing an enumerator.
            return new Enumerator(mCollection.GetEnumerator());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(TKey key, TItem value)
        {
            // Goes through the pair overload, so its null checks apply to both ways of adding.
            Add(new KeyValuePair<TKey, TItem>(key, value));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Remove(TKey key)
        {
            // Only the first entry whose key compares equal is removed; any later entry with an
            // equal key stays in place.
            int index = GetIndex(key);

            if (0 <= index)
            {
                mCollection.RemoveAt(index);
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetValue(TKey key, out TItem value)
        {
            int index = GetIndex(key);
            if (0 <= index)
            {
                // On a miss the out value is default(TItem), for example 0 for int or null for a
                // reference type.
                value = mCollection[index].Value;
                return true;
            }
            value = default(TItem);
            return false;
        }

        public bool IsFixedSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }

        public bool IsSynchronized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetIndex(TKey key)
        {
            // Scans from position 0 upward, so the first match found is the lowest position;
            // returns -1 when nothing matches, including when the list is empty.
            for (int i = 0; i < mCollection.Count; i++)
            {
                // The stored key is passed first and the searched key second, which matters only
                // for a comparer that is not symmetric.
                if (mComparer.Compare(mCollection[i].Key, key) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mCollection.Count;
            }
        }

        public bool IsReadOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }

        public KeyValuePair<TKey, TItem> First
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Position 0 of the list, so the result follows list order, not key order.
                return mCollection[0];
            }
        }

        public KeyValuePair<TKey, TItem> Last
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Count - 1 is the highest position; on an empty list this is -1, and
                // mCollection's indexer decides the outcome.
                return mCollection[mCollection.Count - 1];
            }
        }

        ICollection IDictionary.Keys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Both explicit Keys properties return the same cached KeyCollection, so every
                // caller shares one view.
                return Keys;
            }
        }

        ICollection<TKey> IDictionary<TKey, TItem>.Keys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Keys;
            }
        }

        public KeyCollection Keys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The view keeps a reference to this collection rather than a copy of the keys, so
                // it sees later additions and removals.
                if (mKeysCollection == null)
                {
                    mKeysCollection = new KeyCollection(this);
                }

                return mKeysCollection;
            }
        }

        public object SyncRoot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Callers who lock SyncRoot lock this instance itself; the class takes no locks of
                // its own, which IsSynchronized reporting false reflects.
                return this;
            }
        }

        ICollection IDictionary.Values
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Values;
            }
        }

        ICollection<TItem> IDictionary<TKey, TItem>.Values
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Values;
            }
        }

        public ValueCollection Values
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Created and cached the same way as Keys, and it also reads the owner's list
                // live.
                if (mValuesCollection == null)
                {
                    mValuesCollection = new ValueCollection(this);
                }

                return mValuesCollection;
            }
        }

        #region IEnumerable

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator<KeyValuePair<TKey, TItem>> IEnumerable<KeyValuePair<TKey, TItem>>.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IDictionary

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IDictionary.Remove(object key)
        {
            // When IsCompatibleKey rejects the key, the call returns without removing anything and
            // without raising an exception here.
            if (IsCompatibleKey(key) == false)
            {
                return;
            }

            Remove((TKey)key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IDictionary.Add(object key, object value)
        {
            // The casts below throw InvalidCastException when key or value is an object of another
            // type.
            ThrowHelper.ThrowIfKeyNotValid(key);

            if (kKeyTypeIsValueType && default(TItem) == null)
            {
                ThrowHelper.ThrowIfValueNotValid(value);
            }

            // Delegates to the typed Add, so its null checks on reference-type keys and values
            // also apply to this path.
            Add((TKey)key, (TItem)value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IDictionary.Contains(object key)
        {
            // Short-circuit: the cast and ContainsKey run only when IsCompatibleKey accepts the
            // key.
            return IsCompatibleKey(key) && ContainsKey((TKey)key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            // Non-generic enumeration gets a class-based enumerator that wraps the same list
            // enumerator as the struct version.
            return new DictionaryEnumerator(mCollection.GetEnumerator());
        }

        private partial class DictionaryEnumerator : IDictionaryEnumerator
        {
            private Collection<KeyValuePair<TKey, TItem>>.Enumerator mEnumerator;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal DictionaryEnumerator(Collection<KeyValuePair<TKey, TItem>>.Enumerator enumerator)
            {
                mEnumerator = enumerator;
            }

            public object Current
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Current yields the same boxed DictionaryEntry as Entry.
                    return Entry;
                }
            }

            public DictionaryEntry Entry
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    KeyValuePair<TKey, TItem> item = mEnumerator.Current;
                    return new DictionaryEntry(item.Key, item.Value);
                }
            }

            public object Key
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mEnumerator.Current.Key;
                }
            }

            public object Value
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mEnumerator.Current.Value;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                mEnumerator.Dispose();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool MoveNext()
            {
                return mEnumerator.MoveNext();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Reset()
            {
                mEnumerator.Reset();
            }
        }

        object IDictionary.this[object key]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (IsCompatibleKey(key) == false)
                {
                    // An incompatible key yields null, and so does a compatible key that is absent.
                    return null;
                }

                TItem value;
                if (TryGetValue((TKey)key, out value) == false)
                {
                    return null;
                }

                return value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                ThrowHelper.ThrowIfKeyNotValid(key);

                if (kKeyTypeIsValueType && default(TItem) == null)
                {
                    ThrowHelper.ThrowIfValueNotValid(value);
                }

                // Goes through the typed indexer, so an existing key is replaced in place and a
                // new key is added.
                this[(TKey)key] = (TItem)value;
            }
        }

        #endregion

        /// <summary>
        /// Shared precondition check for the non-generic CopyTo methods: the array must be
        /// one-dimensional, zero-based and have room for count elements from index. For example,
        /// length 5, index 3 and count 3 gives 6 &gt; 5 and calls ThrowArrayLengthTooSmall, while
        /// index 2 fits exactly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CopyToEnsureArrayValid(Array array, int index, int count)
        {
            DebugHelper.AssertNotNull(array);
            DebugHelper.AssertIsTrue(index >= 0);
            DebugHelper.AssertIsTrue(count >= 0);

            if (array.Rank != 1)
            {
                ThrowHelper.ThrowMultiDimentionArrayNotSupported();
            }

            if (array.GetLowerBound(0) != 0)
            {
                ThrowHelper.ThrowLowerBoundNotZero();
            }

            int arrayLength = array.GetLength(0);
            if (index + count > arrayLength)
            {
                ThrowHelper.ThrowArrayLengthTooSmall();
            }
        }

        #region ICollection

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
            {
                // The explicit null check comes first because CopyToEnsureArrayValid only asserts
                // that the array is non-null.
                throw new ArgumentNullException("array");
            }
            
            CopyToEnsureArrayValid(array, index, mCollection.Count);

            Type elementType = array.GetType().GetElementType();

            // DictionaryEntry is tested first because object.IsAssignableFrom is also true for
            // DictionaryEntry, so reversing the order would send DictionaryEntry[] into the
            // boxed-pair branch.
            if (kDictionaryEntryType.IsAssignableFrom(elementType))
            {
                int i = 0;
                foreach (KeyValuePair<TKey, TItem> item in mCollection)
                {
                    // Writes entries contiguously from the caller's start index, in list order.
                    array.SetValue(new DictionaryEntry(item.Key, item.Value), index + i);
                    i++;
                }
            }
            else if (kObjectType.IsAssignableFrom(elementType))
            {
                int i = 0;
                foreach (KeyValuePair<TKey, TItem> item in mCollection)
                {
                    // SetValue boxes each pair; an element type that can't hold a KeyValuePair
                    // makes SetValue throw.
                    array.SetValue(new KeyValuePair<TKey, TItem>(item.Key, item.Value), index + i);
                    i++;
                }
            }
            else
            {
                ThrowHelper.ThrowArrayTypeNotSupported();
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool ICollection<KeyValuePair<TKey, TItem>>.Contains(KeyValuePair<TKey, TItem> item)
        {
            // Compares whole pairs through mCollection.Contains rather than keys through
            // mComparer, so an equal key with a different value is not found.
            return mCollection.Contains(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveAt(int index)
        {
            // Removal is by position; an index obtained earlier from IndexOfKey or IndexOfValue
            // may no longer point to the same entry afterwards.
            mCollection.RemoveAt(index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Remove(KeyValuePair<TKey, TItem> item)
        {
            // mCollection.Remove matches the whole pair, so mComparer is not consulted and the
            // value must match too.
            return mCollection.Remove(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            mCollection.Clear();
        }

        public IComparer<TKey> Comparer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mComparer;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyTo(KeyValuePair<TKey, TItem>[] array, int arrayIndex)
        {
            mCollection.CopyTo(array, arrayIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(KeyValuePair<TKey, TItem> item)
        {
            // For value-type keys this whole check is skipped; for reference types a null key goes
            // to ThrowHelper before anything is stored.
            if (kKeyTypeIsValueType == false)
            {
                if (ReferenceEquals(null, item.Key))
                {
                    ThrowHelper.ThrowKeyCanNotBeNull();
                }
            }

            if (kItemTypeIsValueType == false)
            {
                if (ReferenceEquals(null, item.Value))
                {
                    ThrowHelper.ThrowValueCanNotBeNull();
                }
            }

            // A key that is already stored is refused, as Dictionary does, rather than stored twice.
            if (ContainsKey(item.Key))
            {
                throw new ArgumentException("An item with the same key has already been added.");
            }

            mCollection.Add(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int IndexOfKey(TKey key)
        {
            // The same linear scan as every lookup: -1 when absent, otherwise a position usable
            // with the integer indexer and RemoveAt.
            return GetIndex(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsKey(TKey key)
        {
            return (0 <= GetIndex(key));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsValue(TItem value)
        {
            return (0 <= IndexOfValue(value));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int IndexOfValue(TItem value)
        {
            // True for reference types and for Nullable<T>. For those, a null argument is found by
            // a reference test against each stored value, and the first null position is returned.
            if (default(TItem) == null || kItemTypeIsValueType == false)
            {
                if (ReferenceEquals(null, value))
                {
                    for (int i = 0; i < mCollection.Count; ++i)
                    {
                        if (ReferenceEquals(null, mCollection[i].Value))
                        {
                            return i;
                        }
                    }
                }
            }

            // A non-null search, or a null search that found no stored null, compares with
            // EqualityComparer<TItem>.Default. So TItem's Equals decides matches, and the lowest
            // matching position or -1 is returned.
            IEqualityComparer<TItem> comparer = EqualityComparer<TItem>.Default;
            for (int i = 0; i < mCollection.Count; ++i)
            {
                if (comparer.Equals(mCollection[i].Value, value))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Value-type enumerator from GetEnumerator; its IDictionaryEnumerator members box the
        /// current pair into a DictionaryEntry, key or value.
        /// </summary>
        public struct Enumerator : IEnumerator<KeyValuePair<TKey, TItem>>, IDictionaryEnumerator
        {
            private Collection<KeyValuePair<TKey, TItem>>.Enumerator mEnumerator;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal Enumerator(Collection<KeyValuePair<TKey, TItem>>.Enumerator enumerator)
            {
                mEnumerator = enumerator;
            }

            public KeyValuePair<TKey, TItem> Current
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mEnumerator.Current;
                }
            }

            DictionaryEntry IDictionaryEnumerator.Entry
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    KeyValuePair<TKey, TItem> item = mEnumerator.Current;
                    return new DictionaryEntry(item.Key, item.Value);
                }
            }

            object IDictionaryEnumerator.Key
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mEnumerator.Current.Key;
                }
            }

            object IDictionaryEnumerator.Value
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mEnumerator.Current.Value;
                }
            }

            object IEnumerator.Current
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Boxes the current KeyValuePair for non-generic callers.
                    return Current;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                mEnumerator.Dispose();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool MoveNext()
            {
                return mEnumerator.MoveNext();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Reset()
            {
                mEnumerator.Reset();
            }
        }

        /// <summary>
        /// Orders pairs by key alone through its own mComparer; values never affect the result.
        /// </summary>
        private class KeyComparer : Comparer<KeyValuePair<TKey, TItem>>
        {
            private IComparer<TKey> mComparer;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int Compare(KeyValuePair<TKey, TItem> x, KeyValuePair<TKey, TItem> y)
            {
                return mComparer.Compare(x.Key, y.Key);
            }
        }

        public TItem this[TKey key]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                TItem value;
                // A missing key throws KeyNotFoundException instead of returning default(TItem),
                // which differs from TryGetValue.
                if (TryGetValue(key, out value) == false)
                {
                    throw new KeyNotFoundException();
                }

                return value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The setter is an upsert: an existing key is overwritten at the same position, so
                // list order is kept, and a new key goes through Add.
                int index = GetIndex(key);
                if (0 <= index)
                {
                    // The stored key becomes the one passed here. For example, with a
                    // case-insensitive comparer, setting "ABC" over a stored "abc" leaves "ABC" as
                    // the key.
                    mCollection[index] = new KeyValuePair<TKey, TItem>(key,value);
                    return;
                }

                Add(key, value);
            }
        }

        public KeyValuePair<TKey, TItem> this[int index]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Positional access skips the key scan entirely, so the setter can store any pair,
                // including one whose key already appears at another position.
                return mCollection[index];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mCollection[index] = value;
            }
        }

        public partial class KeyCollection : ICollection<TKey>, ICollection
        {
            /// <summary>
            /// Every member reads through mOwner.mCollection, so the view never holds its own copy
            /// of the keys.
            /// </summary>
            private SortedCollection<TKey, TItem> mOwner;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal KeyCollection(SortedCollection<TKey, TItem> owner)
            {
                mOwner = owner;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Enumerator GetEnumerator()
            {
                // Wraps the owner's list enumerator and projects each pair to its key, in list
                // order.
                return new Enumerator(mOwner.mCollection.GetEnumerator());
            }

            public bool IsSynchronized
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return false;
                }
            }

            public object SyncRoot
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Contains(TKey item)
            {
                // Delegates to ContainsKey, so membership uses the owner's comparer and its linear
                // scan.
                return mOwner.ContainsKey(item);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            IEnumerator<TKey> IEnumerable<TKey>.GetEnumerator()
            {
                return GetEnumerator();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void ICollection.CopyTo(Array array, int index)
            {
                if (array == null)
                {
                    // A null array goes to ThrowHelper before the shared array checks run.
                    ThrowHelper.ThrowArrayNotValid();
                }

                CopyToEnsureArrayValid(array, index, mOwner.mCollection.Count);

                int i = 0;

                foreach (KeyValuePair<TKey, TItem> item in mOwner.mCollection)
                {
                    // Keys are written contiguously from index, in list order.
                    array.SetValue(item.Key, index + i);
                    i++;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void ICollection<TKey>.Add(TKey item)
            {
                // The view is read-only: Add, Clear and Remove all go to
                // ThrowNotSupportedOperation, and IsReadOnly reports true.
                ThrowHelper.ThrowNotSupportedOperation();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void ICollection<TKey>.Clear()
            {
                ThrowHelper.ThrowNotSupportedOperation();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            bool ICollection<TKey>.Remove(TKey item)
            {
                ThrowHelper.ThrowNotSupportedOperation();
                // Needed for compilation, because the compiler can't tell that the helper call
                // does not return.
                return false;
            }

            public int Count
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mOwner.mCollection.Count;
                }
            }

            bool ICollection<TKey>.IsReadOnly
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return true;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void CopyTo(TKey[] array, int arrayIndex)
            {
                if (array == null)
                {
                    ThrowHelper.ThrowArrayNotValid();
                }

                int arrayLength = array.Length;
                int collectionCount = mOwner.mCollection.Count;

                // Room check, for example array length 10, arrayIndex 8 and 3 keys gives 11 > 10
                // and calls ThrowArrayLengthTooSmall; arrayIndex 7 fits exactly.
                if (arrayIndex + collectionCount > arrayLength)
                {
                    ThrowHelper.ThrowArrayLengthTooSmall();
                }

                for (int i = 0; i < collectionCount; ++i)
                {
                    array[arrayIndex + i] = mOwner.mCollection[i].Key;
                }
            }

            public struct Enumerator : IEnumerator<TKey>, IDisposable, IEnumerator
            {
                private Collection<KeyValuePair<TKey, TItem>>.Enumerator mEnumerator;

                [MethodImpl(MethodImplOptions.NoInlining)]
                public Enumerator(Collection<KeyValuePair<TKey, TItem>>.Enumerator enumerator)
                {
                    mEnumerator = enumerator;
                }

                public TKey Current
                {
                    [MethodImpl(MethodImplOptions.NoInlining)]
                    get
                    {
                        // Projects the current pair to its key; valid only after MoveNext has
                        // returned true.
                        return mEnumerator.Current.Key;
                    }
                }

                object IEnumerator.Current
                {
                    [MethodImpl(MethodImplOptions.NoInlining)]
                    get
                    {
                        return Current;
                    }
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public void Dispose()
                {
                    mEnumerator.Dispose();
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public bool MoveNext()
                {
                    return mEnumerator.MoveNext();
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public void Reset()
                {
                    mEnumerator.Reset();
                }
            }
        }

        public partial class ValueCollection : ICollection<TItem>, ICollection
        {
            private SortedCollection<TKey, TItem> mOwner;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal ValueCollection(SortedCollection<TKey, TItem> owner)
            {
                mOwner = owner;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Enumerator GetEnumerator()
            {
                // Wraps the owner's list enumerator and projects each pair to its value.
                return new Enumerator(mOwner.mCollection.GetEnumerator());
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            IEnumerator<TItem> IEnumerable<TItem>.GetEnumerator()
            {
                return GetEnumerator();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void ICollection.CopyTo(Array array, int index)
            {
                if (array == null)
                {
                    ThrowHelper.ThrowArrayNotValid();
                }

                CopyToEnsureArrayValid(array, index, mOwner.mCollection.Count);

                int i = 0;

                foreach (KeyValuePair<TKey, TItem> item in mOwner.mCollection)
                {
                    // Values are written contiguously from index, in the same list order as the
                    // keys.
                    array.SetValue(item.Value, index + i);
                    i++;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void ICollection<TItem>.Add(TItem item)
            {
                ThrowHelper.ThrowNotSupportedOperation();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void ICollection<TItem>.Clear()
            {
                ThrowHelper.ThrowNotSupportedOperation();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            bool ICollection<TItem>.Remove(TItem item)
            {
                ThrowHelper.ThrowNotSupportedOperation();
                return false;
            }

            public int Count
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return mOwner.mCollection.Count;
                }
            }

            bool ICollection<TItem>.IsReadOnly
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return true;
                }
            }

            public bool IsSynchronized
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return false;
                }
            }

            public object SyncRoot
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Contains(TItem item)
            {
                // Value membership is a linear IndexOfValue scan with
                // EqualityComparer<TItem>.Default, not a lookup through the key comparer.
                return mOwner.ContainsValue(item);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void CopyTo(TItem[] array, int arrayIndex)
            {
                if (array == null)
                {
                    ThrowHelper.ThrowArrayNotValid();
                }

                int arrayLength = array.Length;
                int collectionLength = mOwner.mCollection.Count;

                // Same room check as KeyCollection.CopyTo; for example, a length-4 array with
                // arrayIndex 2 can't take 3 values.
                if (arrayIndex + collectionLength > arrayLength)
                {
                    ThrowHelper.ThrowArrayLengthTooSmall();
                }

                for (int i = 0; i < collectionLength; ++i)
                {
                    array[arrayIndex + i] = mOwner.mCollection[i].Value;
                }
            }

            public struct Enumerator : IEnumerator<TItem>, IDisposable, IEnumerator
            {
                private Collection<KeyValuePair<TKey, TItem>>.Enumerator mEnumerator;

                [MethodImpl(MethodImplOptions.NoInlining)]
                public Enumerator(Collection<KeyValuePair<TKey, TItem>>.Enumerator enumerator)
                {
                    mEnumerator = enumerator;
                }

                public TItem Current
                {
                    [MethodImpl(MethodImplOptions.NoInlining)]
                    get
                    {
                        // Projects the current pair to its value.
                        return mEnumerator.Current.Value;
                    }
                }

                object IEnumerator.Current
                {
                    [MethodImpl(MethodImplOptions.NoInlining)]
                    get
                    {
                        return Current;
                    }
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public void Dispose()
                {
                    mEnumerator.Dispose();
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public bool MoveNext()
                {
                    return mEnumerator.MoveNext();
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public void Reset()
                {
                    mEnumerator.Reset();
                }
            }
        }
    }
}

/*
 * Holds at most one object per static type, looked up by that type. Each type gets one ManualBox,
 * created on first Add and kept in mBoxPool for the life of the collection, while mItems lists the
 * boxes currently active. TryGet and Get only report a type whose box is active, so boxes left in
 * the pool after Clear read as absent.
 */
using Carbon.Core.Collections.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections
{
    public class TypedObjectCollection
    {
        private readonly Dictionary<Type, IBox> mBoxPool;
        /// <summary>
        /// Active boxes occupy slots 0 to mItemsCount - 1; the array length is the constructor's
        /// capacity and is never grown.
        /// </summary>
        private readonly IBox[] mItems;
        private int mItemsCount;

        /// <summary> A collection with room for objects of capacity different types. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TypedObjectCollection(int capacity)
        {
            mBoxPool = new Dictionary<Type, IBox>();
            mItems = new IBox[capacity];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEmpty()
        {
            return mItemsCount == 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            var items = mItems;
            for (int i = 0, size = mItemsCount; i < size; ++i)
            {
                // Empty drops each box's object and then the slot is nulled; the boxes stay in
                // mBoxPool and are reused by the next Add of their type.
                items[i].Empty();
                items[i] = null;
            }
            mItemsCount = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetBox<TObject>(TObject item, out ManualBox<TObject> typedBox)
        {
            // The key is the compile-time TObject, not the runtime type of the item, which only
            // serves to infer TObject.
            if (mBoxPool.TryGetValue(typeof(TObject), out var box))
            {
                typedBox = (ManualBox<TObject>)box;
                return true;
            }
            typedBox = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TypedObjectCollection Add<TObject>(TObject obj)
        {
            if (TryGetBox(obj, out var typedBox))
            {
                typedBox.Item = obj;
                // A re-added type overwrites its box's value and is appended to mItems again only
                // if Clear removed it; a new entry beyond capacity throws on the array write.
                if (Array.IndexOf(mItems, typedBox, 0, mItemsCount) < 0)
                {
                    mItems[mItemsCount++] = typedBox;
                }
                return this;
            }
            typedBox = new ManualBox<TObject> { Item = obj };
            mBoxPool.Add(typeof(TObject), typedBox);
            mItems[mItemsCount++] = typedBox;
            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGet<TObject>(out TObject typedObj)
        {
            // The IndexOf check filters out boxes still pooled after Clear.
            if (TryGetBox(default(TObject), out var typeBox) && Array.IndexOf(mItems, typeBox, 0, mItemsCount) >= 0)
            {
                typedObj = typeBox.Item;
                return true;
            }
            typedObj = default(TObject);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetObjectsOfType<TObject>(Collection<TObject> scratchpad)
            where TObject : class
        {
            var items = mItems;
            int size = mItemsCount;
            for (int i = 0; i < size; ++i)
            {
                var item = items[i];
                // Tests the runtime type of each stored object, so subclasses and interface
                // implementations match; null objects never match, and the result is always true.
                if (item.BoxedObject is TObject typedItem)
                    scratchpad.Add(typedItem);
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TObject Get<TObject>()
        {
            // Returns default(TObject) when the type is absent, so a stored default value and a
            // missing one look the same.
            TryGet<TObject>(out var value);
            return value;
        }

        #region Helper classes

        private class ManualBox<TObject> : IBox
        {
            public TObject Item;

            public object BoxedObject
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return Item;
                }
            }
            public Type ItemType
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return typeof(TObject);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Empty()
            {
                Item = default(TObject);
            }
        }

        private interface IBox
        {
            object BoxedObject { get; }
            Type ItemType { get; }

            void Empty();
        }

        #endregion
    }
}

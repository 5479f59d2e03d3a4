/*
 * Spatial hash whose buckets all live as contiguous slices of one preallocated item array, keyed
 * by grid cell ID. Every insert, remove or gather clamps the position or rect to the grid, turns
 * it into one or more cell IDs, fetches or lazily creates that cell's bucket, and then works
 * inside the bucket's slice. Buckets are structs, so each change to one is written back into
 * mBuckets. A full bucket grows in place when it is the last slice handed out, and otherwise moves
 * to fresh space at the end. mNextBucketOffset only moves forward, and Clear zeroes counts without
 * freeing slices.
 */
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Debugging;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections
{
    public class FixedSpatialHash<T> where T : IComparable<T>, IEquatable<T>
    {
        /// <summary>
        /// Maps a cell ID to the bucket describing its slice of mItems; lookups return copies of
        /// the struct.
        /// </summary>
        private readonly Dictionary<uint, Bucket> mBuckets;
        private readonly GridRect mGridRect;
        private readonly int mBucketInitialCapacity;
        /// <summary>
        /// Backing store shared by all buckets; its length caps the total slots that can ever be
        /// handed out.
        /// </summary>
        private readonly T[] mItems;
        private readonly HashSet<SortedPair<T>> mPairScratchpad;
        private readonly HashSet<T> mUniqueScratchpad;
        /// <summary>
        /// First free slot in mItems; each allocation or growth advances it, and nothing shown
        /// moves it back.
        /// </summary>
        private int mNextBucketOffset;

        /// <summary>
        /// Slice descriptor: Offset is the first slot, Capacity the slice length, and ItemCount how
        /// many leading slots are live. Equality and hashing use only CellIndex.
        /// </summary>
        private struct Bucket : IEquatable<Bucket>
        {
            public readonly uint CellIndex;
            public readonly int Offset;
            public readonly int Capacity;
            public int ItemCount;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Bucket(uint cellIndex, int offset, int capacity)
            {
                CellIndex = cellIndex;
                Offset = offset;
                Capacity = capacity;
                ItemCount = 0;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Equals(Bucket other)
            {
                return CellIndex == other.CellIndex;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Equals(object other)
            {
                return (other is Bucket) && Equals((Bucket)other);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetHashCode()
            {
                return CellIndex.GetHashCode();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtPosition(T item, Vector2 position)
        {
            position = mGridRect.ClampPosition(position);
            Bucket bucket = GetBucketForCell(mGridRect.WorldPositionToCell(position).ChunkID);
            return AddItemToBucket(item, bucket);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtRect(T item, Rect rect)
        {
            rect = mGridRect.ClampRect(rect);
            GridRect gridRect = mGridRect.CellRectAtWorldRect(rect);
            bool result = false;
            // The cell rectangle is walked by flat index; for a rect spanning 3 columns and 2 rows
            // the loop visits 6 cells. The result is true if any bucket accepted the item.
            int capacity = gridRect.ColumnCount * gridRect.RowCount;
            for (int i = 0; i < capacity; ++i)
            {
                Bucket bucket = GetBucketForCell(gridRect.Range.RowColumnToID(i));
                result |= AddItemToBucket(item, bucket);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtPosition(T[] items, Vector2 position)
        {
            position = mGridRect.ClampPosition(position);
            Bucket bucket = GetBucketForCell(mGridRect.WorldPositionToCell(position).ChunkID);
            for (int i = 0; i < items.Length; ++i)
            {
                // Stops at the first item that a full, unexpandable bucket rejects; items already
                // added stay in place.
                if (!AddItemToBucket(items[i], bucket)) return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtRect(T[] items, Rect rect)
        {
            rect = mGridRect.ClampRect(rect);
            GridRect gridRect = mGridRect.CellRectAtWorldRect(rect);
            int capacity = gridRect.ColumnCount * gridRect.RowCount;
            for (int i = 0; i < capacity; ++i)
            {
                Bucket bucket = GetBucketForCell(gridRect.Range.RowColumnToID(i));
                for (int j = 0; j < items.Length; ++j)
                {
                    // A failure in any cell ends the whole insert, leaving earlier cells, and
                    // earlier items of this cell, already filled.
                    if (!AddItemToBucket(items[j], bucket)) return false;
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtPosition(T item, Vector2 position)
        {
            position = mGridRect.ClampPosition(position);
            Bucket bucket = GetBucketForCell(mGridRect.WorldPositionToCell(position).ChunkID);
            return RemoveItemFromBucket(item, bucket);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtRect(T item, Rect rect)
        {
            rect = mGridRect.ClampRect(rect);
            GridRect gridRect = mGridRect.CellRectAtWorldRect(rect);
            bool result = false;
            int capacity = gridRect.ColumnCount * gridRect.RowCount;
            for (int i = 0; i < capacity; ++i)
            {
                Bucket bucket = GetBucketForCell(gridRect.Range.RowColumnToID(i));
                result |= RemoveItemFromBucket(item, bucket);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtPosition(T[] items, Vector2 position)
        {
            position = mGridRect.ClampPosition(position);
            Bucket bucket = GetBucketForCell(mGridRect.WorldPositionToCell(position).ChunkID);
            for (int i = 0; i < items.Length; ++i)
            {
                if (!RemoveItemFromBucket(items[i], bucket)) return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtRect(T[] items, Rect rect)
        {
            rect = mGridRect.ClampRect(rect);
            GridRect gridRect = mGridRect.CellRectAtWorldRect(rect);
            int capacity = gridRect.ColumnCount * gridRect.RowCount;
            for (int i = 0; i < capacity; ++i)
            {
                Bucket bucket = GetBucketForCell(gridRect.Range.RowColumnToID(i));
                for (int j = 0; j < items.Length; ++j)
                {
                    if (!RemoveItemFromBucket(items[j], bucket)) return false;
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsNearPosition(Collection<T> items, Vector2 position)
        {
            position = mGridRect.ClampPosition(position);
            Bucket bucket = GetBucketForCell(mGridRect.WorldPositionToCell(position).ChunkID);
            GatherItemsFromBucket(items, bucket);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsNearRect(Collection<T> items, Rect rect)
        {
            rect = mGridRect.ClampRect(rect);
            GridRect gridRect = mGridRect.CellRectAtWorldRect(rect);
            var cellRange = gridRect.Range;
            int capacity = gridRect.ColumnCount * gridRect.RowCount;
            for (int i = 0; i < capacity; ++i)
            {
                Bucket bucket = GetBucketForCell(cellRange.RowColumnToID(i));
                GatherItemsFromBucket(items, bucket);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherUniquePairsInAllBuckets(Collection<SortedPair<T>> pairs)
        {
            foreach (var pair in mBuckets)
            {
                var bucket = pair.Value;
                // currentIndex and outerIndex step together; each item is paired with every later
                // item of the same bucket, so a bucket of 4 yields 6 pairs.
                for (int currentIndex = bucket.Offset, endIndex = currentIndex + bucket.ItemCount, outerIndex = currentIndex; currentIndex < endIndex; currentIndex = ++outerIndex)
                {
                    var outerItem = mItems[outerIndex];
                    for (int innerIndex = currentIndex + 1; innerIndex < endIndex; ++innerIndex)
                    {
                        var innerItem = mItems[innerIndex];
                        mPairScratchpad.Add(new SortedPair<T>(outerItem, innerItem));
                    }
                }
                // The scratch set is cleared per bucket, so duplicates are dropped within a
                // bucket, but two items sharing several buckets are reported once per shared
                // bucket.
                pairs.AddRange(mPairScratchpad);
                mPairScratchpad.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Keys are copied into a list first so that writing each bucket back does not happen
            // while mBuckets itself is being enumerated. Offsets and capacities survive, so a
            // cleared hash reuses the same slices.
            foreach (var cellIndex in new List<uint>(mBuckets.Keys))
            {
                var bucket = mBuckets[cellIndex];
                bucket.ItemCount = 0;
                mBuckets[cellIndex] = bucket;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEmpty()
        {
            foreach (var pair in mBuckets)
            {
                // Buckets can exist with zero items, so emptiness is judged by counts, not by
                // whether mBuckets has entries.
                if (pair.Value.ItemCount > 0) return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddItemToBucket(T item, Bucket bucket)
        {
            // A full bucket must grow before the write; ExpandBucket updates the local copy
            // through ref, including a new Offset when the bucket moves.
            if (bucket.ItemCount >= bucket.Capacity)
            {
                if (!ExpandBucket(ref bucket))
                {
                    // If we aren't able to expand the bucket for whatever reason
                    return false;
                }
            }
            // The item goes into the first free slot of the slice, and then the updated copy
            // replaces the stored bucket; the same item can be added twice, since nothing checks
            // for it.
            mItems[bucket.Offset + bucket.ItemCount] = item;
            ++bucket.ItemCount;
            mBuckets[bucket.CellIndex] = bucket;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool RemoveItemFromBucket(T item, Bucket bucket)
        {
            if (bucket.ItemCount == 0) return false;
            int start = bucket.Offset;
            int end = bucket.Offset + bucket.ItemCount - 1;
            for (int i = start; i <= end; ++i)
            {
                if (!mItems[i].Equals(item))
                    continue;
                // Shifting the tail left by one keeps the live items contiguous from Offset;
                // removing b from a, b, c copies c into b's slot, and the stale copy of c in the
                // last slot falls outside ItemCount.
                if (end != i)
                    ShiftItemsLeft(i, end);
                OnItemRemovedFromBucket(bucket);
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemRemovedFromBucket(Bucket bucket)
        {
            // Works on a copy, so the decremented count only takes effect through the write back
            // into mBuckets.
            --bucket.ItemCount;
            mBuckets[bucket.CellIndex] = bucket;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GatherItemsFromBucket(Collection<T> items, Bucket bucket)
        {
            if (bucket.ItemCount == 0) return;
            for (int i = bucket.Offset, end = bucket.Offset + bucket.ItemCount; i < end; ++i)
            {
                var item = mItems[i];
                // Skips items the output already holds, so an item stored in several cells is
                // gathered once; the check scans the output for every item.
                if (!items.Contains(item)) items.Add(item);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GatherUniqueItemsFromBucket(Collection<T> items, Bucket bucket)
        {
            if (bucket.ItemCount == 0) return;
            var scratchpad = mUniqueScratchpad;
            for (int i = bucket.Offset, end = bucket.Offset + bucket.ItemCount; i < end; ++i)
            {
                var item = mItems[i];
                scratchpad.Add(item);
            }
            items.AddRange(scratchpad);
            scratchpad.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bucket GetBucketForCell(uint cellIndex)
        {
            if (mBuckets.TryGetValue(cellIndex, out var bucket))
                return bucket;
            return AllocateBucket(cellIndex, mBucketInitialCapacity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bucket AllocateBucket(uint cellIndex, int capacity)
        {
            // The new slice starts at the current free offset; with mNextBucketOffset 12 and
            // capacity 4 it covers slots 12 to 15, and the offset becomes 16.
            int offset = mNextBucketOffset;
            Bucket bucket = new Bucket(cellIndex, offset, capacity);
            mNextBucketOffset = offset + capacity;
            mBuckets.Add(cellIndex, bucket);
            return bucket;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ExpandBucket(ref Bucket bucket)
        {
            // If we are at the end of the array, move the bucket to a new place that fits our new case
            int arrayLength = mItems.Length;
            int endOfBucket = bucket.Offset + bucket.ItemCount;
            int expandCapacity = bucket.Capacity;
            // Growth always adds the current capacity, doubling the slice; a bucket whose live end
            // already reaches the array end cannot grow in place and must move.
            if (endOfBucket >= arrayLength)
            {
                return RelocateBucket(ref bucket, bucket.Capacity + expandCapacity);
            }
            // Otherwise find a new place to transfer all our items
            endOfBucket = bucket.Offset + bucket.Capacity;
            // If we can't extend in either direction, we need to shift left to find space
            if ((endOfBucket + expandCapacity >= arrayLength) || endOfBucket != mNextBucketOffset)
            {
                // Any other slice is copied to a new double-size slice at the free offset, leaving
                // its old slots behind.
                return RelocateBucket(ref bucket, bucket.Capacity + expandCapacity);
            }
            else
            {
                // In-place growth happens only for the most recently allocated slice with room
                // after it: Offset 8, Capacity 4 and mNextBucketOffset 12 in a 64-slot array
                // become Capacity 8, and the free offset moves to 16.
                mNextBucketOffset = endOfBucket + expandCapacity;
                bucket = mBuckets[bucket.CellIndex] = new Bucket(bucket.CellIndex, bucket.Offset, bucket.Capacity + expandCapacity) { ItemCount = bucket.ItemCount };
                return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool RelocateBucket(ref Bucket bucket, int capacity)
        {
            int offset = mNextBucketOffset;
            // Fails without changing anything when the new slice would run past the end of mItems.
            if (offset + capacity > mItems.Length) return false;
            Bucket newBucket = new Bucket(bucket.CellIndex, offset, capacity);
            if (!TransferItems(bucket, newBucket)) return false;
            mNextBucketOffset = offset + capacity;
            // TransferItems works on its own copies, so the count is restored here before the
            // caller's bucket is replaced.
            newBucket.ItemCount = bucket.ItemCount;
            bucket = newBucket;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TransferItems(Bucket from, Bucket to)
        {
            // Guards that the target starts at or after the source and ends no earlier than the
            // source's live end.
            if (to.Offset < from.Offset || (from.Offset + from.ItemCount) > (to.Offset + to.Capacity))
                throw new Exception("Bucket is being transfered to smaller position - this should never happen");
            int fromEnd = from.Offset + from.ItemCount;
            for (int i = from.Offset, j = to.Offset; i < fromEnd; ++i, ++j)
            {
                mItems[j] = mItems[i];
                to.ItemCount++;
                from.ItemCount--;
                // Both writes use the same CellIndex, so after the loop mBuckets holds the source
                // descriptor with zero items; AddItemToBucket later stores the moved bucket over
                // it.
                mBuckets[to.CellIndex] = new Bucket(to.CellIndex, to.Offset, to.Capacity) { ItemCount = to.ItemCount };
                mBuckets[from.CellIndex] = new Bucket(from.CellIndex, from.Offset, from.Capacity) { ItemCount = from.ItemCount };
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShiftItemsLeft(int startIndex, int endIndex)
        {
            // Copies each slot from its right neighbour for positions startIndex to endIndex - 1;
            // the slot at endIndex keeps its old value.
            for (int i = startIndex, j = startIndex + 1; i < endIndex; ++i, ++j)
                mItems[i] = mItems[j];
        }
    }
}

/*
 * Uniform grid that stores items in one Collection per cell, indexed by the cell's ChunkID.
 * Positions, rects and circle centres are clamped to the grid and mapped to cells, and the item is
 * added to or removed from each covered cell's list, so an item spanning several cells appears in
 * each of them. Gather methods append cell contents to a caller's Collection, optionally through a
 * caller-supplied HashSet condenser that removes repeats. Removal must name the same area used at
 * insertion, since only the cells it covers are searched.
 */
using Carbon.Core.Debugging;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Segment2 = Carbon.Core.Numerics.Q64.Segment2;

namespace Carbon.Core.Collections
{
    public partial class SpatialGrid<T> where T : IEquatable<T>
    {
        private readonly GridRect mGridRect;
        /// <summary>
        /// One Collection per grid cell, addressed by GridCellID.ChunkID.
        /// </summary>
        private readonly Collection<T>[] mCells;
        private readonly HashSet<GridCellID> mCellScratchpad;

        public Real CellSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mGridRect.CellSize;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SpatialGrid<T> Create(GridRect gridRect, int cellInitialCapacity, Real cellRatio)
        {
            SpatialGrid<T> grid = new SpatialGrid<T>(gridRect, cellInitialCapacity, cellRatio);
            return grid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtPosition(T item, Vector2 position)
        {
            position = mGridRect.ClampPosition(position);
            var cellID = mGridRect.WorldPositionToCell(position);
            mCells[cellID.ChunkID].Add(item);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtRect(T item, Rect rect)
        {
            rect = mGridRect.ClampRect(rect);
            var gridRect = mGridRect.CellRectAtWorldRect(rect);
            // Adds the item to every cell of the clamped cell rectangle; the result is always
            // true.
            var iterator = gridRect.GetPartialGridIterator();
            while (iterator.MoveNext())
            {
                var cell = mCells[iterator.Current.ChunkID];
                cell.Add(item);
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtCircle(T item, Circle circle)
        {
            circle.Position = mGridRect.ClampPosition(circle.Position);
            var cellID = mGridRect.WorldPositionToCell(circle.Position);
            // Besides the centre's cell, up to four more cells are probed, at X minus radius, Y
            // minus radius, X plus radius and Y plus radius, and each is filled only when its test
            // passes.
            mCells[cellID.ChunkID].Add(item);

            cellID = mGridRect.WorldPositionToCell(new Vector2(circle.Position.X - circle.Radius, circle.Position.Y));
            // sqrMin is the squared distance from the centre to the Min corner of the cell holding
            // the X-minus probe, plus one; it serves as the threshold for all four probes.
            Real sqrMin = ((cellID.GridBounds.Min - circle.Position).SqrMagnitude) + Real.One;
            // The X-minus, X-plus and Y-plus probes test the centre against their cell's Max
            // corner, while the Y-minus probe tests the Min corner.
            if ((circle.Position - cellID.GridBounds.Max).SqrMagnitude < sqrMin)
                mCells[cellID.ChunkID].Add(item);

            cellID = mGridRect.WorldPositionToCell(new Vector2(circle.Position.X, circle.Position.Y - circle.Radius));
            if ((cellID.GridBounds.Min - circle.Position).SqrMagnitude < sqrMin)
                mCells[cellID.ChunkID].Add(item);

            cellID = mGridRect.WorldPositionToCell(new Vector2(circle.Position.X + circle.Radius, circle.Position.Y));
            if ((circle.Position - cellID.GridBounds.Max).SqrMagnitude < sqrMin)
                mCells[cellID.ChunkID].Add(item);

            cellID = mGridRect.WorldPositionToCell(new Vector2(circle.Position.X, circle.Position.Y + circle.Radius));
            if ((circle.Position - cellID.GridBounds.Max).SqrMagnitude < sqrMin)
                mCells[cellID.ChunkID].Add(item);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertAtPartitionCell(T item, GridCellID partitionCell)
        {
            // No clamping: the caller's cell ID is used directly as the index into mCells.
            var cell = mCells[partitionCell.ChunkID];
            cell.Add(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertAtSegment(T item, Segment2 segment)
        {
            // Walks the cells the segment iterator yields and adds the item to each one.
            var iterator = GetSegmentCellIteratorFor(segment);
            while (iterator.MoveNext())
            {
                InsertAtPartitionCell(item, iterator.Current);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtPosition(T item, Vector2 position)
        {
            position = mGridRect.ClampPosition(position);
            var cellID = mGridRect.WorldPositionToCell(position);
            var cell = mCells[cellID.ChunkID];
            // Searches only the one cell the position maps to; copies in other cells stay.
            return cell.Remove(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveRect(T item, Rect oldRect, Rect newRect)
        {
            // oldRect must cover the cells used at insertion, or the item stays behind in the
            // cells it misses.
            RemoveAtRect(item, oldRect);
            InsertAtRect(item, newRect);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtRect(T item, Rect rect)
        {
            rect = mGridRect.ClampRect(rect);
            var gridRect = mGridRect.CellRectAtWorldRect(rect);
            var iterator = gridRect.GetPartialGridIterator();
            // Removal results per cell are ignored, so the method reports true even when nothing
            // was removed.
            while (iterator.MoveNext())
                mCells[iterator.Current.ChunkID].Remove(item);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtPartitionCell(T item, GridCellID partitionCell)
        {
            // Returns whatever the cell's Remove reports for this one cell.
            var cell = mCells[partitionCell.ChunkID];
            return cell.Remove(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Grid.CellEnumeration.PartialGridIterator GetPartitionCellIteratorFor(Rect rect)
        {
            // Unlike the insert and gather paths, the rect is not clamped first.
            return mGridRect.CellRectAtWorldRect(rect).GetPartialGridIterator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Grid.CellEnumeration.SegmentCellIterator GetSegmentCellIteratorFor(Segment2 segment)
        {
            return new Grid.CellEnumeration.SegmentCellIterator(this, segment);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsInPartitionCell(Collection<T> items, GridCellID partitionCell)
        {
            var cell = mCells[partitionCell.ChunkID];
            // Appends without clearing items, so repeated calls accumulate.
            for (int i = 0, size = cell.Count; i < size; ++i)
                items.Add(cell[i]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rect GetRectForPartitionCell(GridCellID partitionCell)
        {
            return mGridRect.GetRectForCell(partitionCell);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsNearPosition(Collection<T> items, Vector2 position)
        {
            position = mGridRect.ClampPosition(position);
            var cellID = mGridRect.WorldPositionToCell(position);
            var cell = mCells[cellID.ChunkID];
            for (int i = 0, size = cell.Count; i < size; ++i)
                items.Add(cell[i]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsNearRect(Collection<T> items, Rect rect, HashSet<T> condenser = null)
        {
            rect = mGridRect.ClampRect(rect);
            var gridRect = mGridRect.CellRectAtWorldRect(rect);
            var iterator = gridRect.GetPartialGridIterator();
            while (iterator.MoveNext())
            {
                var cell = mCells[iterator.Current.ChunkID];
                // Without a condenser, cell contents go straight in, so an item stored in several
                // covered cells is added once per cell.
                if (condenser == null)
                {
                    items.AddRange(cell.Items);
                    continue;
                }
                for (int i = 0, size = cell.Count; i < size; ++i)
                    condenser.Add(cell[i]);
            }

            if (condenser == null) return;

            // The condenser contents are appended once after all cells are read, and then the set
            // is cleared for reuse; anything already in it on entry is appended too.
            items.AddRange(condenser);
            condenser.Clear();
            AssertCondenserIsClear(condenser);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsNearCircle(Collection<T> items, Circle circle, HashSet<T> condenser = null)
        {
            circle.Position = mGridRect.ClampPosition(circle.Position);
            var cellID = mGridRect.WorldPositionToCell(circle.Position);
            // Gathers from the same cells InsertAtCircle fills, using the same probes and
            // thresholds, so lookups match inserts.
            GatherItemsHelper(items, cellID, condenser);

            cellID = mGridRect.WorldPositionToCell(new Vector2(circle.Position.X - circle.Radius, circle.Position.Y));
            Real sqrMin = ((cellID.GridBounds.Min - circle.Position).SqrMagnitude) + Real.One;
            if ((circle.Position - cellID.GridBounds.Max).SqrMagnitude < sqrMin)
                GatherItemsHelper(items, cellID, condenser);

            cellID = mGridRect.WorldPositionToCell(new Vector2(circle.Position.X, circle.Position.Y - circle.Radius));
            if ((cellID.GridBounds.Min - circle.Position).SqrMagnitude < sqrMin)
                GatherItemsHelper(items, cellID, condenser);

            cellID = mGridRect.WorldPositionToCell(new Vector2(circle.Position.X + circle.Radius, circle.Position.Y));
            if ((circle.Position - cellID.GridBounds.Max).SqrMagnitude < sqrMin)
                GatherItemsHelper(items, cellID, condenser);

            cellID = mGridRect.WorldPositionToCell(new Vector2(circle.Position.X, circle.Position.Y + circle.Radius));
            if ((circle.Position - cellID.GridBounds.Max).SqrMagnitude < sqrMin)
                GatherItemsHelper(items, cellID, condenser);

            // With a condenser, a cell reached by more than one probe contributes each item once.
            if (condenser == null) return;

            items.AddRange(condenser);
            condenser.Clear();
            AssertCondenserIsClear(condenser);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GatherItemsHelper(Collection<T> items, GridCellID cellID, HashSet<T> condenser)
        {
            var cell = mCells[cellID.ChunkID];
            if (condenser == null)
            {
                // Without a condenser the whole cell is appended; with one, items only go into the
                // set and reach the output in the caller's final step.
                items.AddRange(cell.Items);
                return;
            }
            for (int i = 0, size = cell.Count; i < size; ++i)
                condenser.Add(cell[i]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Empties every cell list but keeps the lists themselves.
            for (int i = 0; i < mCells.Length; ++i)
                mCells[i].Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEmpty()
        {
            for (int i = 0; i < mCells.Length; ++i)
            {
                // Stops at the first non-empty cell.
                if (mCells[i].Count > 0) return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rect TrimRectToFitGrid(Rect rect)
        {
            // Exposes the same clamp that every insert and gather applies.
            return mGridRect.ClampRect(rect);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Diagnostics.Conditional("FEATURE_SPATIAL_VALIDATION")]
        public void AssertThatDoesNotContainItem(T item)
        {
            // Compiled only when FEATURE_SPATIAL_VALIDATION is defined; otherwise call sites are
            // removed along with their arguments.
            if (item == null)
                Core.Debugging.Debug.Warning("Grid is receiving a null item");

            for (int i = 0; i < mCells.Length; ++i)
            {
                if (!mCells[i].Contains(item)) continue;
                // Logs once for every cell that still holds the item, so the number of errors
                // shows how many cells it was left in.
                Debug.Error("Item not removed from spatial grid");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Diagnostics.Conditional("FEATURE_SPATIAL_VALIDATION")]
        public void AssertThatDoesNotContainItem<TMetadata>(T item, TMetadata metadata)
        {
            if (item == null)
                Core.Debugging.Debug.Warning("Grid is receiving a null item");

            for (int i = 0; i < mCells.Length; ++i)
            {
                if (!mCells[i].Contains(item)) continue;
                // Same scan as the single-argument form; metadata is concatenated into the message
                // through its string conversion.
                Debug.Error("Item " + metadata + " not removed from spatial grid");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Diagnostics.Conditional("DEBUG")]
        private void AssertCondenserIsClear(HashSet<T> condenser)
        {
            // Only compiled in DEBUG builds; a null condenser means the caller used the direct
            // path, so there is nothing to check.
            if (condenser == null) return;
            if (condenser.Count == 0) return;
            Debug.Error("Condenser should be clear at end of function", "This may be caused by not clearing the condenser somewhere in the application", "This is fixing leaks or unclean hashsets being used", "This should only happen in a dirty application");
        }
    }
}

/*
 * Per-cell pathfinding data of a grid: the blocked-cell triangles, the obstacle ID and connected
 * component of each cell, baked by triangle flood fills, and circle-against-obstacle queries.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Algorithms;
using Carbon.Core.Grid;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public sealed partial class PathfindingGridLayer : IGridLayer
    {
        /// <summary>
        /// Default value of both ID properties, so a cell reading it has not yet been given an ID
        /// by a bake; BakePropertyIDs relies on this to find the cells it still has to flood.
        /// </summary>
        public const ushort kInvalidID = ushort.MaxValue;

        #region Grid2Property fields
        private GridConnectivity mGridConnectivity = new GridConnectivity();
        private Grid2SparseProperty<ushort> mConnectedComponents = new Grid2SparseProperty<ushort>(kInvalidID);
        private Grid2SparseProperty<ushort> mObstacleIDs = new Grid2SparseProperty<ushort>(kInvalidID);
        /// <summary>
        /// Unset cells read as not playable.
        /// </summary>
        private Grid2SparseProperty<bool> mPlayable = new Grid2SparseProperty<bool>(false);
        #endregion
        #region Component Baking fields
        /// <summary>
        /// Next ID to hand out for each baked property. BakePropertyIDs resets the cell values but
        /// not these counters, so a second bake keeps numbering from where the previous one
        /// stopped.
        /// </summary>
        private ushort mMaxObstacleID = 2;
        private ushort mMaxConnectedComponent = 2;
        /// <summary>
        /// Reused for every flood fill in BakePropertyIDs; it is cleared before each fill and once
        /// more at the end.
        /// </summary>
        private GridTriangleFloodFillScratchpad mFillScratchpad = new GridTriangleFloodFillScratchpad(16);
        private SELRENEXHashSet<GridCellID> mCellsToProcess = new SELRENEXHashSet<GridCellID>(128, 4);
        private SELRENEXHashSet<GridCellID> mBoundaryScanScratchpad = new SELRENEXHashSet<GridCellID>(128, 4);
        private SELRENEXHashSet<GridCellID> mNeedsLocalFloodFillScratchpad = new SELRENEXHashSet<GridCellID>(128, 4);
        private Collection<GridCellID> mChangingIDScratchpad = new Collection<GridCellID>(16);
        private Collection<GridCellID> mConnectedCellsScratchpad = new Collection<GridCellID>(16);
        #endregion
        
        /// <summary>
        /// Setters are private: callers can mutate the returned stores but cannot swap them out.
        /// </summary>
        public GridConnectivity GridConnectivity {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mGridConnectivity; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mGridConnectivity = value; }
        }

        public Grid2SparseProperty<ushort> ConnectedComponents {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mConnectedComponents; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mConnectedComponents = value; }
        }

        public Grid2SparseProperty<ushort> ObstacleIDs {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mObstacleIDs; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mObstacleIDs = value; }
        }

        public Grid2SparseProperty<bool> Playable {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mPlayable; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mPlayable = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBlockData(GridCellTriangle blockingData, GridCellID cellID) {
            // Only the triangle data changes here; the obstacle IDs and connected components keep
            // their old values until BakeObstacleIDs or BakeConnectedComponents runs again.
            GridConnectivity[cellID] = blockingData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CircleOverlapsObstacles(GridRect gridRect, Circle circleToBlock) {
            // Stops at the first cell whose triangle blocks the circle; when the iterator yields
            // no cells, the result is false.
            var seenBlocking = false;
            // Find candidate cells from partitioning state using current bounding box.
            var occupiedCells = new GridCircleIterator(gridRect, circleToBlock);
            while (occupiedCells.MoveNext()) {
                seenBlocking = GridConnectivity.CellBlocksCircle(occupiedCells.Current, gridRect, circleToBlock);
                if (seenBlocking) { break; }
            }
            return seenBlocking;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CircleOverlapsObstacles(GridRect gridRect, Vector2 occupantPosition, Real occupantRadius) {
            var seenBlocking = false;
            // Find candidate cells from partitioning state using current bounding box.
            var occupiedCells = new GridCircleIterator(gridRect, new Circle(occupantPosition, occupantRadius));
            while (occupiedCells.MoveNext())
            {
                // Builds a new Circle for every cell it visits; the values match the one given to
                // the iterator, so each cell is tested against the same circle.
                seenBlocking = GridConnectivity.CellBlocksCircle(occupiedCells.Current, gridRect, new Circle(occupantPosition, occupantRadius));
                if (seenBlocking) { break; }
            }
            return seenBlocking;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ValidOccupationPosition(GridRect gridRect,
            Vector2 occupantPosition,
            Real occupantRadius,
            ushort desiredConnectedComponent) {
            bool blockedByObstacle = CircleOverlapsObstacles(gridRect, occupantPosition, occupantRadius);
            // Clamping means a position outside the rect reads the component of the nearest border
            // cell.
            var desiredID = ConnectedComponents.GetValueForCell(gridRect.PointToCellClamp(occupantPosition));
            // agent occupies a cell with a connected component different to
            // the one it performed a query on or blocked by another agent
            bool blockedByConnected = !kInvalidID.Equals(desiredID) && !desiredID.Equals(desiredConnectedComponent);
            // An unassigned cell (kInvalidID) never blocks by component. For example, a cell in
            // component 5 blocks a query made for component 3 but allows one made for 5, as long
            // as the circle is clear of obstacles.
            return !(blockedByObstacle || blockedByConnected);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BakeConnectedComponents(Grid2 grid) {
            // The fill rule decides which cells share a component; the IDs go into
            // ConnectedComponents.
            BakePropertyIDs(grid, new BlockedAndPlayableCellTriangleFillRule(this), ConnectedComponents, ref mMaxConnectedComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BakeObstacleIDs(Grid2 grid) {
            BakePropertyIDs(grid, new SameObstacleFill(this), ObstacleIDs, ref mMaxObstacleID);
        }

        /// <summary>
        /// Floods, from each cell still without an ID, the region that the fill rule accepts, and
        /// gives all its cells the next free ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BakePropertyIDs<TFillRule>(Grid2 grid, TFillRule fillRule, Grid2SparseProperty<ushort> propertyIDs, ref ushort maxPropertyID)
            where TFillRule : IGridFillRule {
            // Resets every cell to kInvalidID so that each cell becomes a possible start for a
            // fill; cells are then visited in index order.
            propertyIDs.SetAllToDefault();
            for (int cellIndex = 0; cellIndex < grid.TotalCells; cellIndex++) {
                var cell = grid.GetCellID(cellIndex);
                // Cells already reached by an earlier fill are skipped, so each region is flooded
                // and numbered once.
                if (propertyIDs.GetValueForCell(cell) != kInvalidID) { continue; }
                mFillScratchpad.Clear();
                GridAlgorithms.GridTriangleFloodFill(cell, grid, fillRule, mFillScratchpad);
                // A start cell that the rule rejects floods nothing, takes no ID and stays
                // kInvalidID.
                if (mFillScratchpad.FloodedCells.Count == 0) { continue; }
                // Post-increment: the region takes the current counter value. On a first bake
                // three regions get 2, 3 and 4, and the counter ends at 5.
                var propertyID = maxPropertyID++;
                foreach (var floodedCell in mFillScratchpad.FloodedCells) {
                    propertyIDs.SetValueForCell(floodedCell, propertyID);
                }
            }
            // Leaves the scratchpad empty once the bake is done.
            mFillScratchpad.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridCellTriangle GetGridCellTriangle(GridCellID cell) {
            return GridConnectivity.GetTriangle(cell);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AnyTriangleOpen(GridCellID cell) {
            // True both for AllOpen and for partly blocked triangles; false only for AllBlocked.
            return !GridConnectivity.IsFullyBlocked(cell);
        }
    }
}

/*
 * Keeps one convex hull per obstacle ID, each stored with its bounding box, and keeps the
 * visibility computator's pair data in step with those hulls. The hull creator walks the grid and
 * hands every hull it finds to RegisterGeneratedConvexPolygon. That method takes a polygon from
 * the pool, files it in the map, lets the computator add pairs for the hulls it overlaps and then
 * commits those pairs. Grid updates rebuild the hulls of affected physical obstacles from their
 * changed cells and retire the old hull, whose polygon goes back to the pool. Overlap queries
 * narrow candidates through the spatial grid, then bounding boxes, then a common-tangent test, and
 * all scratch collections are instance fields reused by every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public sealed class GridGeneratedObstacleConvexHulls
    {
        /// <summary>
        /// Maps an obstacle ID to its hull plus cached bounding box; every polygon in it is popped
        /// from mPolygonPool when registered.
        /// </summary>
        private readonly Dictionary<UInt16, ConvexWithBounds> mObstacleToConvexHull;

        private readonly Collection<Vector2> mPositionScratchpad;
        private readonly GridTriangleFloodFillScratchpad mFillScratchpad;
        private readonly ConvexHullScratchpad mConvexHullScratchpad;
        /// <summary>
        /// Polygons waiting for reuse; ReturnPolygon clears each one before pushing it, so a popped
        /// polygon starts empty.
        /// </summary>
        private readonly Stack<ConvexPolygon> mPolygonPool;

        /// <summary>
        /// Collects candidate IDs from spatial-grid queries; being a set, an ID reported more than
        /// once is tested for overlap only once.
        /// </summary>
        private readonly SELRENEXHashSet<UInt16> mIndexScratchset;

        /// <summary>
        /// Broad phase keyed by bounding boxes; InsertConvexPolygon files an ID under its hull's
        /// box.
        /// </summary>
        private readonly SpatialGrid<UInt16> mSpatialGrid;

        private readonly SELRENEXHashSet<UInt16> mRaycastHash;
        private readonly Collection<UInt16> mIDScratchpad;

        private const int kExpectedObstacleCount = 128;

        /// <summary>
        /// Accumulates the visible and overlap pairs between hulls; GridVisibilityGraphCreator
        /// builds its graph from this after generation.
        /// </summary>
        public readonly ConvexSetVisibilityComputator VisibilityComputator;

        #region Precomputing Obstacles

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateConvexHullsFromGrid(GridRect gridRect, PathfindingGridLayer pathfindLayer)
        {
            // Full pass over gridRect using the flood-fill scratchpad; each hull found arrives
            // through the RegisterGeneratedConvexPolygon callback, so this object's map and pairs
            // grow as a side effect.
            OldConvexHullCreator.FindConvexHulls(gridRect, pathfindLayer, mPositionScratchpad, mFillScratchpad,
                                                 mConvexHullScratchpad, RegisterGeneratedConvexPolygon);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetConvexHull(UInt16 obstacleID, out ConvexPolygon convexHull)
        {
            // On a miss TryGetValue yields a default ConvexWithBounds, so convexHull carries its
            // default and only the returned flag tells a hit from a miss.
            bool hullFound = mObstacleToConvexHull.TryGetValue(obstacleID, out var convexWithBounds);
            convexHull = convexWithBounds.ConvexPolygon;
            return hullFound;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterGeneratedConvexPolygon(UInt16 obstacleID, Collection<Vector2> positions)
        {
            // Stack.Pop throws InvalidOperationException on an empty stack, so the pool must hold
            // enough polygons before generation runs.
            Debug.Assert(mPolygonPool.Count > 0, "More convex polygons are needed than expected.");
            var hullPoly = mPolygonPool.Pop();

            hullPoly.AssignFromCollection(positions);
            // Dictionary.Add throws ArgumentException for an ID already present, so an obstacle
            // can hold only one registered hull at a time.
            mObstacleToConvexHull.Add(obstacleID, new ConvexWithBounds(hullPoly));

            // The recent-pairs list must start empty so that only pairs produced for this hull are
            // committed below.
            Debug.Assert(VisibilityComputator.RecentlyUpdatedVisiblePairs.Count == 0);

            VisibilityComputator.AddPairsForOverlappingPolys(obstacleID, hullPoly, mObstacleToConvexHull, mSpatialGrid,
                                                             mRaycastHash, mIDScratchpad);
            // Pairs found for the new hull only become part of the stored visibility once
            // committed here.
            foreach (var pair in VisibilityComputator.RecentlyUpdatedVisiblePairs)
                VisibilityComputator.UpdateOrAddVisiblePair(pair);

            // Leaves the list empty for the assert at the start of the next registration.
            VisibilityComputator.RecentlyUpdatedVisiblePairs.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterUnregisteredConvexPolygon(UInt16 obstacleID, Collection<Vector2> positions)
        {
            // IDs that already hold a hull keep it.
            if (!mObstacleToConvexHull.ContainsKey(obstacleID))
                RegisterGeneratedConvexPolygon(obstacleID, positions);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeregisterConvexPolygon(UInt16 obstacleID, ConvexWithBounds returningPoly)
        {
            // Visibility is removed before the polygon is cleared and pooled, while it still holds
            // the corners the computator knew.
            VisibilityComputator.RemoveVisibilityFor(obstacleID);
            mObstacleToConvexHull.Remove(obstacleID);
            var returningConvexPolygon = returningPoly.ConvexPolygon;
            ReturnPolygon(ref returningConvexPolygon);
        }

        #endregion

        #region Generating or Updating Within Grid Region

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateConvexHullsFromGridChanges(GridRect gridRect, PathfindingGridLayer pathfindLayer,
                                                     HashSet<UInt16> affectedObstacles)
        {
            bool fullScanDone = false;
            foreach (var affected in affectedObstacles)
            {
                // IDs that are not physical obstacles get no hull.
                if (!affected.IsPhysicalObstacle())
                    continue; // Not the right kind of obstacle

                if (TryGetConvexHull(affected, out var oldHull))
                {
                    // An obstacle that already has a hull is rebuilt from just the cells the
                    // change tracker recorded for it, after the old hull is deregistered.
                    var newCells = ObstacleChangeTracker.CellChangesPerObstacle[affected];

                    DeregisterConvexPolygon(affected, new ConvexWithBounds(oldHull));
                    OldConvexHullCreator.FindConvexHulls(newCells, gridRect, pathfindLayer, mPositionScratchpad,
                                                         mConvexHullScratchpad, RegisterGeneratedConvexPolygon);
                }
                else
                {
                    // With no hull on record the whole rectangle is scanned again once per update,
                    // registering only IDs that hold no hull yet.
                    if (!fullScanDone)
                    {
                        fullScanDone = true;
                        OldConvexHullCreator.FindConvexHulls(gridRect, pathfindLayer, mPositionScratchpad, mFillScratchpad,
                                                             mConvexHullScratchpad, RegisterUnregisteredConvexPolygon);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ConvexPolygon ReservePoly()
        {
            ConvexPolygon poly;
            // An empty pool is not an error here: a new polygon is made with the hull scratchpad's
            // current capacity.
            if (mPolygonPool.Count == 0)
            {
                poly = new ConvexPolygon(mConvexHullScratchpad.CurrentCapacity);
            }
            else
            {
                poly = mPolygonPool.Pop();
                // Pooled polygons must be empty, which ReturnPolygon ensures by clearing first.
                Debug.Assert(poly.Count == 0);
            }

            return poly;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReturnPolygon(ref ConvexPolygon poly)
        {
            // Clearing before the push keeps the empty-polygon rule that ReservePoly asserts.
            poly.Clear();
            mPolygonPool.Push(poly);
        }

        #endregion

        #region Resolving Changes in Grid

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FindCornersGeneratedByCells(Collection<GridCellID> cells, GridRect gridRect,
                                                        PathfindingGridLayer pathfindLayer,
                                                        Collection<Vector2> foundPositions)
        {
            // Appends to foundPositions without clearing it, so positions from earlier calls stay;
            // cells outside gridRect add nothing, and cells on its edge count as inside.
            foreach (var cell in cells)
            {
                if (gridRect.HasIntersectionInclusive(cell)) // If in grid
                    OldConvexHullCreator.GenerateTouchedPositions(cell, foundPositions, pathfindLayer);
            }
        }

        #endregion

        #region Visibility

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ComputeVisibilityFor(ConvexPolygon queryPoly)
        {
            // Checks the query polygon against every registered hull through the computator.
            VisibilityComputator.ComputeVisibilityBetween(queryPoly, mObstacleToConvexHull);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ComputeModifiedEdgeGeneratingPairs(ConvexPolygon queryPoly)
        {
            // Broad phase: only IDs filed in grid cells under the query polygon's bounding box
            // become candidates.
            var aabb = Rect.BoundingRectFromPointCollection(queryPoly);
            mSpatialGrid.QueryGridAABBID(aabb, mIDScratchpad);

            foreach (var id in mIDScratchpad) mIndexScratchset.Add(id);

            // The ID list is reused by the next grid query.
            mIDScratchpad.Clear();

            foreach (var id in mIndexScratchset)
            {
                // Candidates without a registered hull are skipped.
                if (!mObstacleToConvexHull.TryGetValue(id, out var checkedConvex))
                    continue;

                // Each hull that passes the full overlap test gets a generating edge pair with the
                // query polygon.
                if (PolygonsOverlap(new ConvexWithBounds(queryPoly), id, checkedConvex))
                    VisibilityComputator.AddGeneratingEdgePairFor(id, queryPoly);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessOverlapping(UInt16 obstacleID)
        {
            // In release builds the assert is gone and a missing ID passes a default
            // ConvexWithBounds on to DoPoly.
            bool hullFound = mObstacleToConvexHull.TryGetValue(obstacleID, out var checkConvex);
            Debug.Assert(hullFound);
            DoPoly(checkConvex, obstacleID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoPoly(ConvexWithBounds queryPolygon, UInt16 obstacleID)
        {
            // Same candidate walk as ComputeModifiedEdgeGeneratingPairs, but each overlapping hull
            // is recorded as a visible pair between the two obstacle IDs.
            var hashedAABB = queryPolygon.AABB;
            mSpatialGrid.QueryGridAABBID(hashedAABB, mIDScratchpad);

            foreach (var id in mIDScratchpad) mIndexScratchset.Add(id);

            mIDScratchpad.Clear();

            foreach (var id in mIndexScratchset)
            {
                if (!mObstacleToConvexHull.TryGetValue(id, out var checkedConvex))
                    continue;

                if (PolygonsOverlap(queryPolygon, id, checkedConvex))
                    VisibilityComputator.AddVisiblePair(obstacleID, id, queryPolygon, checkedConvex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private RaycastResult Raycast(RaycastRequest request, UInt16 targetID)
        {
            // The raycaster comes from a shared pool and is released by the using block; Setup
            // runs each time so it works against this object's current hulls and grid.
            mRaycastHash.Clear();
            using var raycaster = ObstacleRaycasterPool.Get();
            raycaster.Value.Setup(mObstacleToConvexHull, mSpatialGrid);
            return raycaster.Value.Raycast(request, targetID);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InsertConvexPolygon(UInt16 id, ConvexWithBounds convexWithBounds)
        {
            // Files the ID under the hull's bounding box, the key every later grid query uses.
            mSpatialGrid.InsertGridAABBID(convexWithBounds.AABB, id);
        }

        #region Convex With Bounds Struct Definition

        /// <summary>
        /// Pairs a polygon with its bounding box, computed once in the constructor; the box does
        /// not follow later edits to the polygon.
        /// </summary>
        public struct ConvexWithBounds
        {
            public readonly ConvexPolygon ConvexPolygon;
            public readonly Rect AABB;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ConvexWithBounds(ConvexPolygon convexPolygon)
            {
                ConvexPolygon = convexPolygon;
                AABB = Rect.BoundingRectFromPointCollection(convexPolygon);
            }
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool PolygonsOverlap(ConvexWithBounds queryPoly, UInt16 hashedPolyID, ConvexWithBounds hashedPoly,
                                     CommonTangentsScratchpad tangentScratchpad = default)
        {
            // Cheap reject: hulls whose boxes do not meet are never passed to the tangent step.
            if (!queryPoly.AABB.AABBHasIntersection(hashedPoly.AABB))
                return false;

            // With earlyReturnOnIntersection set the tangent construction can stop early; the
            // method's result is that early-stop flag, and the overlap pair below is added only
            // when the construction ran to completion.
            bool terminatedEarly = ConvexPolygonOperations.CreateCommonTangents(hashedPoly.ConvexPolygon,
                                                                                queryPoly.ConvexPolygon,
                                                                                earlyReturnOnIntersection: true,
                                                                                scratchpad: tangentScratchpad);

            if (!terminatedEarly)
            {
                // This adds outline edges relevant for overlapping shapes
                VisibilityComputator.AddOverlapPair(hashedPolyID, hashedPoly.ConvexPolygon, queryPoly.ConvexPolygon);
            }

            return terminatedEarly;
        }
    }
}

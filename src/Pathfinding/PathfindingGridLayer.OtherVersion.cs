/*
 * Left out of the build: these members of PathfindingGridLayer are written against another version
 * of the grid (GridRect bounds and indexers, GridCellID neighbours and enumerations, fill-rule and
 * flood-fill classes, filters with Include, DefaultDict, InfiniteOrientationIterator and others that
 * no file holds). Nothing in the build calls them. BakeConnectedComponents and BakeObstacleIDs are
 * kept in PathfindingGridLayer.cs, written over GridAlgorithms.GridTriangleFloodFill.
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
    public sealed partial class PathfindingGridLayer
    {
        /// <summary>
        /// Builds a fresh layer: new scratch sets sized by expectedCapacity, new sparse properties
        /// with their defaults, and the four per-cell properties copied only for cells inside
        /// gridRect. Cells outside gridRect keep the defaults (kInvalidID, false, empty
        /// connectivity) in the copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingGridLayer GetDeepCopy(PathfindingGridLayer other, GridRect gridRect, int expectedCapacity) {
            // The ID counters restart at FirstID instead of taking the source's maxima, so IDs
            // created later in the copy can coincide with IDs the source already handed out.
            var deepCopy = new PathfindingGridLayer {
                mCellsToProcess = new SELRENEXHashSet<GridCellID>(expectedCapacity, 4),
                mBoundaryScanScratchpad = new SELRENEXHashSet<GridCellID>(expectedCapacity, 4),
                mChangingIDScratchpad = new Collection<GridCellID>(expectedCapacity),
				mConnectedCellsScratchpad = new Collection<GridCellID>(expectedCapacity),
                mNeedsLocalFloodFillScratchpad = new SELRENEXHashSet<GridCellID>(expectedCapacity, 4),
                mFillScratchpad = new GridTriangleFloodFillScratchpad((uint)expectedCapacity),
                ConnectedComponents = new Grid2SparseProperty<ushort>(kInvalidID),
                ObstacleIDs = new Grid2SparseProperty<ushort>(kInvalidID),
                Playable = new Grid2SparseProperty<bool>(false),
                GridConnectivity = new GridConnectivity(),
                // generates a new allocation id, should not copy from the other allocation id.
                mMaxObstacleID = Grid2SparseProperty<ushort>.FirstID,
                mMaxConnectedComponent = Grid2SparseProperty<ushort>.FirstID
            };
            // Both bounds are inclusive (<=), rows in the outer loop and columns in the inner
            // loop. Example: Min (0,0) and Max (2,1) copy 3 × 2 = 6 cells.
            for (int y = gridRect.Bounds.Min.Y; y <= gridRect.Bounds.Max.Y; y++) {
			    for (int x = gridRect.Bounds.Min.X; x <= gridRect.Bounds.Max.X; x++) {
			        var cell = gridRect[x, y];
                    deepCopy.ConnectedComponents.SetValueForCell(cell, other.ConnectedComponents.GetValueForCell(cell));
                    deepCopy.ObstacleIDs.SetValueForCell(cell, other.ObstacleIDs.GetValueForCell(cell));
                    deepCopy.Playable.SetValueForCell(cell, other.Playable.GetValueForCell(cell));
                    // Connectivity is copied per cell through SetValueForCell, like the three
                    // ushort/bool properties above.
                    deepCopy.GridConnectivity.SetValueForCell(cell, other.GridConnectivity.GetValueForCell(cell));
				}
			}
            return deepCopy;
        }

        /// <summary>
        /// Returns true in two ways: when the walk along the movement segment ends unblocked, with
        /// destination untouched, or when a blocking cell is found, with destination overwritten by
        /// a clamped point. It returns false with destination untouched when the start or a later
        /// step is blocked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryValidateDestination(Vector2 currentPosition, GridRect gridRect, ref Vector2 destination,
            Real validationRadius) {
            // If a circle of validationRadius at the start already overlaps obstacles, both loops
            // are skipped and the method returns false at once.
            bool blocked = CircleOverlapsObstacles(gridRect, currentPosition, validationRadius);
            var movementSegment = new Segment2(currentPosition, destination);
            var raycastIterator = new SegmentCellIterator(movementSegment, gridRect);
            // The orientation spans the start and destination coordinates; the octant loop below
            // stops once a test segment falls inside it.
            var ignoreOrientation = new Orientation2(currentPosition.X, destination.X, currentPosition.Y, destination.Y);
            // Validate that we can partition octant iteration of initial motion cost that will complete right at the destination.
            while (!blocked && raycastIterator.MoveNext()) {
                // A new octant iterator starts for each cell the segment crosses, anchored at the
                // movement's apex and turned to the raycast iterator's current orientation.
                var octantIterator = new InfiniteOrientationIterator(movementSegment.OuterSegment.Apex, raycastIterator.Orientation);
                while (!blocked && octantIterator.MoveNext()) {
                    var testIgnoredSegment = new Segment2(octantIterator.Current.Rotate(Orientation2.Go180).DirectionVector, octantIterator.Current.DirectionVector);
                    // Are we within the octant that is determined to be valid partitioning?
                    if (ignoreOrientation.Contains(testIgnoredSegment)) { break; }
                    var testSegment = 
                        testIgnoredSegment.SubSegmentFromNorm(movementSegment.OuterSegment.Arm1, destination);
                    { // Fetch blocker candidates.
						// The blocker polygon is built relative to min, the cell's direction point
						// for this octant, then rotated so its first edge lines up with the test
						// segment, and moved back by min and that rotation.
						var min = GridFillAlgorithm.GetDirectionPoint2(raycastIterator.Cell, octantIterator.Orientation);
						var blockedPolygon = BoundingHelper.BuildEquilateralPolygonBoundedBy(testSegment.OuterSegment.Apex - min,
							GridCellTriangle.AdjacentSquareBuilder(testSegment.OuterSegment.BaseAngle),
							validationRadius.Squared);
						var localRotation = Orientation2.RotationToMatchDirections(blockedPolygon.Points[0].LookAt(blockedPolygon.Points[1]).DirectionVector,
							testSegment.OuterSegment.Apex - blockedPolygon.Points[0]);
						blockedPolygon = blockedPolygon.Transform(min, localRotation);
						foreach (var cell in blockedPolygon.ContainedCells()) {
							// The circle tested for every candidate cell is the one at
							// currentPosition with validationRadius, not a circle placed at the
							// candidate cell.
							bool isBlockedByObstacle = GridConnectivity.CellBlocksCircle(cell, gridRect, new Circle(currentPosition, validationRadius));
							// Blocked in cell.
							if (isBlockedByObstacle) {
								var segmentsPositioned = cell.EdgeSegments.Clone(cell.Vertex);
								var safeOrigin = localRotation.InverseRotate(testSegment.OuterSegment.Apex - min);
								var safeZone = new Segment2(safeOrigin, safeOrigin + new Vector2(Real.Zero, -validationRadius)).Transform(min, localRotation);
								// Of those identified if any is blocking the destination choose the closest one.
								(Real dist, Vector2 v) minIntersection = (Real.MaxValue, destination);
								// minIntersection keeps the smallest Distance2 over the touching
								// edges, together with its P2 point, and starts at Real.MaxValue
								// so the first touching edge always replaces it.
								bool isBlocking = false;
								for (var edgeIndex = 0; edgeIndex < segmentsPositioned.Count; edgeIndex++) {
									var edge = segmentsPositioned[edgeIndex];
									var intersect = new SegmentShortestConnection2D(edge, testSegment).Ignore();
									isBlocking = intersect.Distance2 == Real.Zero;
									var angle = GridCellTriangle.GetTriangleID(cell, GridTriangleShape.GetTriangleFromIndex(edgeIndex)).BaseAngle;
									--angle;
									// safeZone is rebuilt from the current edge: from scratch when
									// it is non-degenerate or its apex lies off the test segment,
									// otherwise from its arm segment turned by 180°.
									if (safeZone.Distance2 != Real.Zero || !testSegment.Includes(safeZone.OuterSegment.Apex)) {
										safeZone = testSegment.SubSegmentFromToZeroSizedRadius(edge, angle, Orientation2.Go180);
									}
									else {
										safeZone = safeZone.OuterSegment.ArmSegment;
										safeZone = testSegment.SubSegmentFromToZeroSizedRadius(edge, angle, safeZone.Orientation2.Rotate(Orientation2.Go180));
									}
									if (isBlocking && intersect.Distance2 < minIntersection.dist) { minIntersection = (intersect.Distance2, intersect.P2); }
								}
								// On a block, the closest intersection found above becomes the new
								// destination unless the safe-zone refinement below replaces it.
								if (isBlocking) {
									// If we found a safe point before hitting a collision then move to it.
									var clampedSafeDestination = minIntersection.v;
									// If we found a point between the two points that test if we don't collide with
									// any cell that doesn't hit in this iteration then any blocking cell that passes
									// the test resets the travel destination to the intersection point.
									if (safeZone.Distance2 != Real.Zero) {
										safeZone = safeZone.OuterSegment.ArmSegment;
										var safeSpot = safeZone.ReferencedIntersectionPositional(safeZone.OuterSegment.Apex);
										var reference = safeSpot.Item1.Referenced1;
										var collisionCheckSegment = safeSpot.Item1.ReferenceSegment1.ClosestSegmentOnLine(reference, testSegment);
										var collisionSpot = raycastIterator.Cell.Vertex - min;
										// The clamp is skipped when the collision-check segment
										// has zero magnitude or an apex at epsilon zero, leaving
										// the intersection point as the destination.
										bool skipClamp = collisionCheckSegment.OuterSegment.PointMagnitude == Real.Zero ||
														 collisionCheckSegment.OuterSegment.Apex.EpsilonZero;
										if (!skipClamp &&
											!collisionCheckSegment.OuterSegment.Includes(collisionSpot, ExteriorExclusion.HyperExterior)) {
											// A match with the opposite base angle of the south or
											// west triangle means the motion runs along the cell's
											// side, and in that case no further clamping is done.
											bool isAlongCell = GridCellTriangle.GetTriangleID(cell, GridCellTriangle.GridTriangleID.SouthTriangle).BaseAngle.Opposite
												.AlmostEquals(safeZone.DirectionVector.LookAt(collisionCheckSegment.OuterSegment.BaseAngle.RadiusVector).DirectionAngle)
												|| GridCellTriangle.GetTriangleID(cell, GridCellTriangle.GridTriangleID.WestTriangle).BaseAngle.Opposite
                                                    .AlmostEquals(safeZone.DirectionVector.LookAt(collisionCheckSegment.OuterSegment.BaseAngle.RadiusVector).DirectionAngle);
											if (!isAlongCell) {
												var collisionEndPoint = safeZone.ReferencedIntersectionPositional(collisionCheckSegment.OuterSegment.BaseAngle.RadiusVector).Item1.Referenced1;
												// The clamped point is evaluated on the segment from
												// reference to the collision end point with T
												// clamped to the segment's ends.
												clampedSafeDestination = new Segment2(reference, collisionEndPoint).Apply(Lerp.OptionFlags.ClampT).Evaluate(gridRect, false);
											}
										}
									}
									// The caller's destination is replaced and true is returned
									// immediately, ending both loops.
									destination = clampedSafeDestination;
									return true;
								}
							}
						}
                    }
                    // After each octant step, blocked becomes true when the segment's arm apex
                    // leaves gridRect or its cell blocks a circle of validationRadius at that
                    // apex; either one stops both loops.
                    blocked = !gridRect.ContainsPosition(movementSegment.OuterSegment.ArmSegment.Apex) ||
                              GridConnectivity.CellBlocksCircle(movementSegment.OuterSegment.ArmSegment.Referenced1, gridRect,
                                  new Circle(movementSegment.OuterSegment.ArmSegment.Apex, validationRadius));
                }
            }
            return !blocked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridCellID FindClosestValidOccupationCellInSameComponent(GridRect gridRect, Vector2 from,
            Real occupationRadius, ushort originConnectedComponent) {
            // The search starts from the cell that contains from and accepts only cells that pass
            // SameComponentNonColliderFilter for originConnectedComponent.
            return FindClosestFilteredCell(gridRect, gridRect[from], from,
                new SameComponentNonColliderFilter(this, gridRect, from, occupationRadius, originConnectedComponent));
        }

        /// <summary>
        /// Searches outward from aroundCell. The filter places accepted cells in
        /// mBoundaryScanScratchpad, and the search ends as soon as that set is non-empty. The
        /// result is the accepted cell whose Vertex is nearest to referencePoint, or Invalid when
        /// none was accepted. The search uses the layer's scratch fields, so two searches on the
        /// same layer cannot run at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridCellID FindClosestFilteredCell<TFilter>(GridRect gridRect, GridCellID aroundCell,
            Vector2 referencePoint, TFilter filter)
            where TFilter : IGridCellFilter {

            // The three shared scratch sets are cleared first so that cells left over from an
            // earlier search or update cannot be taken as results.
            mCellsToProcess.Clear();
            mBoundaryScanScratchpad.Clear();
            mConnectedCellsScratchpad.Clear();
            mCellsToProcess.Add(aroundCell);
            GridCellID candidateCell = GridCellID.Invalid;
            while (mCellsToProcess.Count > 0) {
                foreach (var boundaryCell in mCellsToProcess) {
                    // The cell's neighbours are appended before the filter runs so the filter can
                    // inspect them; they are cleared again after a rejection.
                    mConnectedCellsScratchpad.Append(boundaryCell.Neighbors);
                    // candidateCell is assigned inside the call, so it names the cell under test
                    // while the filter runs and is reset to Invalid after a rejection.
                    if (filter.Include(candidateCell = boundaryCell, mBoundaryScanScratchpad, mConnectedCellsScratchpad)) {
                        /* because we know this candidate to be in the right connected component we can terminate */
                        break;
                    }
                    mConnectedCellsScratchpad.Clear();
                    candidateCell = GridCellID.Invalid;
                }
                mCellsToProcess.Clear();
                // no need to continue searching we were able to find a connected cell we can travel to.
                if (mBoundaryScanScratchpad.Count != 0) {
                    break;
                }

                bool recalculateBoundary = false;
                foreach (var traversed in mCellsToProcess) {
                    foreach (var neighbor in traversed.EdgeNeighbors) {
                        // recalculateBoundary reflects the most recently examined neighbour; it is
                        // true when that neighbour lies outside gridRect.
                        recalculateBoundary = !gridRect.ContainsCell(neighbor);
                        if (!recalculateBoundary) {
                            if (filter.Include(candidateCell = neighbor, mBoundaryScanScratchpad,
                                mConnectedCellsScratchpad, traversed)) {
                                /* because we know this candidate to be in the right connected component we can terminate */
                                break;
                            }
                            mConnectedCellsScratchpad.Clear();
                            candidateCell = GridCellID.Invalid;
                            // Neighbours the filter rejects are queued for the next pass of the
                            // outer loop.
                            mCellsToProcess.Add(neighbor);
                        }
                    }
                    if (recalculateBoundary) { break; }
                }
                
                // inflate boundary until hitting a cell with the desired component
                if (recalculateBoundary) { aroundCell.InflateBoundary(gridRect, mCellsToProcess); }
                else { break; }
            }

            GridCellID boundaryCellID = GridCellID.Null;
            // Case order in a C# switch does not matter: 0 gives Invalid, 1 gives the single
            // element through Peek, and anything larger gives the cell with the smallest squared
            // distance from referencePoint to its Vertex. Example: vertices at squared distances 4
            // and 9 give the first.
            switch (mBoundaryScanScratchpad.Count) {
                case 0: boundaryCellID = GridCellID.Invalid;
                    break;
                default: boundaryCellID = mBoundaryScanScratchpad.MinElement(c => referencePoint.DistanceSquared(c.Vertex));
                    break;
                case 1: boundaryCellID = Peek(mBoundaryScanScratchpad);
                    break;
            }
            return boundaryCellID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridCellID FindClosestNonBlockedCellInSameComponent(GridRect gridRect, GridCellID aroundCell, Vector2 referencePoint,
            Real referenceSize, ushort connectedComponent) {
            // Unlike FindClosestValidOccupationCellInSameComponent, the caller supplies the start
            // cell, which need not contain referencePoint.
            return FindClosestFilteredCell(gridRect, aroundCell, referencePoint,
                new SameComponentNonColliderFilter(this, gridRect, referencePoint, referenceSize, connectedComponent));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private GridCellID FindClosestNonBlockedCell(
            GridRect gridRect, GridCellID gridCell, Vector2 referencePoint) {
            // A zero radius skips the early return in the four-argument overload, which only runs
            // for a non-zero radius, so this goes straight to the filtered search.
            return FindClosestNonBlockedCell(gridRect, gridCell, referencePoint, Real.Zero);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridCellID FindClosestNonBlockedCell(GridRect gridRect, GridCellID targetCell,
            Real guaranteedCollisionFreeRadius) {
            // The cell's own Vertex serves as the reference point for the distance ranking.
            return FindClosestNonBlockedCell(gridRect, targetCell, targetCell.Vertex, guaranteedCollisionFreeRadius);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridCellID FindClosestNonBlockedCell(GridRect gridRect,
            GridCellID gridCell,
            Vector2 referencePoint,
            Real guaranteedCollisionFreeRadius) {
            // The cell looked up at referencePoint can differ from gridCell; the early return
            // gives this looked-up cell, while the search starts from gridCell.
            var cellID = gridRect[referencePoint];
            if (guaranteedCollisionFreeRadius != Real.Zero) {
	            // With a non-zero radius, a cell whose geometry does not touch the circle is
	            // returned without any search.
	            if (!GridConnectivity.CellBlocksCircle(cellID, gridRect,
		            new Circle(referencePoint, guaranteedCollisionFreeRadius))) {
		            return cellID;
	            }
            }
            return FindClosestFilteredCell(gridRect, gridCell, referencePoint, 
                new NonColliderFilter(this, gridRect, guaranteedCollisionFreeRadius));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BakeConnectedComponents(Grid2 grid) {
            // One fresh collection is passed as both the changed-cells list and the found-cells
            // list, and the property update covers the whole grid region.
            var scratchpad = new Collection<GridCellID>();
            UpdatePropertyID(
                grid,
                grid.Region,
                new SameConnectivityComponentFill(this),
                scratchpad,
                scratchpad,
                ConnectedComponents,
                ObstacleIDs,
                ref mMaxConnectedComponent
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BakeObstacleIDs(Grid2 grid) {
            var scratchpad = new Collection<GridCellID>();
            // Mirrors BakeConnectedComponents with the roles swapped: ObstacleIDs is updated while
            // ConnectedComponents is the converse property, and the obstacle counter advances.
            UpdatePropertyID(
                grid, 
                grid.Region, 
                new SameObstacleFill(this), 
                scratchpad, 
                scratchpad, 
                ObstacleIDs, 
                ConnectedComponents,
                ref mMaxObstacleID
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateConnectedComponents(Grid2 grid, SubGrid2 modifiedRegion,
            Collection<GridCellID> cellsThatChangedConnectedComponent,
            Collection<GridCellID> blockedCells) {
            // Classification runs first because UpdatePropertyID passes mBoundaryScanScratchpad on
            // to the flood, which removes flooded cells from it. Cells the fill rule rejects are
            // appended to the caller's blockedCells.
            FindCellsWithProperty(modifiedRegion, new SameConnectivityOrOccupiedFill(this), mBoundaryScanScratchpad, blockedCells);
            UpdatePropertyID(grid, modifiedRegion, new SameConnectivityComponentFill(this), 
                mBoundaryScanScratchpad,
                cellsThatChangedConnectedComponent, ConnectedComponents, ObstacleIDs, ref mMaxConnectedComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateObstacleID(Grid2 grid, SubGrid2 modifiedRegion,
            Collection<GridCellID> cellsThatChangedObstacleID,
            Collection<GridCellID> unblockedCells) {
            // Same two steps as UpdateConnectedComponents, using SolidConnectedFill over
            // GridConnectivity to classify cells and SameObstacleFill to flood.
            FindCellsWithProperty(modifiedRegion, new SolidConnectedFill(GridConnectivity), mBoundaryScanScratchpad, unblockedCells);
            UpdatePropertyID(grid, modifiedRegion, new SameObstacleFill(this),
                mBoundaryScanScratchpad, cellsThatChangedObstacleID, ObstacleIDs, ConnectedComponents, ref mMaxObstacleID);
        }

        /// <summary>
        /// Chooses one ID for the whole update: GetValidPropertyID over the found cells, which
        /// looks up neighbouring IDs in conversePropertyIDs and may advance maxPropertyID, or
        /// FirstID when no cells were found. The region update then floods with that ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdatePropertyID<TFillRule>(Grid2 grid, SubGrid2 modifiedRegion, TFillRule fillRule,
            Collection<GridCellID> cellsThatChangedPropertyID,
            Collection<GridCellID> foundCellsNotWithProperty,
            Grid2SparseProperty<ushort> updatedPropertyIDs,
            Grid2SparseProperty<ushort> conversePropertyIDs,
            ref ushort maxPropertyID)
            where TFillRule : IGridFillRule {
            // NOTE: expand triangles' == index will cause branching, as of right now
            // we're comparing apples to apples in pathfinding; but this can be separated if need be
            UpdateConnectedRegionPropertyID(grid, foundCellsNotWithProperty, fillRule, 
                // We move onto multiple find point flood fills with sub-partitioned IDs range.
                foundCellsNotWithProperty.Count > 0 ? 
                    GetValidPropertyID(foundCellsNotWithProperty, conversePropertyIDs, ref maxPropertyID) : 
                    Grid2SparseProperty<ushort>.FirstID,
                updatedPropertyIDs, conversePropertyIDs, mBoundaryScanScratchpad, cellsThatChangedPropertyID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateConnectedRegionPropertyID<TFillRule>(Grid2 grid, Collection<GridCellID> connectedCellsScratchpad,
            TFillRule fillRule,
            ushort newID,
            Grid2SparseProperty<ushort> updatedPropertyIDs,
            Grid2SparseProperty<ushort> conversePropertyIDs,
            SELRENEXHashSet<GridCellID> cellsWithPropertyScratchpad,
            Collection<GridCellID> cellsThatChangedPropertyID)
            where TFillRule : IGridFillRule {
            
            // Count is re-read on every pass and i only advances after the body, so cells appended
            // to the collection during the loop are visited as well.
            for (int i = 0; i < connectedCellsScratchpad.Count;) {
                var connectedCell = connectedCellsScratchpad[i];
                // Cells already carrying newID are skipped here, and FloodAndUpdatePropertyID
                // skips cells already in mFillScratchpad, so each region is flooded once.
                var floodedPreviously = updatedPropertyIDs.GetValueForCell(connectedCell) == newID;
                // We can have chains of the same connectivity in a island cell will be visited only when we
                // already iterated the chain's cell once, we are only concerned in a group operation per
                // chain therefore we can skip this cell when we already restored it's invalidated property.
                if (!floodedPreviously) {
                    // Multi find-point impl of flood-fill: when a component has more than a single island we can simply
                    // skip the islands of the component that were fully computed by their nearest neighbors texel.
                    FloodAndUpdatePropertyID(connectedCell, grid, fillRule,
                        newID, updatedPropertyIDs, conversePropertyIDs,
                        cellsWithPropertyScratchpad, cellsThatChangedPropertyID);
                }
                // We may modify the contents of this iterator during traversal, finding neighbouring cells
                // with the affected property must be added here (sorry).
                ++i;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FloodAndUpdatePropertyID<TFillRule>(GridCellID floodingCell, Grid2 grid, 
            TFillRule fillRule,
            ushort newID,
            Grid2SparseProperty<ushort> updatedPropertyIDs,
            Grid2SparseProperty<ushort> conversePropertyIDs,
            SELRENEXHashSet<GridCellID> cellsWithPropertyScratchpad,
            Collection<GridCellID> cellsThatChangedPropertyID)
            where TFillRule : IGridFillRule {
            
            // we already discovered, no need to flood again - saves computational time.
            if (mFillScratchpad.ContainsKey(floodingCell)) {
                return;
            }
            
            // The flood is keyed by the cell's ID in the converse property, so it spreads across
            // cells that share that converse ID under fillRule.
            var processingID = grid.GetPropertyIDForCell(floodingCell, conversePropertyIDs);
            foreach (var otherSeenCell in mFillScratchpad.DiscoverRegion(grid, floodingCell, processingID,
                conversePropertyIDs, fillRule)) {
                // Flooded cells leave the with-property set so later passes do not treat them as
                // unprocessed. Every flooded cell gets newID whether or not its value changes.
                if (cellsWithPropertyScratchpad.Contains(otherSeenCell)) { cellsWithPropertyScratchpad.Remove(otherSeenCell); }
                updatedPropertyIDs.SetValueForCell(otherSeenCell, newID);
                // We avoid this probing for cells that do not change ID, doubleing the performance of flood-fill
                // algorithms when the input state is mostly stable or unchanged.
                if (!cellsThatChangedPropertyID.Contains(otherSeenCell)) {
                    // The Contains check keeps the changed-cells list free of duplicates even when
                    // several floods reach the same cell.
                    cellsThatChangedPropertyID.Append(otherSeenCell);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvalidateIfNotTriangle(GridCellID cellID, Grid2SparseProperty<ushort> property) {
            // Fully open and fully solid cells get kInvalidID; cells split into triangles keep
            // their stored value.
            if (!IsCellATriangle(cellID)) { property.SetValueForCell(cellID, kInvalidID); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsCellATriangle(GridCellID cellID) {
            var connectivity = GridConnectivity[cellID];
            bool isTriangle = connectivity != GridCellTriangle.CompletelyOpen &&
                              connectivity != GridCellTriangle.CompletelySolid;
            return isTriangle;
        }

        /// <summary>
        /// Takes the first neighbour of the given cells, in breadth-first order, whose stored ID is
        /// not kInvalidID. If none is found, or the ID found is 0, it hands out maxPropertyID and
        /// increments the counter. Example: with no valid neighbour and maxPropertyID 5, it returns
        /// 5 and leaves 6.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort GetValidPropertyID(Collection<GridCellID> cells, Grid2SparseProperty<ushort> updatedPropertyIDs, ref ushort maxPropertyID) {
            ushort propertyID = default;
            foreach (var nearestCell in GridCellID.BreadthFirstCellEnumeration.GetAllNeighborsFromCells(cells)) {
                var storedID = updatedPropertyIDs.GetValueForCell(nearestCell);
                if (storedID != kInvalidID) {
                    propertyID = storedID;
                    break;
                }
            }

            // use the max id representing currently used ids to generate one at will
            if (default(ushort).Equals(propertyID)) {
                // The post-increment returns the old value; in an unchecked context a ushort
                // counter wraps from 65535 to 0.
                propertyID = maxPropertyID++;
            }

            return propertyID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FindCellsWithProperty<TFillRule>(SubGrid2 modifiedRegion, TFillRule fillRule,
            SELRENEXHashSet<GridCellID> foundCellsWithProperty,
            Collection<GridCellID> foundCellsNotWithProperty)
            where TFillRule : IGridFillRule {
            // Raster order over the modified region. Cells already in the set are skipped, cells
            // the rule accepts join the set, and the others are appended to the list and removed
            // from the set.
            foreach (var cell in GridCellID.RasterScanEnumeration.AllCellIDs(modifiedRegion)) {
                if (foundCellsWithProperty.Contains(cell)) {
                    continue;
                }
                if (fillRule.ShouldConsider(cell)) {
                    foundCellsWithProperty.Add(cell);
                }
                else {
                    foundCellsNotWithProperty.Add(cell);
                    foundCellsWithProperty.Remove(cell);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateSplitObstacles(
            Grid2 grid, 
			SubGrid2 modifiedRegion, 
			Collection<GridCellID> blockedCells, 
			Collection<GridCellID> cellsThatChangedObstacleID) {
            // Obstacles are split using SolidPropertyFill to grow each boundary and
            // SameObstacleFill to tell whether a cell already belongs to an obstacle.
            var fillRule = new SolidPropertyFill(GridConnectivity);
            var cellAlreadyObstacle = new SameObstacleFill(this);

            UpdateSplitPropertyID(grid, modifiedRegion, fillRule, cellAlreadyObstacle, blockedCells, 
                cellsThatChangedObstacleID, ObstacleIDs, ref mMaxObstacleID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateSplitConnectedComponents(
            Grid2 grid, 
            SubGrid2 modifiedRegion, 
            Collection<GridCellID> nonBlockedCells, 
            Collection<GridCellID> cellsThatChangedComponentID) {
            // Components are split the same way, with SolidOrOccupiedPropertyFill to grow
            // boundaries and SameConnectivityComponentFill as the membership rule.
            var fillRule = new SolidOrOccupiedPropertyFill(GridConnectivity);
            var cellAlreadyComponent = new SameConnectivityComponentFill(this);

            UpdateSplitPropertyID(grid, modifiedRegion, fillRule, cellAlreadyComponent, 
                nonBlockedCells, cellsThatChangedComponentID, ConnectedComponents, ref mMaxConnectedComponent);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSplitPropertyID<TEdgeFillRule, TPropertyFillRule>(
            Grid2 grid, 
            SubGrid2 modifiedRegion, 
            TEdgeFillRule propertyEdgeFillRule, 
            TPropertyFillRule propertyFillRule,
            Collection<GridCellID> cellsWithProperty,
            Collection<GridCellID> cellsThatChangedPropertyID, 
            Grid2SparseProperty<ushort> propertyToSplit, ref ushort maxPropertyID)
            where TEdgeFillRule : IGridFillRule
            where TPropertyFillRule : IGridFillRule {
            // A new list on every call despite its field-style prefix. It holds a copy of each
            // cell's boundary so GetValidPropertyID can search around it.
            var mForbiddenByFillRule = new Collection<GridCellID>();
            // 0 means no split ID has been chosen yet. The first processed cell sets it, and later
            // cells whose ID differs are forced to it.
            ushort splitPropertyID = default;
            foreach (var cellID in cellsWithProperty) {
                // Cells whose boundary cannot be grown under the edge rule are skipped and keep
                // their stored ID.
                if (!cellID.InflateBoundary(grid, mBoundaryScanScratchpad, propertyEdgeFillRule)) {
                    continue;
                }
                mForbiddenByFillRule.Append(mBoundaryScanScratchpad);
                // Both flags start true and are ANDed across the boundary, so an empty boundary
                // leaves both true. cellAlreadyProperty depends only on cellID, so for a non-empty
                // boundary it equals the rule's verdict on the cell itself.
                var cellBoundaryAlreadyPropertyOf = true;
                var cellAlreadyProperty = true;
                foreach (var suspect in mBoundaryScanScratchpad) {
                    // Avoid updating cells that will never be reachable within a valid input arrangement without 
                    // fatally invalidating a obstacle/nav-mesh component. When some boundary of the cell
                    // is not blocked or obstacle/nav-mesh component then they must share the same id as well
                    cellBoundaryAlreadyPropertyOf &= !propertyFillRule.ShouldConsider(suspect);
                    // update the cell obstacle the same from what it already was, this enables parts of
                    // the obstacle that are not affected by the diagonal change to remain the same as
                    // they were before when possible.
                    cellAlreadyProperty &= propertyFillRule.ShouldConsider(cellID);
                }

                // We enable this cell to match the obstacle id of neighbors when: it would never be considered part
                // of the property otherwise because it is surrounded by blockers/solids or a previously
                // existing component.
                var isBlockerOnlyBoundary = cellBoundaryAlreadyPropertyOf && cellAlreadyProperty;
                // Do not enable the skip if we haven't split the obstacle at all, it is possible for a blocker/solid
                // to be part of the boundary of a orientation-agnostic obstacle, meaning that it would always be
                // _sort-of_ encapsulated by the obstacle itself (if processed before)
                var hasSplitObstacle = splitPropertyID != default;
                // Skipped cells clear both scratch collections so the next cell starts with an
                // empty boundary.
                if (isBlockerOnlyBoundary && hasSplitObstacle) {
                    mBoundaryScanScratchpad.Clear();
                    mForbiddenByFillRule.Clear();
                    continue;
                }
                
                // Grows the boundary across cells outside modifiedRegion and records the newly
                // reached ones in mConnectedCellsScratchpad.
                InflateBoundary(mBoundaryScanScratchpad, grid, modifiedRegion, propertyEdgeFillRule, 
                    propertyFillRule, mConnectedCellsScratchpad);
                // The cell's current value is the default result, and it is kept when nothing
                // below replaces it.
                var updateID = propertyToSplit[cellID];
                // With no outside connections, the ID is replaced only for a cell enclosed by
                // blockers, through a neighbour search or a fresh ID.
                if (mConnectedCellsScratchpad.Count == 0) {
                    if (isBlockerOnlyBoundary) {
                        updateID = GetValidPropertyID(mForbiddenByFillRule, propertyToSplit, ref maxPropertyID);
                    }
                }
                else {
                    // When every reached outside cell is kInvalidID, an ID is sought around the
                    // forbidden boundary; otherwise the first reached ID is adopted.
                    bool allInvalidID = true;
                    foreach (var connectedCell in mConnectedCellsScratchpad) {
                        if (propertyToSplit[connectedCell] != kInvalidID) { allInvalidID = false; break; }
                    }
                    if (allInvalidID) {
                        updateID = GetValidPropertyID(mForbiddenByFillRule, propertyToSplit, ref maxPropertyID);
                    }
                    else {
                        // Resetting splitPropertyID here makes the next step adopt the neighbour's
                        // ID as the split ID.
                        updateID = splitPropertyID = default;
                        foreach (var connectedCell in mConnectedCellsScratchpad) {
                            var currentID = propertyToSplit[connectedCell];
                            // Starting from 0, this takes the first reached ID that is neither
                            // kInvalidID nor 0. Example: reached IDs kInvalidID, 3, 5 give 3; if
                            // none qualifies, updateID stays 0.
                            if (currentID != kInvalidID && currentID != updateID) { updateID = currentID; break; }
                        }
                    }
                }
                // ugly hack, when we never reuse the same id for splits then on
                // touching diagonal edges we need to invalidate the obstacle id
                splitPropertyID = splitPropertyID == default ? updateID : splitPropertyID;
                // When the cell's ID differs from the chosen split ID, its fully open or solid
                // edge neighbours are invalidated and the cell is recorded as changed. Example:
                // split 7 and update 9 give the cell 7.
                if (splitPropertyID != updateID) {
                    // Just to make sure data on the grid properties isn't left invalid by flooding
                    // every cell side-by-side at the edge ID. Produces a proper grid region after splinter.
                    foreach (var side in cellID.EdgeNeighbors) {
                        InvalidateIfNotTriangle(side, propertyToSplit);
                    }
                    updateID = splitPropertyID;
                    cellsThatChangedPropertyID.Append(cellID);
                }
                // The three scratch collections are cleared before the write so the next cell
                // starts empty. The write happens for every cell not skipped, even when the ID is
                // unchanged.
                mBoundaryScanScratchpad.Clear();
                mConnectedCellsScratchpad.Clear();
                mForbiddenByFillRule.Clear();
                propertyToSplit.SetValueForCell(cellID, updateID);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InflateBoundary<TEdgeFillRule, TPropertyFillRule>(
            SELRENEXHashSet<GridCellID> boundaryCells, 
            Grid2 grid, 
            SubGrid2 modifiedRegion,
            TEdgeFillRule propertyEdgeFillRule,
            TPropertyFillRule propertyFillRule,
            Collection<GridCellID> connectedBoundaryCells
        ) 
            where TEdgeFillRule : IGridFillRule 
            where TPropertyFillRule : IGridFillRule {
            // A fresh flood object per call; only neighbours outside modifiedRegion are
            // flood-tested.
            var triangleFlood = new GridTriangleFloodFill();
            foreach (var ownedCell in boundaryCells) {
                foreach (var edgeNeighbor in ownedCell.EdgeNeighbors) {
                    // relies on modification of iterated collection to expand single cells
                    if (!modifiedRegion.ContainsCell(edgeNeighbor)) {
                        // resultID starts at 0. The callback sets it to propertyFillRule.ID when a
                        // visited neighbour qualifies and otherwise keeps the last value; its
                        // return value goes back to Process.
                        var resultID = default(ushort);
                        triangleFlood.Process(edgeNeighbor, PropertyFillRule<TEdgeFillRule>.Default,
                            output: (neighbor, edge, previousEdge) => {
                                resultID = propertyFillRule.ShouldConsider(neighbor) ? propertyFillRule.ID : resultID;
                                return resultID != kInvalidID;
                            });
                        // Add returns false for a cell already in the set, so each cell is
                        // appended to connectedBoundaryCells at most once.
                        if (resultID != kInvalidID && boundaryCells.Add(edgeNeighbor)) {
                            connectedBoundaryCells.Append(edgeNeighbor);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GridCellID Peek(SELRENEXHashSet<GridCellID> hashSet) {
            // Returns the first element in the set's enumeration order, or default(GridCellID) for
            // an empty set.
            GridCellID id = default;
            foreach (var current in hashSet) {
	            id = current;
                break;
            }
            return id;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled out unless the
        /// symbol is defined where they are made.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_PATHFINDING_CHECK_CONSISTENT_DATA")]
        public void AssertConsistentObstacleData(Grid2 grid) {
            AssertConsistentPropertyData(grid, ObstacleIDs, GridCellTriangle.GridTriangleID.Solid, "obstacle");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_PATHFINDING_CHECK_CONSISTENT_DATA")]
        public void AssertConsistentComponentData(Grid2 grid) {
            AssertConsistentPropertyData(grid, ConnectedComponents, GridCellTriangle.GridTriangleID.Open, "connectivity");
        }

        [Conditional("FEATURE_DEBUG_PATHFINDING_CHECK_CONSISTENT_DATA")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssertConsistentPropertyData(Grid2 grid, Grid2SparseProperty<ushort> property, GridCellTriangle.GridTriangleID invalidTriangle, string propertyName) {
            // Collects, for each property ID, the set of differing IDs met next to it.
            var propertyRenames = new DefaultDict<int, SELRENEXHashSet<int>>(() => new SELRENEXHashSet<int>());
            var propertyAreaRule = new FlaggedCellPropertyFill(PathfindingGridGenerator.Field.kNone, 0, GridConnectivity);
            var floodFill = new GridTriangleFloodFill();
            Collection<GridCellID> triangles = new Collection<GridCellID>();
            bool CheckTriangle(GridCellID cell) { triangles.Append(cell); return true; }
            foreach (var cellID in GridCellID.RasterScanEnumeration.AllCellIDs(grid.Region)) {
                var obstacleID = property.GetValueForCell(cellID);
                // obstacles may not cross cell boundaries
                int cornerHits = 0;
                var suspicious = false;
                // Counts the corner neighbours that lie in the grid; the cell is marked suspicious
                // when any of them holds a different ID.
                foreach (var cornerNeighbor in cellID.CornerNeighbors) {
                    if (!grid.ContainsCell(cornerNeighbor)) { continue; }
                    ++cornerHits;
                    var neighborID = property.GetValueForCell(cornerNeighbor);
                    if (neighborID != obstacleID) {
                        suspicious = true;
                    }
                }
                suspicious = suspicious && cornerHits != 0;
                ushort currentProperty = default;
                if (suspicious) {
                    foreach (var cellPointingNeighbor in cellID.Neighbors) {
                        if (!grid.ContainsCell(cellPointingNeighbor)) { continue; }
                        var val = GridConnectivity[cellPointingNeighbor];
                        bool IsInvalidTriangle(GridTriangleShape.GridTriangleIndex shape, GridCellID cell) {
                            return GridCellTriangle.GetTriangleID(cell, shape) == invalidTriangle;
                        }
                        // switch triangle index to access concrete triangle 
                        switch (GridTriangleShape.ResolveTriangle(cellID, cellPointingNeighbor, cellPointingNeighbor.Orientation)) {
                            // The centre arc triangle is not checked.
                            case GridTriangleShape.GridTriangleIndex.ARC_TRIANGLE_CENTER: break;
                            case GridTriangleShape.GridTriangleIndex.BRIDGE_TRIANGLE_CENTER:
                            // The bridge-centre and north cases share one body: the triangle
                            // toward the neighbour's north offset is resolved and compared with
                            // invalidTriangle.
                            case GridTriangleShape.GridTriangleIndex.NORTH_TRIANGLE: {
                                    var shape = GridTriangleShape.ResolveTriangle(cellID, cellPointingNeighbor.Orientation.OffsetNorth(cellPointingNeighbor.Vertex), cellPointingNeighbor.Orientation);
                                    var triangleIsInvalid = IsInvalidTriangle(shape, cellPointingNeighbor);
                                    if (triangleIsInvalid == suspicious && currentProperty != default && currentProperty != property.GetValueForCell(cellPointingNeighbor)) {
                                        propertyRenames[currentProperty].Add(property.GetValueForCell(cellPointingNeighbor));
                                    }
                                    break;
                                }
                            case GridTriangleShape.GridTriangleIndex.SIDE_BRIDGE_TRIANGLE: {
                                    var shape = GridTriangleShape.ResolveTriangle(cellID, cellPointingNeighbor.Orientation.OffsetNorth(cellPointingNeighbor.Vertex), cellPointingNeighbor.Orientation);
                                    var triangleIsInvalid = IsInvalidTriangle(shape, cellPointingNeighbor);
                                    if (triangleIsInvalid == suspicious && currentProperty != default && currentProperty != property.GetValueForCell(cellPointingNeighbor)) {
                                        propertyRenames[currentProperty].Add(property.GetValueForCell(cellPointingNeighbor));
                                    }
                                    break;
                                }
                        }
                    }
                }
                // For each suspicious cell the triangle list is cleared and a flood from the cell
                // collects every visited cell through CheckTriangle, which accepts all of them.
                if (suspicious && cornerHits != 0) {
                    triangles.Clear();
                    floodFill.Process(cellID, 
                        propertyAreaRule,
                        output: CheckTriangle);
                }
            }
        }
    }
}

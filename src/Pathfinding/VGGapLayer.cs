/*
 * Stores gaps and indexes each one three ways: a list of adjacent-gap records per generating node,
 * the smallest-radius gap per node, and a spatial grid for segment and box lookups. AddGap writes
 * to all three indexes, and the query methods read from them. The node-keyed queries use the
 * dictionary indexer, so a node must have had at least one AddGap before it is queried.
 * mGapAccumulator is scratch space that the node queries fill and then empty again. Clear returns
 * the per-node collections to a pool and empties every index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

namespace Carbon.Core.Pathfinding
{
    /// <summary>
    /// Pathing graph that employs a gap-based approach: rather than attempt to connect open cells to each other
    /// the connector edges of this graph consist of a line segment through the midpoints of adjacent cells.
    ///
    /// Since this graph aims to have edges with gaps wide enough to accomodate heteroegenous size of motion
    /// agents, this graph style is particularly suitable for navigating through difficult tight spots on maps
    /// such as cracks, high ceilings and tight hallways.
    /// </summary>
	public sealed class VGGapLayer
	{
        /// <summary>
        /// Default size of buckets for dictionaries mapping from nodes to gaps adjacent to them.
        /// </summary>
        private const int kGapBucketCapacity  = 6;
        /// <summary>
        /// Maximum number of nodes we expect to have adjacent gaps. Used to initialize object pools in advance
        /// with enough capacity to prevent from having to resize during bakes.
        /// </summary>
        private const int kMaxExpectedNodesWithGaps = 512;
        /// <summary>
        /// <see cref="kMaxExpectedNodesWithGaps"/>
        /// </summary>
        private const int kGapDataGrowthAmmount = 32;
        /// <summary>
        /// Sizes both the scratch accumulator and the spatial grid.
        /// </summary>
        private const int kMaxExpectedGaps = 512;

        /// <summary>
        /// Shared scratch set for IsNodeConeTraversable and CornerContainsGapSmallerThan. Each fill
        /// is followed by a Clear, so the set is empty between calls, and being a set it holds each
        /// segment only once.
        /// </summary>
        private readonly SELRENEXHashSet<Segment2> mGapAccumulator = new SELRENEXHashSet<Segment2>(kMaxExpectedGaps, 1);
        private readonly System.Collections.Generic.Dictionary<VGNode, Collection<VGNodeAdjacentGapData>> mNodeToGaps = new Dictionary<VGNode, Collection<VGNodeAdjacentGapData>>(kMaxExpectedNodesWithGaps);
        /// <summary>
        /// Holds the smallest-radius gap seen so far for each node; it starts at VGGap.Max when the
        /// node is first added.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<VGNode, VGGap> mNodeToMinGap = new Dictionary<VGNode, VGGap>(kMaxExpectedNodesWithGaps);
        private readonly SpatialGrid<VGGap> mGapPartition = new SpatialGrid<VGGap>(new Vector2(16, 16), kMaxExpectedGaps);

        /// <summary>
        /// The pool's callback clears any collection handed back to it, so buckets from Clear come
        /// back empty.
        /// </summary>
        private readonly StackPool<Collection<VGNodeAdjacentGapData>> mGapDataPool = new StackPool<Collection<VGNodeAdjacentGapData>>(kGapDataGrowthAmmount, collection => collection.Clear());

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Collection<VGNodeAdjacentGapData> CreateGapDataCollection() {
            // Pooled collection, grown to hold at least kGapBucketCapacity records.
            var collection = mGapDataPool.Take();
            collection.EnsureCapacity(kGapBucketCapacity);
            return collection;
        }

        #region Query API
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddGap(VGGap gap, VGNode generatingNode) {
            // The record's constructor works out the direction from the generating node toward the
            // gap's other end.
            var data = new VGNodeAdjacentGapData(gap, generatingNode);
            var adjacentGapData = GetOrCreateAdjacentGapDataCollection(generatingNode);
            adjacentGapData.Add(data);
            // Indexing is safe here because GetOrCreate has already seeded the node with
            // VGGap.Max. The comparison is strict, so when two radii are equal the earlier gap
            // stays the minimum.
            var currentMin = mNodeToMinGap[generatingNode];
            if (data.GapRadius < currentMin.Radius) {
                mNodeToMinGap[generatingNode] = gap;
            }
            // Added to the spatial grid, which is what the segment and box queries read.
            mGapPartition.Add(gap);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Collection<VGNodeAdjacentGapData> GetOrCreateAdjacentGapDataCollection(VGNode generatingNode) {
            if (!mNodeToGaps.TryGetValue(generatingNode, out var adjacentGapData)) {
                adjacentGapData = CreateGapDataCollection();
                mNodeToGaps[generatingNode] = adjacentGapData;
                // Seeding with VGGap.Max lets the first real gap replace it in AddGap.
                mNodeToMinGap[generatingNode] = VGGap.Max;
            }
            return adjacentGapData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNodeConeTraversable(VGNode node, InfiniteCone2 cone, Real neededPathRadius, out Segment2 blockingSegment) {
            // Throws KeyNotFoundException for a node that never had a gap. If the node's smallest
            // gap is already wide enough, the cone is traversable before any edge is checked.
            var minGapRadius = mNodeToMinGap[node].Radius;
            var isTraversable = minGapRadius >= neededPathRadius;
            blockingSegment = Segment2.Zero;
            // barriers adjacent to the node are exempt of checks, otherwise we might reject larger agents which point
            // inside the arc terminated by the node barrier.
            foreach (var segment in cone.StraightLineEdges) {
                if (segment.Includes(node.Value)) { continue; }
                // An edge whose Distance is Real.MaxValue is consumed without any gap lookup.
                bool consumeSegment = segment.Distance == Real.MaxValue;
                // When certain conditions are met, certain segments are ignored in this check.
                if (!isTraversable && !consumeSegment) {
                    // Runs only while the cone is not yet traversable. It takes the smallest
                    // distance to the edge's arm and apex over every gap the edge crosses; when no
                    // gap is crossed the value stays MaxValue and the edge is kept.
                    var pathRadius = Real.MaxValue;
                    mGapPartition.TryQuerySegment(segment, mGapAccumulator);
                    foreach (var intersection in mGapAccumulator) {
                        pathRadius = Real.Min(
                            pathRadius, intersection.GetMinimumShortestDistanceBetween(segment.OuterSegment.Arm1, segment.OuterSegment.Apex)
                        );
                    }
                    mGapAccumulator.Clear();
                    if (pathRadius < neededPathRadius) {
                        consumeSegment = true;
                    }
                }
                if (consumeSegment) {
                    // Narrows the cone up to this edge, and blockingSegment receives the edge that
                    // was last consumed. The foreach keeps walking the edge array of the cone it
                    // began with; the reassigned cone is read only for its edge count and base
                    // angles.
                    cone = cone.ConsumeTillSegment(segment, out blockingSegment);
                    // Max division is a division operation that allows infinity as valid arguments, defaults to Max.
                    if (cone.StraightLineEdges.Length == 0) { return false; }
                    // For finite values, the node's smallest radius is divided by TAU and then
                    // multiplied by each remaining base angle. For example, a radius equal to TAU
                    // with base angles 2 and 3 gives 1 × 2 × 3 = 6.
                    minGapRadius = mNodeToMinGap[node].Radius.MaxCoverDivision(Real.TAU);
                    foreach (var s in cone.StraightLineEdges) {
                        minGapRadius = minGapRadius.MaxCoverMultiplication(s.OuterSegment.BaseAngle);
                    }
                    isTraversable = minGapRadius >= neededPathRadius;
                    // we don't expect cones with more than 2 unconsumed arms under intended game states.
                    if (cone.StraightLineEdges.Length > 2) { break; }
                }
            }
            // Returns the traversal result last computed, either after all edges are seen or on
            // the early break.
            return isTraversable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CornerContainsGapSmallerThan(VGNode node, Real neededPathRadius, out Segment2 segment) {
            // Throws for a node without gaps. Adjacent gaps are checked in the order they were
            // added.
            var gapDataCollection = mNodeToGaps[node];
            segment = Segment2.Zero;
            foreach (var adjacentGap in gapDataCollection) {
                var p1 = adjacentGap.OtherEndPointOrientation;
                var p2 = p1.Rotate(Orientation2.Go180);
                // Queries the partition, using the exclusive variant, along a segment between the
                // A values of the direction to the other end and of that direction turned 180
                // degrees, each scaled by four.
                mGapPartition.TryQuerySegmentExclusive(new Segment2(p1.A * Real.Four, p2.A * Real.Four), mGapAccumulator);
                var foundSmaller = false;
                foreach (var gap in mGapAccumulator) {
                    if (gap.Radius < neededPathRadius) {
                        foundSmaller = true;
                        // The first gap that is too narrow ends the search, and segment is derived
                        // by offsetting that gap's orientation at the node's position.
                        segment = gap.Orientation.OffsetCounterClockwise(node.Position, false);
                        break;
                    }
                }
                // Cleared before the early return too, so the shared accumulator is always left
                // empty.
                mGapAccumulator.Clear();
                if (foundSmaller) { return true; }
            }
            return false;
        }
        #endregion
        #region Gap Queries
        /// <summary>
        /// Owned by the caller, so QueryTightestGapRadius does not touch the layer's own
        /// accumulator.
        /// </summary>
        public sealed class GapQueryScratchpad
        {
            public readonly Collection<VGGap> GapsFound = new Collection<VGGap>();
            public readonly SELRENEXHashSet<Segment2> GapCondenser = new SELRENEXHashSet<Segment2>();

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Reset() {
                GapsFound.Clear();
                GapCondenser.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool QueryTightestGapRadius(Segment2 querySegment, GapQueryScratchpad scratchpad, out VGGap tightestGap) {
            var minGapRadius = Real.MaxValue;
            tightestGap = VGGap.Max;
            mGapPartition.TryQuerySegment(querySegment, scratchpad.GapsFound);
            foreach (var gap in scratchpad.GapsFound) {
                // The radius is measured at the point where the gap meets the query segment. The
                // strict comparison keeps the first gap found when two radii are equal.
                var gapSegment = gap.GetGapIntersection(querySegment, out _);
                var radius = gap.Orientation.Orientation.At(gapSegment).RadiusToSegment(querySegment);
                if (radius < minGapRadius) {
                    minGapRadius = radius;
                    tightestGap = gap;
                }
            }
            // False when no gap was found; tightestGap then stays VGGap.Max.
            return minGapRadius != Real.MaxValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherGapsInCell(Collection<VGGap> gapsFound, GridCellID cell) {
            // The query box runs from the north-west to the south-east offset of the cell's
            // vertex.
            var min = cell.Orientation.OffsetNorthWest(cell.Vertex);
            var max = cell.Orientation.OffsetSouthEast(cell.Vertex);
            mGapPartition.TryQueryBox(min, max, gapsFound);
        }
        #endregion
        #region Cleanup API
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear() {
            // Buckets go back to the pool before the dictionary is cleared, so none of them is
            // lost.
            foreach (var bucket in mNodeToGaps.Values) { mGapDataPool.Return(bucket); }
            mNodeToGaps.Clear();
            mNodeToMinGap.Clear();
            mGapPartition.Clear();
            mGapAccumulator.Clear();
            // Debug-only checks that the pool and both dictionaries are now empty.
            mGapDataPool.AssertIsClear();
            AssertIsClear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public void AssertIsClear() {
            if (mNodeToGaps.Count > 0 || mNodeToMinGap.Count > 0) {
                throw new Exception("Expected VGGapLayer to be cleared before destruction or use.");
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum() {
            // Mixes only the counts, by multiplying by 397 and XORing. For counts 2, 2, 3 and 0
            // this gives 792, then 314427, then 124827519, so two layers with equal counts but
            // different gaps have the same checksum.
            int checksum = mNodeToGaps.Count;
            checksum = (checksum * 397) ^ mNodeToMinGap.Count;
            checksum = (checksum * 397) ^ mGapPartition.Count;
            checksum = (checksum * 397) ^ mGapAccumulator.Count;
            return checksum;
        }

        /// <summary>
        /// One gap as seen from one of its end nodes: the gap, plus the direction toward its other
        /// end.
        /// </summary>
        private struct VGNodeAdjacentGapData
		{
            public readonly VGGap Gap;
            public Orientation2 OtherEndPointOrientation;
            public Real GapRadius {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return Gap.Radius; }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public VGNodeAdjacentGapData(VGGap gap, VGNode generatingNode) {
                AssertNodeMatchesEndPoint(gap, generatingNode);
                Gap = gap;
                // When the generating node is EndPoints[0], it looks toward EndPoints[1];
                // otherwise it looks toward EndPoints[0].
                OtherEndPointOrientation = gap.Segment.EndPoints[0] == generatingNode
                    ? generatingNode.Position.LookAt(gap.Segment.EndPoints[1].Position)
                    : generatingNode.Position.LookAt(gap.Segment.EndPoints[0].Position);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            [Conditional("DEBUG")]
            private static void AssertNodeMatchesEndPoint(VGGap gap, VGNode node) {
	            var segEndPoint1 = gap.Source;
	            var segEndPoint2 = gap.Destination;
	            // Debug-only check that the node lies at the position of the gap's Source or
	            // Destination.
	            if (!node.Position.SamePosition(segEndPoint1.Position) && !node.Position.SamePosition(segEndPoint2.Position)) {
		            throw new Exception($"No segment end point found conincident with {node}");
	            }
            }
        }
    }
}

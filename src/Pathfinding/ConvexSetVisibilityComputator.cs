using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Algorithms;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    /// <summary>
    /// A visibility computator employing a optimized probe structure that determines mutually
    /// exclusive convex realms and iterates through them to determine visibility.
    ///
    /// It is highly optimized to avoid massive amounts of repeated computation by partitioning
    /// the search space and allowing for early outs in between iteration and when shadows are
    /// completely encapsulated by other shadows.
    ///
    /// In the ideal scenario each subsequent shadow project shall partition the search space
    /// thus resulting in multiple regions that are explored independently.
    /// </summary>
    public sealed class ConvexSetVisibilityComputator
    {
        #region Visibility Max Region Shadows (Manual Memory)
        private readonly int kShadowPoolGrowth = (int)FastMath.RoundToPowerOf2Ceil((ushort)128);
        private readonly System.Collections.Generic.Stack<DualPolygon> mShadowRegionPool;
        public readonly Collection<DualPolygon> ShadowRegions;
        #endregion

        /// <summary>
        /// Initial capacity of obstacle sets.
        /// </summary>
        public readonly SELRENEXHashSet<ushort> VisibleObstacles = new SELRENEXHashSet<ushort>(200);
        /// <summary>
        /// Initial capacity of known obstacle shadows.
        /// </summary>
        public readonly SELRENEXHashSet<ushort> BlockedObstacles = new SELRENEXHashSet<ushort>(128);
        /// <summary>
        /// Initial capacity of intersection obstacle sets.
        /// </summary>
        public readonly SELRENEXHashSet<ushort> Overlapping = new SELRENEXHashSet<ushort>(56);
        /// <summary>
        /// Initial capacity of known visibility pairs.
        /// </summary>
        public readonly SELRENEXHashSet<SortedPair<ushort>> VisiblePairs = new SELRENEXHashSet<SortedPair<ushort>>(420);
        /// <summary>
        /// Initial capacity of known visibility of pair shadows.
        /// </summary>
        public readonly Dictionary<SortedPair<ushort>, bool> KnownCombinedShadows = new Dictionary<SortedPair<ushort>, bool>(356);
        /// <summary>
        /// The first visited set: initial capacity is our optimal expected obstacles on a arena.
        /// That means that in a worst case scenario the entire arena is visible by the source.
        /// </summary>
        public readonly Collection<ushort> VisibleIterator = new Collection<ushort>(200);

        #region Common Tangent Algorithm Arenas
        private const int kExpectedTangents = 4;
        public readonly CommonTangentsScratchpad CommonTangentsScratchpad = new CommonTangentsScratchpad(kExpectedTangents);
        #endregion

        public ConvexSetVisibilityComputator() {
	        mShadowRegionPool = new Stack<DualPolygon>(128);
	        ShadowRegions = new Collection<DualPolygon>(128);
            CommonTangentsScratchpad = new CommonTangentsScratchpad(4);
            VisibleIterator = new Collection<ushort>(128);
            // populate the object pool cache
            for (uint i = 0; i < 128; ++i) { mShadowRegionPool.Push(new DualPolygon()); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ObstacleIsExplored(ushort obstacleID) {
            return BlockedObstacles.Contains(obstacleID) || VisibleObstacles.Contains(obstacleID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ObstacleIsObscured(ConvexPolygon obstacle) {
            // skip obstacle entirely if some shadow fully encapsulates it
            for (var k = 0; k < ShadowRegions.Count; ++k) {
                if (ShadowRegions[k].Includes(obstacle)) { return true; }
            }
            return false;
        }

        // VISIBILITY COMPUTATION STATE MANAGEMENT
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear() {
            VisibleIterator.Clear();
            // clear shadows from last iteration
            for (var i = 0; i < ShadowRegions.Count; ++i) {
	            var shadowRegion = ShadowRegions[i];
	            for	(var j = 0; j < shadowRegion.Count; ++j) {
		            shadowRegion[j].Clear();
	            }
	            shadowRegion.Clear();
	            mShadowRegionPool.Push(shadowRegion);
            }
            ShadowRegions.Clear();
            VisibleObstacles.Clear();
            BlockedObstacles.Clear();
            VisiblePairs.Clear();
            Overlapping.Clear();
            KnownCombinedShadows.Clear();
            CommonTangentsScratchpad.Clear();
        }

        // SHADOW IMPLEMENTATION
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckThroughVisibilityIsBlocked(ConvexPolygon queryPolygon,
            ConvexPolygon potentialBlocker1,
            ConvexPolygon potentialBlocker2,
            CommonTangentsScratchpad commonTangentsScratchpad) {
            bool isBlocked = false;
            ConvexPolygon.FindCommonTangents(queryPolygon, potentialBlocker1, commonTangentsScratchpad);
            int b1Min = commonTangentsScratchpad.MinPoint1Index, b1Pot = commonTangentsScratchpad.PotentialPoint1Index;
            int q1Min = commonTangentsScratchpad.MinPoint2Index, q1Pot = commonTangentsScratchpad.PotentialPoint2Index;
            ConvexPolygon.FindCommonTangents(queryPolygon, potentialBlocker2, commonTangentsScratchpad);
            int b2Min = commonTangentsScratchpad.MinPoint1Index, b2Pot = commonTangentsScratchpad.PotentialPoint1Index;
            int q2Min = commonTangentsScratchpad.MinPoint2Index, q2Pot = commonTangentsScratchpad.PotentialPoint2Index;
            var weldPoints = new Vector2[4];
            int qtCount = queryPolygon.Count;
            weldPoints[0] = queryPolygon.Get(q1Pot > q1Min ? q1Pot : q1Pot - qtCount);
            weldPoints[1] = queryPolygon.Get(q2Pot < q2Min ? q2Pot : q2Pot - qtCount);
            weldPoints[2] = potentialBlocker1.Get(b1Pot < b1Min ? b1Min : b1Pot);
            weldPoints[3] = potentialBlocker2.Get(b2Pot < b2Min ? b2Min : b2Pot);
            if (ConvexPolygon.BuildSegment(DualSortingFunction.SortClockwise, weldPoints[0], weldPoints[1],
                    weldPoints[2], out ConvexPolygon shadowPotential, dontCheck: true)
                && ConvexPolygon.BuildSegment(DualSortingFunction.SortClockwise, weldPoints[0], weldPoints[1],
                    weldPoints[3], out ConvexPolygon shadowMax, dontCheck: true)) {
                var shadowPolygon = new DualPolygon(shadowPotential, shadowMax);
                isBlocked = shadowPolygon.Intersect(DualSortingFunction.SortClockwise, potentialBlocker2).Count > 0;
            }
            return isBlocked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterVisiblePolygon(ConvexPolygon queryPolygon,
            ushort visiblePolygonID,
            ConvexPolygon visiblePolygon,
            int queryTangentIndex1, int queryTangentIndex2,
            int visibleTangentIndex1, int visibleTangentIndex2) {
            VisibleObstacles.Add(visiblePolygonID);
            VisibleIterator.Append(visiblePolygonID);
            GenerateShadowRegion(queryPolygon, visiblePolygon, queryTangentIndex1, queryTangentIndex2,
                visibleTangentIndex1, visibleTangentIndex2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateShadowRegion(ConvexPolygon queryPolygon,
            ConvexPolygon shadowCaster,
            int queryTangentIndex1,
            int queryTangentIndex2,
            int shadowTangentIndex1,
            int shadowTangentIndex2) {
	        if (mShadowRegionPool.Count == 0) {
		        GrowShadowPool();
	        }
			var visibilityShadow = mShadowRegionPool.Pop();
            if (!ConvexPolygon.BuildSegment(DualSortingFunction.SortClockwise,
                queryPolygon[queryTangentIndex1], queryPolygon[queryTangentIndex2],
                shadowCaster[shadowTangentIndex1], out ConvexPolygon shadowPotential)) {
                throw new Exception("Invalid arg: found NULL polygons when building shadows");
            }
            if (!ConvexPolygon.BuildSegment(DualSortingFunction.SortClockwise,
                queryPolygon[queryTangentIndex1], queryPolygon[queryTangentIndex2],
                shadowCaster[shadowTangentIndex2], out ConvexPolygon shadowMax)) {
                throw new Exception("Invalid arg: found NULL polygons when building shadows");
            }
            visibilityShadow.SetPair(shadowPotential, shadowMax);
            ShadowRegions.Append(visibilityShadow);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GrowShadowPool() {
	        for (int i = 0;
	             i < kShadowPoolGrowth;
	             ++i) {
		        mShadowRegionPool.Push(new DualPolygon());
	        }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public void AssertIsClear() {
            bool isEmpty = VisibleIterator.Count == 0
                           && BlockedObstacles.Count == 0
                           && VisibleObstacles.Count == 0
                           && Overlapping.Count == 0
                           && ShadowRegions.Count == 0
                           && VisiblePairs.Count == 0
                           && KnownCombinedShadows.Count == 0;
            if (!isEmpty) { throw new Exception("Expected _visibility graph computator container to be empty at registry start."); }
        }
    }
}

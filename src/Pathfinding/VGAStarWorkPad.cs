/*
 * Holds the state of one A* search over a visibility graph and the pools it draws from.
 * SetupWorkPad sizes the heap, collections and node pool from the graph, tearing down any earlier
 * setup first. During a search, nodes and edges are taken from the pool and listed, the open heap
 * orders them, and obstacles, raycast blockers, shadows and the best fallback node are tracked.
 * Reset returns pooled nodes and edges, clears per-search state and bumps Version, and IsReset
 * confirms the result; TeardownWorkPad, also reached through ShutDown, releases everything. The
 * expected order is SetupWorkPad, then searches separated by Reset, then TeardownWorkPad.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public sealed partial class VGAStarWorkPad
    {
        #region Members

        /// <summary>
        /// Counts resets: every Reset adds one, and in the default unchecked context it wraps to
        /// zero after UInt32.MaxValue.
        /// </summary>
        private UInt32 mVersion;

        public UInt32 Version
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mVersion; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mVersion = value; }
        }

        public Collection<VGPathNode> AllNodes;
        public Collection<VGPathEdge> AllEdges;

        /// <summary>
        /// Ordered by PathNodeHeapComparer; its level count comes from GetHeapLevels at setup.
        /// </summary>
        public DAryHeap<VGPathNodeHeapHandle> OpenNodes;

        public SELRENEXHashSet<ushort> KnownRaycastBlockers;
        /// <summary>
        /// Filled by PopulateObstacleMap, which groups AllNodes by generating obstacle and needs
        /// the map empty beforehand.
        /// </summary>
        public Dictionary<ushort, Collection<VGPathNode>> ObstacleToNodeMap;
        public Collection<NeighbourData> NeighbourAccumulator;
        public VGGapLayer.GapQueryScratchpad GapQueryScratchpad;

        /// <summary>
        /// Best node reached so far when a gap was too narrow; a null FallbackNode means there is
        /// none.
        /// </summary>
        private PathFallbackData mFallbackData;
        private Dictionary<VGNode, VGPathNode> mNodeMapHelper;
        private VGPathfindPool mNodePool;
        private PathRequest mPathRequest;
        private VGAStarShadowTracker mShadowTracker;

        /// <summary>
        /// Set once by the static constructor and used as the floor for node-based sizing in
        /// SetupWorkPad.
        /// </summary>
        private static readonly int kMinObstaclesExpected;

        /// <summary>
        /// Reads only FallbackNode, so the gap and distance left behind by ClearFallbackState do
        /// not count.
        /// </summary>
        public bool HasFallback
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mFallbackData.FallbackNode != null; }
        }

        public Segment2 ClosestFailedGap
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mFallbackData.ClosestFailedGap; }
        }

        public VGPathNode FallbackNode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mFallbackData.FallbackNode; }
        }

        public PathRequest PathRequest
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mPathRequest = value; }
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupWorkPad(VisibilityGraph visibilityGraph)
        {
            // Runs first so a second setup releases the previous collections and pool contents
            // before new ones are made.
            TeardownWorkPad();

            mPathRequest = new PathRequest();
            mFallbackData = new PathFallbackData();
            mNodeMapHelper = new Dictionary<VGNode, VGPathNode>();
            NeighbourAccumulator = new Collection<NeighbourData>(32);
            ObstacleToNodeMap = new Dictionary<ushort, Collection<VGPathNode>>();
            mNodePool = new VGPathfindPool();
            KnownRaycastBlockers = new SELRENEXHashSet<ushort>();

            // Heap depth is chosen from the graph's largest neighbour count; see GetHeapLevels.
            var levels = GetHeapLevels(visibilityGraph);
            OpenNodes = new DAryHeap<VGPathNodeHeapHandle>(new PathNodeHeapComparer(), levels);

            int expectedTotalNodes = visibilityGraph.Nodes.Count;
            // Small graphs are raised to the floor: a graph with 10 nodes is sized as if it had
            // kMinObstaclesExpected nodes.
            if (expectedTotalNodes < kMinObstaclesExpected)
                expectedTotalNodes = kMinObstaclesExpected;

            AllNodes = new Collection<VGPathNode>(expectedTotalNodes);
            // Room for ten edges per expected node.
            AllEdges = new Collection<VGPathEdge>(expectedTotalNodes * 10);

            // The pool gets twice the expected nodes, ten edges per node, a node growth step of
            // 100 and neighbour lists sized to MaxNeighbours; with 1,000 expected nodes that is
            // 2,000 nodes and 20,000 edges up front.
            mNodePool.Initialize(expectedTotalNodes * 2, 10, 10 * 10, visibilityGraph.MaxNeighbours);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearFallbackState()
        {
            // Only the node is cleared; the stored gap and distance stay until the next fallback
            // overwrites them, and UpdateFallbackNode ignores the old distance while the node is
            // null.
            mFallbackData.FallbackNode = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetHeapLevels(VisibilityGraph visibilityGraph)
        {
            const int kPreferredMaxChildrenPerParent = 4;

            // About 1.375 times MaxNeighbours: shifting right by 2 and by 3 adds a quarter and an
            // eighth, each rounded down.
            int maxHandleGrowth = visibilityGraph.MaxNeighbours
                                + (visibilityGraph.MaxNeighbours >> 2)
                                + (visibilityGraph.MaxNeighbours >> 3);

            int heapLevels = 0;
            int threshold = kPreferredMaxChildrenPerParent;

            // Each level multiplies the threshold by four, starting at four: MaxNeighbours 40
            // gives growth 55, thresholds 4, then 16, then 64, so 2 levels; a MaxNeighbours of 3
            // or less gives 0.
            while (threshold < maxHandleGrowth)
            {
                ++heapLevels;
                threshold <<= 2;
            }

            return heapLevels;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TeardownWorkPad()
        {
            // Reset runs while the collections still exist; only then are the references dropped.
            if (OpenNodes == null)
                return;

            Reset();

            AllNodes = null;
            AllEdges = null;
            OpenNodes = null;

            mDestination = null;
            mOrigin = null;

            mPathRequest = default;

            KnownRaycastBlockers = null;

            // Cleared before being dropped so the map holds no path nodes once released.
            ObstacleToNodeMap.Clear();
            ObstacleToNodeMap = null;

            NeighbourAccumulator = null;
            GapQueryScratchpad.Clear();

            // The pool is shut down last, after Reset has returned the search's nodes and edges to
            // it.
            mNodePool.Shutdown();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShutDown()
        {
            // Same effect as TeardownWorkPad.
            TeardownWorkPad();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateAndUpdate(VisibilityGraph visibilityGraph)
        {
            // Walks every pathfinding edge of the graph and then every pending edge update,
            // running AssertOrSwapNodes on the computation pair and, where present, the generation
            // pair; the node outputs are not used afterwards.
            var pathEdges = visibilityGraph.PathfindingEdges;
            foreach (var edge in pathEdges)
            {
                var paths = edge.ComputationPair;

                AssertOrSwapNodes(paths.One, paths.Other, edge, out VGPathNode node1, out VGPathNode node2);
                // A generation pair is checked only when it exists and HasPairSome reports that it
                // holds something.
                if (edge.GenerationPair != null && edge.GenerationPair.HasPairSome())
                {
                    paths = edge.GenerationPair;
                    AssertOrSwapNodes(paths.One, paths.Other, edge, out node1, out node2);
                }
            }

            foreach (var updatedEdge in visibilityGraph.UpdateData.PathfindingEdgeUpdates)
            {
                var paths = updatedEdge.Paths;

                AssertOrSwapNodes(paths.One, paths.Other, updatedEdge.ResultingEdge,
                    out VGPathNode node1, out VGPathNode node2);

                // Same rule for the edge an update produces.
                bool hasGenerators = updatedEdge.ResultingEdge.GenerationPair != null
                                  && updatedEdge.ResultingEdge.GenerationPair.HasPairSome();

                if (hasGenerators)
                {
                    paths = updatedEdge.ResultingEdge.GenerationPair;
                    AssertOrSwapNodes(paths.One, paths.Other, updatedEdge.ResultingEdge, out node1, out node2);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterNeighbours(VGPathNode node1, VGPathNode node2, VGPathEdge edge)
        {
            // Each side records the other with the shared edge and the approach region chosen for
            // it, so neighbourship is always registered in both directions.
            var node1Collection = GetCorrespondiongNeighbourCollection(node1, node2, out var approach);
            node1Collection.Add(new VGPathNodeNeighbourHandle(node2, edge, approach));

            var node2Collection = GetCorrespondiongNeighbourCollection(node2, node1, out var approach2);
            node2Collection.Add(new VGPathNodeNeighbourHandle(node1, edge, approach2));
        }

        /// <summary>
        /// Debug-only check that the two nodes are exactly the edge's two ends, in either order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertEdgeMatchesNodes(VGPathNode node1, VGPathNode node2, VGPathEdge edge)
        {
            Debug.Assert(node1.GraphNode == edge.One || node2.GraphNode == edge.One);
            Debug.Assert(edge.One == node1.GraphNode || edge.One == node2.GraphNode);
            Debug.Assert(edge.Two == node2.GraphNode || edge.Two == node1.GraphNode);
            Debug.Assert(node1.GraphNode == edge.One || node1.GraphNode == edge.Two);
            Debug.Assert(node2.GraphNode == edge.One || node2.GraphNode == edge.Two);

            if (node1.GraphNode == edge.One)
            {
                Debug.Assert(node2.GraphNode == edge.Two);
            }
            else
            {
                Debug.Assert(node2.GraphNode == edge.One);
                Debug.Assert(node1.GraphNode == edge.Two);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Collection<VGPathNodeNeighbourHandle>
            GetCorrespondiongNeighbourCollection(VGPathNode node, VGPathNode neighbour,
                                                 out VGPathNode.PreviousNodeApproachRegion approachFromNeighbour)
        {
            // Starts with the right list; a neighbour already in it goes to the left list instead,
            // so a second registration of the same pair lands on the left. If
            // NeighboursInRightRegion is null, that null is returned, so a node's lists must be
            // set up before registering.
            var correspondingCollection = node.NeighboursInRightRegion;
            approachFromNeighbour = VGPathNode.PreviousNodeApproachRegion.Right;

            if (node.NeighboursInRightRegion != null)
            {
                foreach (var existingNeighbour in node.NeighboursInRightRegion)
                {
                    if (existingNeighbour.Neighbour == neighbour)
                    {
                        correspondingCollection = node.NeighboursInLeftRegion;
                        approachFromNeighbour = VGPathNode.PreviousNodeApproachRegion.Left;
                        break;
                    }
                }
            }

            return correspondingCollection;
        }

        #region Validation Data

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsReset()
        {
            // True only when every per-search field and scratch collection is back at its empty
            // state; VGPathFindScratchpad.IsClear relies on it.
            return mOrigin == null && mDestination == null
                   && mPathRequest.Equals(default(PathRequest))
                   && ObstacleToNodeMap.Count == 0
                   && KnownRaycastBlockers.Count == 0
                   && mFallbackData.FallbackNode == null
                   && mNodeMapHelper.Count == 0
                   && mReturnablePathNodes.Count == 0
                   && GapQueryScratchpad.GapQualificationData.Count == 0
                   && GapQueryScratchpad.GapSortScratchpad.Count == 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            // Order: scratch and fallback first, then the two end nodes, heap and request, then
            // pooled nodes, maps and edges, with Version last.
            GapQueryScratchpad.Clear();
            ClearFallbackState();

            if (mOrigin != null)
            {
                // The end nodes only have their search state reset here; this method does not
                // return them to the pool.
                mOrigin.ResetPathFindState();
                mOrigin = null;
            }

            if (mDestination != null)
            {
                mDestination.ResetPathFindState();
                mDestination = null;
            }

            // The heap is cleared only when it holds something.
            if (OpenNodes.Count > 0)
                OpenNodes.Clear();

            mPathRequest = default;

            // Reset nodes
            foreach (var pathNode in mReturnablePathNodes)
            {
                // Priming with its own graph node keeps that link but drops the neighbour lists
                // and search state before the node goes back to the pool.
                PrimeNode(pathNode, pathNode.GraphNode);
                mNodePool.ReturnNode(pathNode);
            }

            mReturnablePathNodes.Clear();

            Debug.Assert(ObstacleToNodeMap.Count == 0);
            ObstacleToNodeMap.Clear();

            NeighbourAccumulator.Clear();
            KnownRaycastBlockers.Clear();

            // Reset Edges
            foreach (var edge in AllEdges)
            {
                // Nodes have already been returned above by resetting their neighbours

                edge.ComputationPair.Clear();
                // Every edge is emptied of both pairs and returned, then AllEdges is cleared
                // below.
                edge.GenerationPair?.Clear();
                mNodePool.ReturnEdge(edge);
            }

            mNodeMapHelper.Clear();

            AllNodes.Clear();
            AllEdges.Clear();

            // Bumped last, once the pad is fully cleared.
            Version++;
        }

        #endregion

        #region Pathfinding Mechanisms

        /// <summary>
        /// Sets the same search fields ResetPathFindState does, plus the graph node and both
        /// neighbour lists, which become null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrimeNode(VGPathNode pathNode, VGNode vgNode)
        {
            pathNode.GraphNode = vgNode;
            pathNode.NeighboursInRightRegion = null;
            pathNode.NeighboursInLeftRegion = null;
            pathNode.Closed = false;
            pathNode.Open = false;
            pathNode.PreviousPathNode = null;
            pathNode.ApproachRegion = VGPathNode.PreviousNodeApproachRegion.None;
            pathNode.RunningCost = Real.Zero;
            pathNode.TotalCost = Real.Zero;
            pathNode.StatusToPathOrigin = NodeToPathEndPointRegion.Unset;
            pathNode.StatusToPathDestination = NodeToPathEndPointRegion.Unset;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateObstacleMap()
        {
            Debug.Assert(ObstacleToNodeMap.Count == 0, "Need to clear obstacle map before populating it.");

            foreach (var node in AllNodes)
            {
                if (!ObstacleToNodeMap.TryGetValue(node.GraphNode.GeneratingObstacle, out var nodes))
                {
                    // A list of capacity 4 is created the first time an obstacle is seen; later
                    // nodes of that obstacle are appended to it.
                    nodes = new Collection<VGPathNode>(4);
                    ObstacleToNodeMap[node.GraphNode.GeneratingObstacle] = nodes;
                }

                nodes.Add(node);
            }
        }

        /// <summary>
        /// Both queries run isObscuredFromPoint against the current origin or destination node, so
        /// a search must have set that node first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsObscuredFromOrigin(Vector2 position) { return isObscuredFromPoint(mOrigin, position); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsObscuredFromDestination(Vector2 position) { return isObscuredFromPoint(mDestination, position); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TrackShadow(VGAStarShadowTracker.ShadowOriginPoint shadowOriginPoint, ushort obstacleID)
        {
            // Every shadow origin goes into one flat list, and its shadow is also filed under the
            // obstacle that casts it, with a list of capacity 8 made on that obstacle's first
            // shadow.
            mShadowTracker.ShadowOriginPoints.Add(shadowOriginPoint);

            if (!mShadowTracker.ShadowsPerObstacle.TryGetValue(obstacleID, out var shadows))
            {
                shadows = new Collection<PolygonShadowData>(8);
                mShadowTracker.ShadowsPerObstacle.Add(obstacleID, shadows);
            }

            shadows.Add(shadowOriginPoint.Shadow);
        }

        /// <summary>
        /// Keeps the candidate whose path toward the destination passes closest to the failed gap.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateFallbackNode(VGPathNode fallbackCandidate, Segment2 failedGap)
        {
            bool updateFallback = false;

            // Distance between the candidate-to-destination segment and the failed gap;
            // mDestination must be set.
            bool distanceAvailable = new Segment2(fallbackCandidate.GraphNode.Corner.Position, mDestination.GraphNode.Corner.Position)
                                    .TryGetMinimumDistanceToSegment(failedGap, out var distanceToClosestPoint);

            if (distanceAvailable)
            {
                // Replaces only on a strictly smaller distance: with 5 stored, a candidate at 3
                // replaces it and a candidate at 5 does not. When the stored distance is null the
                // lifted comparison is false, so a fallback kept without a distance is not
                // replaced by later candidates.
                if (mFallbackData.FallbackNode == null || distanceToClosestPoint < mFallbackData.DistanceToEnd)
                    updateFallback = true;
            }
            else if (mFallbackData.FallbackNode == null)
            {
                // With no distance available, the candidate is taken only when there is no
                // fallback yet.
                updateFallback = true;
            }

            if (updateFallback)
            {
                mFallbackData.FallbackNode = fallbackCandidate;
                mFallbackData.ClosestFailedGap = failedGap;
                // Null records that this fallback has no distance.
                mFallbackData.DistanceToEnd = distanceAvailable ? (Real?)distanceToClosestPoint : null;
            }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Calls vanish unless FEATURE_DEBUG_PATHFINDING_LOG is defined, so logging costs nothing
        /// otherwise.
        /// </summary>
        [Conditional("FEATURE_DEBUG_PATHFINDING_LOG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddLogEntry(IPathfindingDebugLogEntry entry)
        {
            mLog.Add(entry);
        }

        [Conditional("FEATURE_DEBUG_PATHFINDING_LOG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearLog()
        {
            mLog.Clear();
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        static VGAStarWorkPad()
        {
            // Floor for sizing: twenty times the graph's expected convex corner count.
            kMinObstaclesExpected = VisibilityGraph.ExpectedConvexCorners * 20;
        }

        /// <summary>
        /// A neighbour paired with the region it is approached from; NeighbourAccumulator holds
        /// these and Reset empties it.
        /// </summary>
        public struct NeighbourData
        {
            public readonly VGPathNode Neighbour;
            public readonly VGPathNode.PreviousNodeApproachRegion ApproachRegion;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public NeighbourData(VGPathNode neighbour, VGPathNode.PreviousNodeApproachRegion approachRegion)
            {
                Neighbour = neighbour;
                ApproachRegion = approachRegion;
            }
        }
    }
}

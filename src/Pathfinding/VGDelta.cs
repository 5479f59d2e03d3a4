/*
 * Collects one round of visibility-graph changes: nodes removed and added, edges blocked and
 * unblocked, new and removed unblocked edges, and nodes that take a new obstacle ID or connected
 * component. Removed nodes are kept in a set, so removing a node twice records it once, while the
 * other containers are lists that keep duplicates. Clear empties everything for reuse, and
 * AssertDeltaIsClear checks that in debug builds.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Core.Pathfinding
{
    public sealed class VGDelta
    {
        /// <summary>
        /// Expected sizes grow eightfold per level: 16 corners, 128 edges, 1,024 grid cells.
        /// </summary>
        private const int kExpectedCornerDeltaCount = 16;
        private const int kExpectedEdgeDeltaCount = kExpectedCornerDeltaCount * 8;
        private const int kExpectedGridCellDeltaCount = kExpectedEdgeDeltaCount * 8;

        #region Delta Containers

        public readonly SELRENEXHashSet<VGNode> RemovedNodes;
        public readonly Collection<VGNode> AddedNodes;

        public readonly Collection<SortedPair<VGNode>> BlockedEdges;
        public readonly Collection<SortedPair<VGNode>> UnblockedEdges;
        public readonly Collection<SortedPair<VGNode>> NewUnblockedEdges;
        public readonly Collection<SortedPair<VGNode>> RemovedUnblockedEdges;

        /// <summary>
        /// Each entry pairs a node with its new obstacle ID; the next list pairs a node with its
        /// new connected component.
        /// </summary>
        public readonly Collection<KeyValueTuple<VGNode, UInt16>> NodesWithNewObstacleID;
        public readonly Collection<KeyValueTuple<VGNode, UInt16>> NodesWithNewConnectedComponent;

        [Conditional("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AssertDeltaIsClear()
        {
            Debug.Assert(AddedNodes.Count == 0);
            Debug.Assert(RemovedNodes.Count == 0);

            Debug.Assert(BlockedEdges.Count == 0);
            Debug.Assert(UnblockedEdges.Count == 0);
            Debug.Assert(NewUnblockedEdges.Count == 0);
            Debug.Assert(RemovedUnblockedEdges.Count == 0);

            Debug.Assert(NodesWithNewObstacleID.Count == 0);
            Debug.Assert(NodesWithNewConnectedComponent.Count == 0);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            AddedNodes.Clear();
            RemovedNodes.Clear();
            BlockedEdges.Clear();
            UnblockedEdges.Clear();
            NewUnblockedEdges.Clear();
            RemovedUnblockedEdges.Clear();
            NodesWithNewObstacleID.Clear();
            NodesWithNewConnectedComponent.Clear();
        }
    }
}

/*
 * Gathers everything one grid change did to the visibility graph: corners removed and added, the
 * obstacle and connected component tied to new corners, and corners whose obstacle or component
 * changed. It also holds nodes that may gain edges, touched obstacle IDs, a change type, and the
 * affected region as both a rectangle and a convex hull. The object is reused between changes, so
 * Clear must run after each change, and AssertChangeDataIsClear checks in debug builds that
 * nothing is left over.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public sealed class GridVGChangeData
    {
        public readonly Collection<ConvexCorner> CornersRemovedByChange;

        public readonly Collection<ConvexCorner> CornersAddedByChange;
        public readonly Collection<UInt16> ObstacleGeneratorsForNewCorners;
        public readonly Collection<UInt16> ConnectedComponentForNewCorners;

        public readonly Collection<ConvexCorner> ObstacleUpdatedCorners;
        public readonly Collection<UInt16> UpdatedObstacleGenerators;

        public readonly Collection<ConvexCorner> ConnectedComponentUpdatedCorners;
        public readonly Collection<UInt16> UpdatedConnectedComponent;

        public readonly Collection<VGNode> PotentialEdgeNodes;

        public readonly SELRENEXHashSet<UInt16> TouchedObstacleIDs;

        public GridChangeType ChangeType;

        // If bounds is empty, then the entirety of a shape has changed and no hulls were available.
        // Therefore, everything has probably changed.
        public Rect AffectedEdgeBroadPhase;
        public readonly ConvexPolygon AffectedAreaConvexHull;

        /// <summary>
        /// Restores exactly the state AssertChangeDataIsClear checks, including ChangeType None and
        /// a zero-sized broad-phase rectangle; a field added to one method has to be added to the
        /// other.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            CornersRemovedByChange.Clear();
            CornersAddedByChange.Clear();
            ObstacleGeneratorsForNewCorners.Clear();
            ConnectedComponentForNewCorners.Clear();

            ObstacleUpdatedCorners.Clear();
            UpdatedObstacleGenerators.Clear();

            ConnectedComponentUpdatedCorners.Clear();
            UpdatedConnectedComponent.Clear();

            TouchedObstacleIDs.Clear();
            PotentialEdgeNodes.Clear();
            AffectedAreaConvexHull.Clear();

            ChangeType = GridChangeType.None;
            AffectedEdgeBroadPhase = Rect.ZeroSized;
        }

        /// <summary>
        /// With the DEBUG condition the calls themselves are removed from other builds, so the
        /// checks cost nothing there.
        /// </summary>
        [Conditional("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AssertChangeDataIsClear()
        {
            Debug.Assert(CornersRemovedByChange.Count == 0);
            Debug.Assert(CornersAddedByChange.Count == 0);
            Debug.Assert(ObstacleUpdatedCorners.Count == 0);
            Debug.Assert(ConnectedComponentUpdatedCorners.Count == 0);

            Debug.Assert(ObstacleGeneratorsForNewCorners.Count == 0);
            Debug.Assert(ConnectedComponentForNewCorners.Count == 0);
            Debug.Assert(UpdatedObstacleGenerators.Count == 0);
            Debug.Assert(UpdatedConnectedComponent.Count == 0);

            Debug.Assert(TouchedObstacleIDs.Count == 0);
            Debug.Assert(PotentialEdgeNodes.Count == 0);
            Debug.Assert(ChangeType == GridChangeType.None);
            // Compared with Rect.ZeroSized, the value Clear assigns, rather than with a default
            // Rect.
            Debug.Assert(AffectedEdgeBroadPhase.Equals(Rect.ZeroSized));
            Debug.Assert(AffectedAreaConvexHull.Count == 0);
        }
    }
}

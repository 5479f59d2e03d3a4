/*
 * Search-time wrapper for one visibility-graph node. It reads corner, obstacle and position
 * through GraphNode and keeps neighbour handles split into right and left lists. It also carries
 * the per-search state: side relative to each path end, predecessor, approach region, costs, and
 * open and closed flags. ResetPathFindState clears that state and PathFindStateIsReset checks the
 * same fields, while GraphNode and the neighbour lists are left alone.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public sealed class VGPathNode
    {
        /// <summary>
        /// Flag values Right 1 and Left 4 combine into Either 5, so a region can be tested for
        /// either side with a bit mask.
        /// </summary>
        [Flags]
        public enum PreviousNodeApproachRegion
        {
            None = 0,
            Right = 0x1,
            Left = 0x00000004,
            Either = Right | Left
        }

        #region Members

        public VGNode GraphNode;

        /// <summary>
        /// These getters go through GraphNode, which must be set before use.
        /// </summary>
        public ConvexCorner ConvexCorner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GraphNode.Corner; }
        }

        public UInt16 GeneratingObstacle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GraphNode.GeneratingObstacle; }
        }

        public Vector2 Position
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GraphNode.Corner.Position; }
        }

        public Collection<VGPathNodeNeighbourHandle> NeighboursInRightRegion;

        public Collection<VGPathNodeNeighbourHandle> NeighboursInLeftRegion;

        #endregion

        #region Fields

        public NodeToPathEndPointRegion StatusToPathOrigin;
        public NodeToPathEndPointRegion StatusToPathDestination;

        public VGPathNode PreviousPathNode;
        public PreviousNodeApproachRegion ApproachRegion;

        /// <summary>
        /// VGPathNodeHeapHandle.CompareTo orders by TotalCost first and, on ties, by the
        /// RunningCost a node had when its handle was made.
        /// </summary>
        public Real RunningCost;
        public Real TotalCost;

        public bool Open;

        public bool Closed;

        #endregion

        #region Functions

        /// <summary>
        /// Must clear the same fields PathFindStateIsReset checks; keep the two in step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetPathFindState()
        {
            StatusToPathOrigin = NodeToPathEndPointRegion.Unset;
            StatusToPathDestination = NodeToPathEndPointRegion.Unset;
            ApproachRegion = PreviousNodeApproachRegion.None;
            PreviousPathNode = null;
            ResetCosts();
            Open = false;
            Closed = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetCosts()
        {
            RunningCost = Real.Zero;
            TotalCost = Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PathFindStateIsReset()
        {
            return StatusToPathOrigin == NodeToPathEndPointRegion.Unset
                && StatusToPathDestination == NodeToPathEndPointRegion.Unset
                && ApproachRegion == PreviousNodeApproachRegion.None
                && PreviousPathNode == null
                && TotalCost == Real.Zero
                && RunningCost == Real.Zero
                && Open == false
                && Closed == false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPathEndApproachStatus(Vector2 referencePosition, Real pathingRadius,
                                             ref NodeToPathEndPointRegion flagToSet)
        {
            // Finds which exterior side of the corner's cone the reference point lies on, then
            // tests a circle of pathingRadius around that point against that side.
            var exteriorRegion = ConvexCorner.GetExteriorRegionFor(referencePosition);

            var circle = new Circle(referencePosition, pathingRadius);
            if (ConvexCorner.CircleOverlapsExteriorRegion(circle, exteriorRegion))
            {
                // Any region other than Left maps to Right; no overlap gives None.
                flagToSet = exteriorRegion == InfiniteCone2.ExteriorRegion.Left
                                ? NodeToPathEndPointRegion.Left
                                : NodeToPathEndPointRegion.Right;
            }
            else
            {
                flagToSet = NodeToPathEndPointRegion.None;
            }
        }

        #endregion
    }
}

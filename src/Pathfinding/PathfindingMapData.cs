/*
 * Bundles the pathfinding resources for one movement type into one object whose readonly fields
 * can only be set during construction. SetUp, reached through ISetUp, first asserts in debug
 * builds that no resource is null, then sets up the gap layer and the raycaster. TearDown tears
 * down the same two in the same order, and the other four resources get no set-up step here.
 */
using System.Diagnostics;

using Carbon.Core.Services;
using Carbon.Core.Services.Debugging;


namespace Carbon.Core.Pathfinding
{
    public class PathfindingMapData : ISetUp
    {
        // Pathfinding (etc) resource store.
        public readonly VisibilityGraph VisibilityGraph;
        public readonly VGGapLayer VGGapLayer;
        public readonly PathfindRaycaster PathfindingRaycaster;
        public readonly PathfindingGridLayer PathfindingGridLayer;
        public readonly GridGeneratedObstacleConvexHulls GridGeneratedObstacleConvexHulls;
        public readonly CornerDistanceLayer CornerDistanceLayer;

        public bool ContainsNoNulls => 
            VisibilityGraph != null &&
            VGGapLayer != null &&
            PathfindingRaycaster != null &&
            PathfindingGridLayer != null &&
            GridGeneratedObstacleConvexHulls != null &&
            CornerDistanceLayer != null;

        void ISetUp.SetUp()
        {
            Debug.Assert(ContainsNoNulls);
            VGGapLayer.SetUp();
            PathfindingRaycaster.SetUp();
        }

        void ISetUp.TearDown()
        {
            VGGapLayer.TearDown();
            PathfindingRaycaster.TearDown();
        }
    }
}

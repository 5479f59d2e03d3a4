/*
 * Holds one PathfindingMapData per PathfindingType in an array indexed by the enum's integer
 * value. SetUp allocates PathfindingType.Count empty slots and TearDown drops the array, so every
 * accessor needs SetUp first. A slot stays null until SetPathfindingData fills it, and
 * GetPathfindingGridLayer on such a slot throws.
 */
using Carbon.Core.Services;
using Carbon.Core.Services.Debugging;
using Carbon.Core.Grid;

namespace Carbon.Core.Pathfinding
{
    public class PathfindingDataLayer : IGridLayer, ISetUp
    {
        PathfindingMapData[] PathfindingData;

        public PathfindingMapData GetPathfindingData(PathfindingType type) =>
            PathfindingData[TypeToIndex(type)];

        public void SetPathfindingData(PathfindingType type, PathfindingMapData pathfindingMapData) =>
            PathfindingData[TypeToIndex(type)] = pathfindingMapData;

        public PathfindingGridLayer GetPathfindingGridLayer(PathfindingType type) =>
            PathfindingData[TypeToIndex(type)].PathfindingGridLayer;

        private int TypeToIndex(PathfindingType type) =>
            (int)type;

        void ISetUp.SetUp() =>
            PathfindingData = new PathfindingMapData[(int)PathfindingType.Count];

        void ISetUp.TearDown() =>
            PathfindingData = null;
    }
}

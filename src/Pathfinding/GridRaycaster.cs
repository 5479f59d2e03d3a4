/*
 * Casts rays straight against grid cells: the struct captures a grid rectangle plus the
 * pathfinding layer's connectivity and obstacle-ID map when it is built, and each Raycast hands
 * those, together with the request, to RaycastFunctions.GridRayCast.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;

namespace Carbon.Core.Pathfinding
{
    public struct GridRaycaster : IRaycaster
    {
        public readonly GridRect GridRect;
        public readonly GridConnectivity GridConnectivity;
        public readonly Grid2SparseProperty<ushort> ObstacleIDMap;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridRaycaster(GridRect gridRect, PathfindingGridLayer pathfindLayer)
        {
            GridRect = gridRect;
            GridConnectivity = pathfindLayer.GridConnectivity;
            ObstacleIDMap = pathfindLayer.ObstacleIDs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RaycastResult Raycast(RaycastRequest raycastRequest)
        {
            return RaycastFunctions.GridRayCast(raycastRequest, GridRect, GridConnectivity, ObstacleIDMap);
        }
    }
}

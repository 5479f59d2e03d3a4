/*
 * Outcome of a ray cast: whether it succeeded, and the ID of the obstacle it hit.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Pathfinding
{
    public struct RaycastResult
    {
        public readonly bool Success;
        public readonly ushort HitObstacle;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RaycastResult(bool success, ushort hitObstacle)
        {
            Success = success;
            HitObstacle = hitObstacle;
        }
    }
}

/*
 * One path query: start point, end point and the gap radius a unit needs. RequestSegment builds
 * the straight origin-to-destination segment on each read, and the default value stands for "no
 * request" in the A* workpad's reset checks.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public struct PathRequest
    {
        public readonly Vector2 Origin;
        public readonly Vector2 Destination;
        public readonly Real NeededGapRadius;

        public Segment2 RequestSegment
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new Segment2(Origin, Destination); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PathRequest(Vector2 origin, Vector2 destination, Real neededGap)
        {
            Origin = origin;
            Destination = destination;
            NeededGapRadius = neededGap;
        }
    }
}

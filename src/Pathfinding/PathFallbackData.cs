/*
 * Holds the best fallback node found so far and its failed gap; Clear resets only HasFallback, so
 * the other fields keep their old values.
 */
namespace Carbon.Core.Pathfinding
{
    internal struct PathFallbackData
    {
        public bool HasFallback;

        public Numerics.Q64.Real ClosestFailedGapDistanceSq;

        public Numerics.Q64.Segment2 ClosestFailedGap;

        public VGPathNode FallbackNode;

        public void Clear()
        {
            HasFallback = false;
        }
    }
}

/*
 * Pairs the starting open-node handles with an A* workpad. IsClear is true only when no handles
 * remain and the workpad exists, reports reset and has a clear gap scratchpad; a null workpad
 * short-circuits to false.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Core.Pathfinding
{
    public sealed class VGPathFindScratchpad
    {
        public readonly Collection<VGPathNodeHeapHandle> StartingOpenNodeHandles;
        public readonly VGAStarWorkPad PathfindData;

        public bool IsClear
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return StartingOpenNodeHandles.Count == 0
                    && PathfindData != null && PathfindData.IsReset()
                    && PathfindData.GapQueryScratchpad.IsClear;
            }
        }
    }
}

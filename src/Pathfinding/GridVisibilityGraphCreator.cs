/*
 * Builds a visibility graph for a grid region in one pass. A graph that stores generation and
 * computation pairs on its edges is created, and a fresh hull set scans the whole rectangle,
 * filling its visibility computator as hulls register. The graph is then filled from that
 * computator.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;

namespace Carbon.Core.Pathfinding
{
    public static class GridVisibilityGraphCreator
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VisibilityGraph MakeVisibilityGraph(GridRect gridRect, PathfindingGridLayer pathfindLayer)
        {
            var visibilityGraph = new VisibilityGraph(
                EdgePropertyTypeFlags.GenerationPair | EdgePropertyTypeFlags.ComputationPair);

            var obstacleConvexHulls = new GridGeneratedObstacleConvexHulls();
            obstacleConvexHulls.GenerateConvexHullsFromGrid(gridRect, pathfindLayer);

            visibilityGraph.AddVisibilityGraphFrom(obstacleConvexHulls.VisibilityComputator);

            return visibilityGraph;
        }

        /// <summary>
        /// Adds the index with count zero on first sight and then pre-increments, so the first call
        /// for an index returns 1 and the third returns 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int IncrementNeighbourCount(Dictionary<int, int> neighbourCountPerIndex, int neighbourIndex)
        {
            if (!neighbourCountPerIndex.ContainsKey(neighbourIndex))
                neighbourCountPerIndex.Add(neighbourIndex, 0);

            return ++neighbourCountPerIndex[neighbourIndex];
        }
    }
}

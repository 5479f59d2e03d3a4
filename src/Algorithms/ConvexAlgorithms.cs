using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Algorithms
{
    /// <summary>
    /// A collection of algorithms for convex polygon and planar point sets specifically.
    /// </summary>
    public static class ConvexAlgorithms
    {
        /// <summary>
        /// A tangent with two vertices on the target polygon.  
        /// </summary>
        public enum SharedTangentHint
        {
            Separating = 0,
            ContainsBoth = 1
        }

        private enum CommonTangentType
        {
            ExteriorTangent = 0,
            InteriorTangent = 1
        }
        private enum TangentDirection
        {
            CounterClockwise = 0,
            Clockwise = 1
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindConvexHullIndices(Collection<Vector2> points, ConvexHullScratchpad scratchpad)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PolygonsIntersect(ConvexPolygon polygon1, ConvexPolygon polygon2, CommonTangentsScratchpad scratchpad = null)
        {
            return false;
        }

        /// <summary>
        /// Test if either polygon is completely enclosed in the other.
        /// </summary>
        /// <param name="polygon1"></param>
        /// <param name="polygon2"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EitherPolygonIsEnclosed(ConvexPolygon polygon1, ConvexPolygon polygon2)
        {
            return false;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFindCommonExteriorTangents(ConvexPolygon polygon1, ConvexPolygon polygon2, CommonTangentsScratchpad scratchpad)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFindCommonInteriorTangents(ConvexPolygon polygon1, ConvexPolygon polygon2, CommonTangentsScratchpad scratchpad)
        {
            return false;
        }

        /// <summary>
        /// Compute the semiplane containing the target polygon from a tangent on it which is shared
        /// with a second polygon.
        /// </summary>
        /// <param name="containedPolygon"></param>
        /// <param name="tangentBuddy"></param>
        /// <param name="tangentVertex1"></param>
        /// <param name="tangentVertex2"></param>
        /// <param name="tangentTypeHint"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Semiplane ComputeSemiplaneFromSharedTangentContaining(ConvexPolygon containedPolygon,
            ConvexPolygon tangentBuddy, int tangentVertex1, int tangentVertex2, SharedTangentHint tangentTypeHint)
        {
            return default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Semiplane SemiplaneFromSharedTangentContainingDegeneratePolyHelper(ConvexPolygon containedPolygon, ConvexPolygon tangentBuddy, 
            int tangentVertex2, SharedTangentHint tangentTypeHint)
        {
            return default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Orientation2 SharedVertexTangentHelper(ConvexPolygon containedPolygon, int tagentIndex, ConvexPolygon tangentBuddy, 
            bool wantSeparation)
        {
            return default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Orientation2 GetExteriorTangentNormalDirection(ConvexPolygon poly, int vertexIndex, TangentDirection direction)
        {
            return default;
        }

        /// <summary>
        /// Cmpute the axis-parallel bounding box of a convex polygon.
        /// </summary>
        /// <param name="polygon"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rect CalculateAABB(ConvexPolygon polygon)
        {
            return default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryFindCommonTangents(ConvexPolygon polygon1, ConvexPolygon polygon2, 
            CommonTangentsScratchpad scratchpad, CommonTangentType commonTangentType, bool earlyOut = false)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SinglePointTangentsHelper(ConvexPolygon polygon1, ConvexPolygon polygon2, CommonTangentsScratchpad scratchpad)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryFindCommonTangentsWithRotatingCalipers(ConvexPolygon polygon1, ConvexPolygon polygon2, 
            CommonTangentsScratchpad scratchpad, CommonTangentType commonTangentType, bool earlyOut = false)
        {
            return true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int FindSupportTriangleToTheRight(int indexFrom, int indexTo, Collection<Vector2> allPoints,
            ConvexHullScratchpad scratchpad)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int MinimizerIndexFromSubset(Collection<Vector2> allPoints, Collection<int> subset, Vector2 normal)
        {
            return 0;
        }

        /// <summary>
        /// Set up a convex hull scratchpad so it is ready to receive algorithm inputs, and return outputs.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="scratchpad"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeConvexHullScratchpad(Collection<Vector2> points, ConvexHullScratchpad scratchpad)
        {
        }
    }
}

/*
 * Geometry routines over convex polygons and point sets, with two scratchpads carrying their
 * working state. The hull search seeds ConvexHullScratchpad.SubsetIndices with every point index.
 * FindSupportTriangleToTheRight then recurses, filtering SubsetIndices in place, parking each
 * level's candidates on PendingIndices and appending hull vertices to ConvexHullIndices in
 * boundary order. The intersection and enclosure tests compare support values along edge normals
 * or test vertices against the other polygon. The common tangent search appends index pairs to a
 * CommonTangentsScratchpad that must be empty on entry, and the semiplane helpers choose which
 * normal of a shared tangent bounds the contained polygon.
 */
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
            /// <summary>
            /// Used by the shared-vertex and degenerate cases to keep the buddy polygon beyond the
            /// semiplane's boundary.
            /// </summary>
            Separating = 0,
            /// <summary>
            /// Used by the same cases to keep the buddy polygon on the inner side of the boundary,
            /// together with the contained polygon.
            /// </summary>
            ContainsBoth = 1
        }

        /// <summary>
        /// Exterior tangents have both polygons on one side of the line; interior tangents have
        /// them on opposite sides.
        /// </summary>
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

        /// <summary>
        /// Clears the scratchpad, then leaves the hull as point indices in ConvexHullIndices,
        /// starting with the left-most point; SubsetIndices and PendingIndices are empty on return.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindConvexHullIndices(Collection<Vector2> points, ConvexHullScratchpad scratchpad)
        {
            // Quickhull: the lower chain from the left-most to the right-most point, then the upper chain back,
            // which lists the hull counter-clockwise.
            InitializeConvexHullScratchpad(points, scratchpad);

            // Ties on X go to the smaller Y, e.g. (0,2) followed by (0,1) picks index 1.
            int leftMostIndex = 0;
            for (int i = 1; i < points.Count; ++i)
            {
                if (points[i].X < points[leftMostIndex].X || (points[i].X == points[leftMostIndex].X && points[i].Y < points[leftMostIndex].Y))
                {
                    leftMostIndex = i;
                }
            }

            // The right-most index comes from the initialization pass, which keeps the first point
            // of greatest X with no Y tiebreak.
            int rightMostIndex = scratchpad.OriginalRightMostIndex;
            scratchpad.ConvexHullIndices.Add(leftMostIndex);
            // Equal indices leave the hull as the single left-most index, e.g. a lone point, or
            // (0,0),(0,1) where both searches pick index 0.
            if (rightMostIndex == leftMostIndex)
            {
                scratchpad.SubsetIndices.Clear();
                return;
            }

            // SubsetIndices still holds every index from initialization, so this pass appends the
            // hull vertices lying between the two extremes on one side, in order, before the
            // right-most index is added.
            FindSupportTriangleToTheRight(leftMostIndex, rightMostIndex, points, scratchpad);
            scratchpad.ConvexHullIndices.Add(rightMostIndex);

            // The first pass leaves SubsetIndices filtered down, so it is refilled with every
            // index before the return pass from right-most back to left-most.
            scratchpad.SubsetIndices.Clear();
            for (int i = 0; i < points.Count; ++i)
            {
                scratchpad.SubsetIndices.Add(i);
            }
            FindSupportTriangleToTheRight(rightMostIndex, leftMostIndex, points, scratchpad);
            scratchpad.SubsetIndices.Clear();
        }

        /// <summary>
        /// Returns true unless some edge normal of either polygon has the other polygon entirely
        /// beyond that edge. The comparison is strict, so polygons that only touch count as
        /// intersecting. A single-vertex polygon contributes no normals of its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PolygonsIntersect(ConvexPolygon polygon1, ConvexPolygon polygon2, CommonTangentsScratchpad scratchpad = null)
        {
            // Separating axes: the polygons are apart when one lies wholly beyond an edge of the other.
            for (int i = 0; polygon1.VertexCount > 1 && i < polygon1.VertexCount; ++i)
            {
                Orientation2 normal = polygon1.EdgeExteriorNormal(i);
                // The edge's own vertex gives its offset along the outward normal; if even the
                // nearest vertex of the other polygon lies further out, that edge separates them.
                // Example: an edge at offset 2 with a minimum of 3 returns false.
                if (polygon2.MinSupportValue(normal) > normal.SupportValue(polygon1[i]))
                {
                    return false;
                }
            }

            for (int i = 0; polygon2.VertexCount > 1 && i < polygon2.VertexCount; ++i)
            {
                Orientation2 normal = polygon2.EdgeExteriorNormal(i);
                if (polygon1.MinSupportValue(normal) > normal.SupportValue(polygon2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Test if either polygon is completely enclosed in the other.
        /// </summary>
        /// <param name="polygon1"></param>
        /// <param name="polygon2"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EitherPolygonIsEnclosed(ConvexPolygon polygon1, ConvexPolygon polygon2)
        {
            // Each loop stops at the first vertex outside; because the container is convex,
            // holding every vertex of the other polygon means holding all of it.
            bool secondInFirst = true;
            for (int i = 0; secondInFirst && i < polygon2.VertexCount; ++i)
            {
                secondInFirst = polygon1.ContainsPoint(polygon2[i]);
            }

            bool firstInSecond = true;
            for (int i = 0; firstInSecond && i < polygon1.VertexCount; ++i)
            {
                firstInSecond = polygon2.ContainsPoint(polygon1[i]);
            }

            return secondInFirst || firstInSecond;
        }
        
        /// <summary>
        /// Appends each tangent as a pair of vertex indices, first polygon then second, to a
        /// scratchpad that must start empty, and returns whether any pair was found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFindCommonExteriorTangents(ConvexPolygon polygon1, ConvexPolygon polygon2, CommonTangentsScratchpad scratchpad)
        {
            return TryFindCommonTangents(polygon1, polygon2, scratchpad, CommonTangentType.ExteriorTangent);
        }

        /// <summary>
        /// Same contract, keeping only lines that put the polygons on opposite sides.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFindCommonInteriorTangents(ConvexPolygon polygon1, ConvexPolygon polygon2, CommonTangentsScratchpad scratchpad)
        {
            return TryFindCommonTangents(polygon1, polygon2, scratchpad, CommonTangentType.InteriorTangent);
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
            // tangentVertex1 indexes the contained polygon and tangentVertex2 the buddy; the
            // tangent runs between those two vertices.
            Vector2 tangentPoint = containedPolygon[tangentVertex1];

            // Coinciding endpoints give the tangent no direction, so the normal comes from an edge
            // at the shared vertex, chosen by the hint.
            if (tangentPoint == tangentBuddy[tangentVertex2])
            {
                Orientation2 sharedNormal = SharedVertexTangentHelper(containedPolygon, tangentVertex1, tangentBuddy,
                    tangentTypeHint == SharedTangentHint.Separating);
                return new Semiplane(sharedNormal, sharedNormal.SupportValue(tangentPoint));
            }

            // The exterior normal is the side of the tangent that the contained polygon does not reach past.
            Orientation2 tangentDirection = Orientation2.FromDirection(tangentBuddy[tangentVertex2] - tangentPoint);
            Orientation2 rightNormal = tangentDirection.RightwardOrientation;
            Orientation2 leftNormal = tangentDirection.LeftwardOrientation;
            // A side contains the polygon when no vertex reaches past the tangent line along that
            // normal, allowing an approximate tie.
            bool rightContains = Math.SmallerThanOrApproximately(containedPolygon.MaxSupportValue(rightNormal), rightNormal.SupportValue(tangentPoint));
            bool leftContains = Math.SmallerThanOrApproximately(containedPolygon.MaxSupportValue(leftNormal), leftNormal.SupportValue(tangentPoint));

            // Both sides hold only when every vertex lies on the tangent line, as with a point or
            // a segment along it.
            if (rightContains && leftContains)
            {
                return SemiplaneFromSharedTangentContainingDegeneratePolyHelper(containedPolygon, tangentBuddy, tangentVertex2, tangentTypeHint);
            }

            // The right normal is used when it contains the polygon, otherwise the left one; the
            // hint plays no part in this case.
            Orientation2 normal = rightContains ? rightNormal : leftNormal;
            return new Semiplane(normal, normal.SupportValue(tangentPoint));
        }

        /// <summary>
        /// The polygon lies along the tangent, so either normal bounds it and the buddy's position
        /// settles the choice. Example: with Separating, if the buddy's farthest vertex lies beyond
        /// the right normal's offset, the right normal stays; with ContainsBoth the same normal is
        /// reversed so the buddy falls inside.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Semiplane SemiplaneFromSharedTangentContainingDegeneratePolyHelper(ConvexPolygon containedPolygon, ConvexPolygon tangentBuddy, 
            int tangentVertex2, SharedTangentHint tangentTypeHint)
        {
            // The contained polygon lies on the tangent itself, so the buddy picks the side: beyond it when the
            // tangent separates them, within it when the semiplane holds both.
            Vector2 tangentPoint = containedPolygon[0];
            Orientation2 normal = Orientation2.FromDirection(tangentBuddy[tangentVertex2] - tangentPoint).RightwardOrientation;
            bool buddyBeyond = tangentBuddy.MaxSupportValue(normal) > normal.SupportValue(tangentPoint);

            if (buddyBeyond != (tangentTypeHint == SharedTangentHint.Separating))
            {
                normal = normal.ReverseOrientation;
            }

            return new Semiplane(normal, normal.SupportValue(tangentPoint));
        }

        /// <summary>
        /// The edge leaving the vertex is tried first; if the buddy fails the wanted test against
        /// it, the arriving edge's normal is returned without being tested.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Orientation2 SharedVertexTangentHelper(ConvexPolygon containedPolygon, int tangentIndex, ConvexPolygon tangentBuddy, 
            bool wantSeparation)
        {
            // Of the two edges at the shared vertex, take the one whose exterior normal has the buddy beyond it
            // (separation) or within it (containing both).
            Vector2 vertex = containedPolygon[tangentIndex];
            Orientation2 normal = GetExteriorTangentNormalDirection(containedPolygon, tangentIndex, TangentDirection.CounterClockwise);
            // Beyond means the buddy's nearest vertex reaches at least the vertex's offset; within
            // means its farthest vertex goes no further. Both tests allow an approximate tie.
            bool buddyBeyond = Math.GreaterThanOrApproximately(tangentBuddy.MinSupportValue(normal), normal.SupportValue(vertex));
            bool buddyWithin = Math.SmallerThanOrApproximately(tangentBuddy.MaxSupportValue(normal), normal.SupportValue(vertex));

            return (wantSeparation ? buddyBeyond : buddyWithin)
                ? normal
                : GetExteriorTangentNormalDirection(containedPolygon, tangentIndex, TangentDirection.Clockwise);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Orientation2 GetExteriorTangentNormalDirection(ConvexPolygon poly, int vertexIndex, TangentDirection direction)
        {
            // Counter-clockwise: the edge leaving the vertex; clockwise: the edge arriving at it.
            return direction == TangentDirection.CounterClockwise
                ? poly.EdgeExteriorNormal(vertexIndex)
                : poly.EdgeExteriorNormal((vertexIndex + poly.VertexCount - 1) % poly.VertexCount);
        }

        /// <summary>
        /// Cmpute the axis-parallel bounding box of a convex polygon.
        /// </summary>
        /// <param name="polygon"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rect CalculateAABB(ConvexPolygon polygon)
        {
            // Needs at least one vertex; a single vertex gives a box whose min equals its max.
            Vector2 min = polygon[0];
            Vector2 max = polygon[0];
            for (int i = 1; i < polygon.VertexCount; ++i)
            {
                Vector2 vertex = polygon[i];
                min = new Vector2(Math.Min(min.X, vertex.X), Math.Min(min.Y, vertex.Y));
                max = new Vector2(Math.Max(max.X, vertex.X), Math.Max(max.Y, vertex.Y));
            }
            return new Rect(min, max);
        }

        /// <summary>
        /// earlyOut stops the search after the first pair is found; both public wrappers leave it
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryFindCommonTangents(ConvexPolygon polygon1, ConvexPolygon polygon2, 
            CommonTangentsScratchpad scratchpad, CommonTangentType commonTangentType, bool earlyOut = false)
        {
            // The assert is conditional on DEBUG, so in release builds pairs are appended to
            // whatever the scratchpad already holds.
            scratchpad.AssertItIsClear();

            // A single vertex forms no edge, so its tangents come from the other polygon's
            // TangentIndex, and the tangent type does not filter them.
            if (polygon1.VertexCount == 1 || polygon2.VertexCount == 1)
            {
                SinglePointTangentsHelper(polygon1, polygon2, scratchpad);
                return scratchpad.NumberOfTangents > 0;
            }

            return TryFindCommonTangentsWithRotatingCalipers(polygon1, polygon2, scratchpad, commonTangentType, earlyOut);
        }

        /// <summary>
        /// Index 0 stands for the lone vertex; when both polygons have a single vertex, the first
        /// branch runs. A pair that repeats, as when two orientations reach the same vertex, is
        /// stored once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SinglePointTangentsHelper(ConvexPolygon polygon1, ConvexPolygon polygon2, CommonTangentsScratchpad scratchpad)
        {
            // A point's tangents to a polygon are both exterior and interior: one to each side.
            foreach (Geometry.BoundaryOrientation orientation in Geometry.BoundaryOrientationValues)
            {
                if (polygon1.VertexCount == 1)
                {
                    scratchpad.AddUniqueIndicesPair(0, polygon2.TangentIndex(polygon1[0], orientation));
                }
                else
                {
                    scratchpad.AddUniqueIndicesPair(polygon1.TangentIndex(polygon2[0], orientation), 0);
                }
            }
        }

        /// <summary>
        /// Pairs each vertex of the first polygon with the second polygon's tangent vertex in each
        /// boundary orientation, then checks every vertex of both polygons against that line.
        /// Example: per orientation, a 4-vertex and a 5-vertex polygon try 4 lines with up to 9
        /// side tests each.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryFindCommonTangentsWithRotatingCalipers(ConvexPolygon polygon1, ConvexPolygon polygon2, 
            CommonTangentsScratchpad scratchpad, CommonTangentType commonTangentType, bool earlyOut = false)
        {
            // Each vertex of the first polygon, turned about by its tangents to the second: a line is a common tangent
            // when neither polygon crosses it, both on one side (exterior) or on opposite sides (interior).
            for (int i = 0; i < polygon1.VertexCount; ++i)
            {
                foreach (Geometry.BoundaryOrientation orientation in Geometry.BoundaryOrientationValues)
                {
                    int j = polygon2.TangentIndex(polygon1[i], orientation);
                    var tangent = new Segment2(polygon1[i], polygon2[j]);
                    // A zero-length line has no sides to test, so a vertex shared by both polygons
                    // yields no tangent here.
                    if (tangent.From == tangent.To)
                    {
                        continue;
                    }

                    // side2 keeps the first nonzero side seen, and vertices on the line (side
                    // zero) never break tangency. Example: sides 0, 3, 5 pass with side2 = 3,
                    // while 3 then -2 fail.
                    Real side2 = Real.Zero;
                    bool isTangent = true;
                    for (int k = 0; isTangent && k < polygon2.VertexCount; ++k)
                    {
                        Real side = tangent.DirectionToCap(polygon2[k]);
                        isTangent = side == Real.Zero || side2 == Real.Zero || Real.Sign(side) == Real.Sign(side2);
                        side2 = side2 == Real.Zero ? side : side2;
                    }

                    Real side1 = Real.Zero;
                    for (int k = 0; isTangent && k < polygon1.VertexCount; ++k)
                    {
                        Real side = tangent.DirectionToCap(polygon1[k]);
                        isTangent = side == Real.Zero || side1 == Real.Zero || Real.Sign(side) == Real.Sign(side1);
                        side1 = side1 == Real.Zero ? side : side1;
                    }

                    // A polygon lying wholly on the line has side zero and counts as being on the
                    // same side as the other.
                    bool sameSide = side1 == Real.Zero || side2 == Real.Zero || Real.Sign(side1) == Real.Sign(side2);
                    // Exterior tangents need the same side and interior tangents opposite sides; a
                    // failed isTangent rejects the pair either way.
                    if (isTangent && sameSide == (commonTangentType == CommonTangentType.ExteriorTangent))
                    {
                        scratchpad.AddUniqueIndicesPair(i, j);
                        if (earlyOut)
                        {
                            return true;
                        }
                    }
                }
            }

            return scratchpad.NumberOfTangents > 0;
        }
        
        /// <summary>
        /// Expects the candidates in SubsetIndices. Appends the hull vertices between indexFrom and
        /// indexTo in order to ConvexHullIndices: those before the support point, then the support
        /// point, then those after it. Returns the support index, or -1 when no candidate lies on
        /// the kept side. PendingIndices has the same length on return as on entry, and
        /// SubsetIndices is left filtered by the last nested call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int FindSupportTriangleToTheRight(int indexFrom, int indexTo, Collection<Vector2> allPoints,
            ConvexHullScratchpad scratchpad)
        {
            // The candidates arrive in SubsetIndices; keep those strictly to the right of the edge.
            var edge = new Segment2(allPoints[indexFrom], allPoints[indexTo]);
            Collection<int> subset = scratchpad.SubsetIndices;
            int kept = 0;
            // Compaction in place: subset [4, 7, 9] with only 7 and 9 on the kept side becomes [7,
            // 9] once the tail is removed.
            for (int i = 0; i < subset.Count; ++i)
            {
                if (edge.DirectionToCap(allPoints[subset[i]]) < Real.Zero)
                {
                    subset[kept++] = subset[i];
                }
            }
            subset.RemoveRange(kept, subset.Count - kept);

            // With no candidate beyond it, the edge lies on the hull and nothing is added between
            // its ends.
            if (kept == 0)
            {
                return -1;
            }

            // The farthest candidate spans the support triangle; the candidates wait in PendingIndices while each
            // side of the triangle is searched in turn.
            Vector2 direction = edge.To - edge.From;
            int supportIndex = MinimizerIndexFromSubset(allPoints, subset, direction.LeftPerpendicular());

            Collection<int> pending = scratchpad.PendingIndices;
            // pendingStart marks this level's slice of PendingIndices; nested calls push above it
            // and remove only their own slice, so this slice is intact when it is copied back.
            int pendingStart = pending.Count;
            pending.AddRange(subset);

            // This nested call filters SubsetIndices against the first side of the triangle, which
            // is why the saved slice has to be copied back for the second side.
            FindSupportTriangleToTheRight(indexFrom, supportIndex, allPoints, scratchpad);
            scratchpad.ConvexHullIndices.Add(supportIndex);

            subset.Clear();
            for (int i = pendingStart; i < pending.Count; ++i)
            {
                subset.Add(pending[i]);
            }
            FindSupportTriangleToTheRight(supportIndex, indexTo, allPoints, scratchpad);

            // Pop this level's slice, so the caller's slice ends PendingIndices again.
            pending.RemoveRange(pendingStart, pending.Count - pendingStart);
            return supportIndex;
        }

        /// <summary>
        /// Returns a point index rather than a position in the subset, and needs a non-empty
        /// subset; the strict comparison keeps the earliest candidate on ties.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int MinimizerIndexFromSubset(Collection<Vector2> allPoints, Collection<int> subset, Vector2 normal)
        {
            int minimizerIndex = subset[0];
            Real minimum = allPoints[minimizerIndex].Dot(normal);
            for (int i = 1; i < subset.Count; ++i)
            {
                Real value = allPoints[subset[i]].Dot(normal);
                if (value < minimum)
                {
                    minimum = value;
                    minimizerIndex = subset[i];
                }
            }
            return minimizerIndex;
        }

        /// <summary>
        /// Set up a convex hull scratchpad so it is ready to receive algorithm inputs, and return outputs.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="scratchpad"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeConvexHullScratchpad(Collection<Vector2> points, ConvexHullScratchpad scratchpad)
        {
            // Clear sets OriginalRightMostIndex to -1; it is reset to 0 here, so an empty point
            // set leaves it at 0.
            scratchpad.Clear();

            scratchpad.OriginalRightMostIndex = 0;
            for (int i = 0; i < points.Count; ++i)
            {
                scratchpad.SubsetIndices.Add(i);
                // The strict comparison keeps the first index with the greatest X, e.g. X values
                // 1, 3, 3 give index 1.
                if (points[i].X > points[scratchpad.OriginalRightMostIndex].X)
                {
                    scratchpad.OriginalRightMostIndex = i;
                }
            }
        }
    }
}

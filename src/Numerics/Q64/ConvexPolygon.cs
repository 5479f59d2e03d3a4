/*
 * Stores a convex polygon as a ring of fixed-point vertices and answers geometric queries against
 * it: containment, support points, tangents, segment, rect and ray intersection, and distances.
 * Vertices come in through SetFromPointCloud, which copies the hull that ConvexAlgorithms reports
 * through the scratchpad, or through SetFromRect. Both then cache the index of the vertex with the
 * largest x as RightMostIndex, and IntersectsRect refreshes that cache as a side effect. Edges run
 * from each vertex to the next, wrapping at the end, and EdgeExteriorNormal treats the right side
 * of each edge as outside, which matches counterclockwise order. Most queries are linear scans
 * over the vertices, and several assert on vertex counts before indexing.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Carbon.Core.Algorithms;
using Carbon.Core.Collections;

using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Core.Numerics.Q64
{
    public class ConvexPolygon
    {
        /// <summary>
        /// Vertex ring in edge order: edge i joins vertex i to vertex i+1, and the last vertex
        /// joins back to vertex 0.
        /// </summary>
        private readonly Collection<Vector2> mVertices = new Collection<Vector2>();

        /// <summary>
        /// Cached index of the vertex with the largest x, read by RightMostIndex, and -1 while
        /// there are no vertices. Only ClearVertices, SetFromPointCloud, SetFromRect and
        /// IntersectsRect write it, so any other change to the vertices leaves it as it was.
        /// </summary>
        private int mExtremeVertexIndex = -1;

        #region Properties

        public int LeftMostIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                Validation.Assert(VertexCount > 0);

                // Recomputed on every read by a linear scan along the negative x axis. On ties the
                // lowest index wins, because SupportIndex keeps the first maximum.
                return SupportIndex(Orientation2.LocalBack);
            }
        }

        public int RightMostIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                Validation.Assert(VertexCount > 0);

                // Returns the cached value without scanning, so it is only as current as the last
                // call that set it.
                return mExtremeVertexIndex;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                // Any value is accepted while the polygon is empty; otherwise the index must
                // address an existing vertex.
                Validation.Assert(VertexCount == 0 || value >= 0 && value < VertexCount);

                mExtremeVertexIndex = value;
            }
        }

        public Collection<Vector2> Points
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mVertices;
        }

        public int VertexCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mVertices.Count;
        }

        public Vector2 this[int index]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Indices do not wrap here; callers that step around the ring apply the modulo
                // themselves, as Edge does.
                Validation.Assert(index >= 0 && index < VertexCount);

                return mVertices[index];
            }
        }

        #endregion

        #region Factories

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetFromPointCloud(ConvexPolygon polygon, Collection<Vector2> points, ConvexHullScratchpad scratchpad)
        {
            Validation.Assert(points.Count >= 3);

            // The hull comes back as indices into points through scratchpad.ConvexHullIndices,
            // which the loop below reads. The scratchpad must therefore not be used for another
            // hull between these two steps.
            ConvexAlgorithms.FindConvexHullIndices(points, scratchpad);

            // Clears through ClearVertices so the cached extreme index is reset before the copy.
            polygon.ClearVertices();
            foreach (int index in scratchpad.ConvexHullIndices)
            {
                // Vertices are copied in the order the hull indices list them, and that order
                // becomes the edge order.
                polygon.mVertices.Add(points[index]);
            }

            // LocalForward projects each vertex onto its x coordinate, so this caches the first
            // vertex with the largest x.
            polygon.RightMostIndex = polygon.SupportIndex(Orientation2.LocalForward);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ConvexPolygon CreateEmpty(int vertexCapacity)
        {
            var emptyPolygon = new ConvexPolygon();

            // Adds vertexCapacity placeholder vertices and then clears them. The returned polygon
            // has no vertices, and RightMostIndex stays -1.
            for (int i = 0; i < vertexCapacity; i++)
            {
                emptyPolygon.mVertices.Add(Vector2.Zero);
            }

            emptyPolygon.mVertices.Clear();

            return emptyPolygon;
        }

        #endregion

        #region Vertex Mods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearVertices()
        {
            mVertices.Clear();
            // Written straight to the field. The setter's assert would also accept -1 here, since
            // the collection is already empty.
            mExtremeVertexIndex = -1;
        }

        #endregion

        #region Simple Geometry

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFromRect(Rect rect)
        {
            // One vertex per rect corner, in the order Min, MaxMinCorner, Max, MinMaxCorner,
            // giving a four-vertex ring.
            mVertices.Clear();
            mVertices.Add(rect.Min);
            mVertices.Add(rect.MaxMinCorner);
            mVertices.Add(rect.Max);
            mVertices.Add(rect.MinMaxCorner);

            // Refreshes the cache after the four corners replace any earlier vertices.
            RightMostIndex = SupportIndex(Orientation2.LocalForward);
        }

        /// <returns>The point that is farthest away from this convex in the given direction.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 SupportPoint(Orientation2 supportDirection)
        {
            // Linear scan; when several vertices tie, the lowest index wins.
            return this[SupportIndex(supportDirection)];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IntersectsSegment(Segment2 segment)
        {
            //The segment intersects the polygon if and only if one of its endpoints
            //is contained in the polygon, or if it intersects an edge of the polygon.

            return ContainsPoint(segment.A) ||
                   ContainsPoint(segment.B) ||
                   IntersectsNonContainedSegment(segment);
        }

        /// <returns>
        /// Whether the segment intersects the polygon, under the assumption that none
        /// of the segment's endpoints is contained in the polygon (or touching it).
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IntersectsNonContainedSegment(Segment2 segment)
        {
            Validation.Assert(VertexCount >= 3);

            // Starts at the edge after the leftmost vertex. Every edge is still tested exactly
            // once, so the start only changes which edge is tried first, not the answer. Finding
            // LeftMostIndex costs one extra scan per call.
            int backEdgeStartIndex = (LeftMostIndex + 1) % VertexCount;

            for (int offset = 0; offset < VertexCount; offset++)
            {
                var currentEdge = Edge((backEdgeStartIndex + offset) % VertexCount);

                // A single crossing edge is enough, so the scan stops at the first one.
                if (Geometry.SegmentsIntersect(segment, currentEdge))
                {
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IntersectsRect(Rect rect)
        {
            //The strategy here:
            //  (1) If a rect corner is contained in the polygon, they intersect.
            //  (2) Otherwise, they are separated if the polygon's bounding box misses the rect,
            //      or if all rect corners lie outside of one of the polygon's edges.

            bool touchesRectCorner =
                ContainsPoint(rect.MinMaxCorner) ||
                ContainsPoint(rect.Max) ||
                ContainsPoint(rect.Min) ||
                ContainsPoint(rect.MaxMinCorner);

            // Early out: a corner inside or on the polygon already proves overlap, so no bounds or
            // axis work is needed.
            if (touchesRectCorner)
            {
                return true;
            }

            Validation.Assert(VertexCount > 0);
            Vector2 firstVertex = mVertices[0];

            // From here the polygon's bounding box is rebuilt. RightMostIndex is recomputed along
            // the way as the first vertex with the largest x, the same choice
            // SupportIndex(LocalForward) makes.
            RightMostIndex = 0;

            Real leftmostX = firstVertex.x;
            Real bottommostY = firstVertex.y;
            Real rightmostX = firstVertex.x;
            Real topmostY = firstVertex.y;

            // The else-if is enough because both limits start at vertex 0's coordinate: a vertex
            // that lowers the minimum cannot also raise the maximum. The y limits use the same
            // pattern.
            for (int i = 1; i < mVertices.Count; i++)
            {
                var vertex = mVertices[i];

                if (vertex.x < leftmostX)
                {
                    leftmostX = vertex.x;
                }
                else if (vertex.x > rightmostX)
                {
                    rightmostX = vertex.x;
                    RightMostIndex = i;
                }

                if (vertex.y < bottommostY)
                {
                    bottommostY = vertex.y;
                }
                else if (vertex.y > topmostY)
                {
                    topmostY = vertex.y;
                }
            }

            // Separating-axis test on the rect's own axes: the polygon's x and y extents are
            // compared with the rect's edges. Example: a polygon spanning x in 5 to 7 is separated
            // from a rect whose Max.x is 3. The comparisons are strict, so boxes that only touch
            // stay candidates.
            bool boundsSeparated = leftmostX > rect.Max.x ||
                                   rightmostX < rect.MinMaxCorner.x ||
                                   bottommostY > rect.MinMaxCorner.y ||
                                   topmostY < rect.Min.y;

            if (boundsSeparated)
            {
                return false;
            }

            // The remaining axes are the polygon's edge normals. The rect is separated when all
            // four corners lie strictly beyond one edge's line. Together with the bounds check,
            // this covers every candidate separating axis for a convex polygon against an
            // axis-aligned rect.
            for (int i = 0; i < VertexCount; i++)
            {
                var normal = EdgeExteriorNormal(i);
                // The edge's start vertex lies on the edge line, so its projection is the line's
                // offset along the exterior normal.
                var edgeSupportValue = normal.SupportValue(mVertices[i]);

                bool cornersOutside =
                    normal.SupportValue(rect.MinMaxCorner) > edgeSupportValue &&
                    normal.SupportValue(rect.Max) > edgeSupportValue &&
                    normal.SupportValue(rect.Min) > edgeSupportValue &&
                    normal.SupportValue(rect.MaxMinCorner) > edgeSupportValue;

                if (cornersOutside)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the edge hit nearest to rayOrigin, measured along the ray, and leaves hitPoint
        /// at zero when nothing is hit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RaycastHits(Vector2 rayOrigin, Orientation2 rayDirection, out Vector2 hitPoint)
        {
            Validation.Assert(!ContainsPoint(rayOrigin));

            //This works by converting the raycast to an intersection with a far point,
            //e.g. distanceFromOrigin * rayDirection, and keeping the edge hit nearest to the origin.

            Validation.Assert(VertexCount >= 3);

            // The ray is cut to a segment 4096 units long (1 << 12), so edges farther than that
            // from rayOrigin are never reported.
            const long magnifier = 1 << 12;
            Segment2 segment = new Segment2(rayOrigin, rayOrigin + rayDirection.Forward * (Real)magnifier);

            int backEdgeStartIndex = (LeftMostIndex + 1) % VertexCount;

            bool hit = false;
            Real nearestSqrDistance = Real.Zero;

            hitPoint = Vector2.Zero;

            for (int offset = 0; offset < VertexCount; offset++)
            {
                var currentEdge = Edge((backEdgeStartIndex + offset) % VertexCount);

                if (Geometry.SegmentsIntersect(segment, currentEdge, out Vector2 edgeHitPoint))
                {
                    // Squared distances rank hits the same way as distances do, so no square root
                    // is taken.
                    Real sqrDistance = (edgeHitPoint - rayOrigin).SqrMagnitude;

                    // The !hit test stops the Zero seed from ever winning. A later hit replaces
                    // the stored one only when strictly nearer, so a tie keeps the edge met first.
                    if (!hit || sqrDistance < nearestSqrDistance)
                    {
                        hit = true;
                        nearestSqrDistance = sqrDistance;
                        hitPoint = edgeHitPoint;
                    }
                }
            }

            return hit;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int SupportIndex(Orientation2 supportDirection)
        {
            Validation.Assert(VertexCount > 0);

            // Seeded with vertex 0 and replaced only by a strictly larger value, so ties return
            // the lowest index. Example: vertices (0,0), (2,1) and (2,-1) along LocalForward give
            // values 0, 2 and 2, and the result is 1.
            Real bestSupportValue = supportDirection.SupportValue(mVertices[0]);
            int bestIndex = 0;

            int vertexCount = mVertices.Count;

            for (int i = 1; i < vertexCount; i++)
            {
                Real supportValue = supportDirection.SupportValue(mVertices[i]);

                if (supportValue > bestSupportValue)
                {
                    bestSupportValue = supportValue;
                    bestIndex = i;
                }
            }

            return bestIndex;
        }
        #endregion

        #region Fancy Geometry

        /// <returns>The squared distance from a given point to the polygon, where the point is not inside the polygon.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real SqrDistanceToPoint(Vector2 point)
        {
            // Scans every edge for the nearest boundary point and computes the inside flag
            // alongside it. The flag must be false, and ContainsPoint counts boundary points as
            // inside, so a point on the boundary also trips the assert.
            Vector2 closestPoint = ClosestPointOnBoundaryTo(point, out bool pointIsInside);
            Validation.Assert(!pointIsInside);

            return (closestPoint - point).SqrMagnitude;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DistanceToPoint(Vector2 point)
        {
            // Square root of the boundary distance, with the same outside-only precondition.
            return Math.Sqrt(SqrDistanceToPoint(point));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DistanceToSegment(Segment2 segment)
        {
            // Any intersection, including an endpoint inside the polygon, counts as distance zero.
            // It also guarantees that both endpoints are outside for the SqrDistanceToPoint calls
            // below, which assert on that.
            if (IntersectsSegment(segment))
            {
                return (Real)0L;
            }

            // When a segment misses a convex polygon, the nearest pair of points has a segment
            // endpoint or a polygon vertex on one side. Testing the endpoints against the polygon
            // and the vertices against the segment therefore covers every case.
            Real minDistanceSq = Real.Min(SqrDistanceToPoint(segment.A), SqrDistanceToPoint(segment.B));

            for (int i = 0; i < VertexCount; i++)
            {
                Vector2 vertex = this[i];

                minDistanceSq = Real.Min(minDistanceSq, (segment.ClosestPointInSegmentTo(vertex) - vertex).SqrMagnitude);
            }

            return Math.Sqrt(minDistanceSq);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 PointAtMinimumDistanceClosestTo(Vector2 point, Real minimumDistance)
        {
            Vector2 closestPoint = ClosestPointOnBoundaryTo(point, out bool pointIsInside);
            Validation.Assert(!pointIsInside);

            // This is the direction from the nearest boundary point out to the query point. The
            // result lies minimumDistance along it from the boundary, so it can be nearer or
            // farther than point itself.
            Orientation2 outwardDirection = Orientation2.FromDirection(point - closestPoint);

            return closestPoint + outwardDirection.Forward * minimumDistance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsPoint(Vector2 point)
        {
            Validation.Assert(VertexCount > 0);

            Real Cross(Vector2 from, Vector2 to, Vector2 at)
            {
                Vector2 edge = to - from;
                Vector2 offset = at - from;

                return edge.x * offset.y - edge.y * offset.x;
            }

            // The sign of each edge-to-point cross product tells which side of that edge the point
            // lies on. The point is outside exactly when both a positive and a negative value
            // appear, so either winding works and a zero on an edge counts as inside. Vertices 0
            // and 1 are read before the loop.
            Real maxCross = Cross(mVertices[0], mVertices[0 + 1], point);
            Real minCross = maxCross;

            // Example: the unit square (0,0), (1,0), (1,1), (0,1) with point (2, 0.5) gives 0.5
            // for edge 0 and -1 for edge 1, so the loop returns false at i = 1.
            for (int i = 1; i < VertexCount; i++)
            {
                Real cross = Cross(mVertices[i], mVertices[(i + 1) % VertexCount], point);

                maxCross = Real.Max(maxCross, cross);
                minCross = Real.Min(minCross, cross);

                if (maxCross > (Real)0L && minCross < (Real)0L)
                {
                    return false;
                }
            }


            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int TangentIndex(Vector2 tangentMeet, Geometry.BoundaryOrientation tangentToMeetBoundaryOrientation)
        {
            //The tangent vertex is the one that all other vertices lie on one side of,
            //as seen from tangentMeet. The side is given by the boundary orientation.

            Validation.Assert(VertexCount > 0);

            // Keeps one running candidate and compares each later vertex against it, both as seen
            // from tangentMeet.
            int tangentIndex = 0;

            for (int i = 1; i < VertexCount; i++)
            {
                Vector2 toTangent = this[tangentIndex] - tangentMeet;
                Vector2 toCandidate = this[i] - tangentMeet;

                Real cross = toTangent.x * toCandidate.y - toTangent.y * toCandidate.x;

                // With Positive, a vertex replaces the candidate when it lies counterclockwise of
                // it (positive cross). With Negative, it replaces the candidate when it lies
                // clockwise. Collinear vertices, with a zero cross, leave the earlier index in
                // place.
                bool candidateIsFurther = tangentToMeetBoundaryOrientation == Geometry.BoundaryOrientation.Positive
                    ? cross > Real.Zero
                    : cross < Real.Zero;

                if (candidateIsFurther)
                {
                    tangentIndex = i;
                }
            }

            return tangentIndex;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static MinimizerArgs CreateMinimizerArgsForPoint(Vector2 point)
        {
            // Only Point is written. Segment shares its storage in the explicit layout, so it must
            // not be read from this value.
            return new MinimizerArgs()
            {
                UsePoint = true,
                Point = point
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static MinimizerArgs CreateMinimizerArgsForSegment(Segment2 segment)
        {
            // Only Segment is written, over the same bytes Point would use, and UsePoint is false
            // so readers take the segment branch.
            return new MinimizerArgs()
            {
                UsePoint = false,
                Segment = segment
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real GenericSqDistanceFunction(int vertexIndex, MinimizerArgs minimizerArg)
        {
            // Dispatches on UsePoint to the squared distance from vertex vertexIndex either to the
            // point or to the nearest point of the segment.
            return minimizerArg.UsePoint ?
                PointSqDistanceFunction(this[vertexIndex], minimizerArg.Point) : SegmentSqDistanceFunction(this[vertexIndex], minimizerArg.Segment);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Vector2 GenericSqDistanceGradient(int vertexIndex, MinimizerArgs minimizerArg)
        {
            return minimizerArg.UsePoint ?
                PointSqDistanceGradient(this[vertexIndex], minimizerArg.Point) : SegmentSqDistanceGradient(this[vertexIndex], minimizerArg.Segment);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real SegmentSqDistanceFunction(Vector2 pointArg, Segment2 definingSegment)
        {
            return (pointArg - definingSegment.ClosestPointInSegmentTo(pointArg)).SqrMagnitude;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real PointSqDistanceFunction(Vector2 pointArg, Vector2 definingPoint)
        {
            return (definingPoint - pointArg).SqrMagnitude;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 SegmentSqDistanceGradient(Vector2 pointArg, Segment2 definingSegment)
        {
            Vector2 closestPointOnSegment = definingSegment.ClosestPointInSegmentTo(pointArg);

            // Twice the vector from the segment's nearest point to pointArg.
            return (Real)2L * (pointArg - closestPointOnSegment);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 PointSqDistanceGradient(Vector2 pointArg, Vector2 definingPoint)
        {
            // Twice the vector from pointArg to definingPoint.
            return (Real)2L * (definingPoint - pointArg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int MinimizingVertex(MinimizerArgs minimizerArgument, out Real minDistanceSq, out bool globalMinimizerOnPolygon)
        {
            Validation.Assert(VertexCount > 1);

            Vector2 minimumVertex;

            // The starting target for the walk is the point itself, or for a segment a vector
            // computed from it relative to vertex 0.
            if (minimizerArgument.UsePoint)
            {
                minimumVertex = minimizerArgument.Point;
            }
            else
            {
                var segment = minimizerArgument.Segment;

                if (!ContainsPoint(segment.A))
                {
                    minimumVertex = segment.ClosestPointInSegmentTo(segment.A) - this[0];
                }
                else
                {
                    minimumVertex = new Segment2(this[0], this[1]).ClosestPointInSegmentTo(segment.B);
                    minimumVertex = minimumVertex - this[0];

                    // When segment.A is inside, the method returns index 0 with zero distance and
                    // the on-polygon flag set, skipping the walk.
                    globalMinimizerOnPolygon = true;

                    minDistanceSq = (Real)0;

                    return 0;
                }
            }

            // A starting target inside or on the polygon ends the search with zero distance and
            // the on-polygon flag set.
            if (ContainsPoint(minimumVertex))
            {
                globalMinimizerOnPolygon = true;

                minDistanceSq = (Real)0L;

                //The 0'th vertex is here completely arbitrary - it won't ever be used.
                return 0;
            }

            globalMinimizerOnPolygon = false;

            //Try to find a vertex that will allow us to go further away from the minimizerArgument.
            int minimizerVertex = SupportIndex(Orientation2.FromDirection(minimumVertex - this[0]));

            // Search direction for the walk: from the current vertex toward the current target.
            Segment2 segmentFromMinimizer = new Segment2(this[minimizerVertex], minimumVertex);

            // Walks the ring. It steps to the next vertex while the current vertex minus the next
            // one projects positively on the search direction, and otherwise tries the previous
            // vertex with the reversed direction. It stops once neither step is positive, and each
            // step rebuilds the target and segmentFromMinimizer from the new vertex.
            while (true)
            {
                var gradientAtMinimizer = segmentFromMinimizer.Direction.SupportValue(this[minimizerVertex] - this[(minimizerVertex + 1) % VertexCount]);

                if (gradientAtMinimizer > Real.Zero)
                {
                    minimizerVertex = (minimizerVertex + 1) % VertexCount;

                    minimumVertex = segmentFromMinimizer.Direction.Forward * gradientAtMinimizer + this[minimizerVertex];
                    segmentFromMinimizer = new Segment2(this[minimizerVertex], minimumVertex);

                    continue;
                }

                Validation.Assert(gradientAtMinimizer.RawValue <= 0L);

                gradientAtMinimizer = segmentFromMinimizer.Direction.ReverseOrientation.SupportValue(this[minimizerVertex] - this[(minimizerVertex - 1 + VertexCount) % VertexCount]);

                if (gradientAtMinimizer > Real.Zero)
                {
                    minimizerVertex = (minimizerVertex - 1 + VertexCount) % VertexCount;

                    minimumVertex = segmentFromMinimizer.Direction.Back * gradientAtMinimizer + this[minimizerVertex];
                    segmentFromMinimizer = new Segment2(this[minimizerVertex], minimumVertex);

                    continue;
                }

                Validation.Assert(gradientAtMinimizer.RawValue <= 0L);

                // After the walk, each line may move one step to a neighbour, namely when the
                // difference to it has a negative component along the rightward normal of the
                // search direction. The first line tests the next vertex, and the second tests the
                // previous one from wherever the first line left it.
                minimizerVertex = segmentFromMinimizer.Direction.RightwardOrientation.SupportValue(this[minimizerVertex] - this[(minimizerVertex + 1) % VertexCount]) >= Real.Zero ? minimizerVertex : (minimizerVertex + 1) % VertexCount;
                minimizerVertex = segmentFromMinimizer.Direction.RightwardOrientation.SupportValue(this[minimizerVertex] - this[(minimizerVertex - 1 + VertexCount) % VertexCount]) >= Real.Zero ? minimizerVertex : (minimizerVertex - 1 + VertexCount) % VertexCount;

                // The distance is measured from the chosen vertex to the original argument, not to
                // the walked target.
                minDistanceSq = GenericSqDistanceFunction(minimizerVertex, minimizerArgument);

                Validation.Assert
                (
                    GenericSqDistanceFunction(minimizerVertex, minimizerArgument) == (minimumVertex - this[minimizerVertex]).SqrMagnitude
                );

                return minimizerVertex;
            }
        }

        /// <summary>
        /// Explicit layout puts Point and Segment at the same offset, so they overlap. UsePoint
        /// says which one was written, and only that one holds meaningful data.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct MinimizerArgs
        {
            [FieldOffset(0)] public bool UsePoint;
            [FieldOffset(1)] public Vector2 Point;
            [FieldOffset(1)] public Segment2 Segment;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Semiplane GetContainingTangentSemiplane(Vector2 fromPoint, Geometry.BoundaryOrientation orientation, out Vector2 tangentPoint)
        {
            // The tangent vertex chosen for this orientation is also handed back through
            // tangentPoint.
            tangentPoint = this[TangentIndex(fromPoint, orientation)];

            //The semiplane is bounded by the tangent line, its normal points towards the polygon.
            var tangentDirection = Orientation2.FromDirection(tangentPoint - fromPoint);
            // Positive takes the right-hand normal of the direction toward the tangent point, and
            // Negative the left-hand one.
            var outwardNormal = orientation == Geometry.BoundaryOrientation.Positive
                ? tangentDirection.RightwardOrientation
                : tangentDirection.LeftwardOrientation;

            // The offset is fromPoint's own support value, so the boundary line passes through
            // fromPoint. Being perpendicular to the normal, it also passes through tangentPoint.
            return new Semiplane(outwardNormal, outwardNormal.SupportValue(fromPoint));
        }

        #endregion

        #region Geometry
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real MaxSupportValue(Orientation2 direction)
        {
            // Same linear scan as SupportIndex; only the value is used here.
            WalkSearchSupportPoint(direction, out int supportIndex, out Real supportValue);

            return supportValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real MinSupportValue(Orientation2 direction)
        {
            // The smallest projection is the negated largest projection along the reversed
            // direction. Example: x values 1, 4 and 2 along LocalForward become -1, -4 and -2
            // along the reverse; the maximum is -1, returned as 1.
            WalkSearchSupportPoint(direction.ReverseOrientation, out int supportIndex, out Real supportValue);

            return -supportValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WalkSearchSupportPoint(Orientation2 direction, out int supportIndex, out Real supportValue)
        {
            Validation.Assert(VertexCount > 0, "Can't compute support point for an empty Convex Polygon.");

            Validation.Assert(mVertices.Count > 0);

            // Seeded with vertex 0 and replaced only on a strictly larger value, so ties keep the
            // lowest index.
            supportValue = direction.SupportValue(mVertices[0]);
            supportIndex = 0;

            int vertexCount = mVertices.Count;

            for (int i = 1; i < vertexCount; i++)
            {
                Real supportValueAtI = direction.SupportValue(mVertices[i]);

                if (supportValueAtI > supportValue)
                {
                    supportValue = supportValueAtI;
                    supportIndex = i;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Vector2 ClosestPointOnBoundaryTo(Vector2 point, out bool pointIsInside)
        {
            Validation.Assert(VertexCount >= 3);

            // The flag is computed separately from the edge scan. The returned point is the
            // nearest boundary point either way.
            pointIsInside = ContainsPoint(point);

            // Starts from edge 0 and keeps a later edge only when it is strictly nearer, so equal
            // distances keep the earliest edge.
            Vector2 closestPoint = Edge(0).ClosestPointInSegmentTo(point);
            Real minDistanceSq = (closestPoint - point).SqrMagnitude;

            for (int i = 1; i < VertexCount; i++)
            {
                Vector2 candidate = Edge(i).ClosestPointInSegmentTo(point);
                Real sqrDist = (candidate - point).SqrMagnitude;

                if (sqrDist < minDistanceSq)
                {
                    closestPoint = candidate;
                    minDistanceSq = sqrDist;
                }
            }

            return closestPoint;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Segment2 Edge(int index)
        {
            // The modulo closes the ring. Example: with 4 vertices, Edge(3) joins vertex 3 to
            // vertex 0.
            return new Segment2(this[index], this[(index + 1) % VertexCount]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Orientation2 EdgeExteriorNormal(int index)
        {
            // Example: an edge from (0,0) to (1,0) has direction (1,0) and right-hand normal
            // (0,-1). The exterior is below it, as it is for a counterclockwise ring.
            return Edge(index).Direction.RightwardOrientation;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SegmentIntersectsAcrossHelper(Segment2 segment, Orientation2 segmentDirection)
        {
            var segmentA = segmentDirection.SupportValue(segment.A);

            // An endpoint that projects to exactly zero is treated as not crossing, whatever the
            // other endpoint gives.
            if (segmentA == Real.Zero) { return false; }

            var segmentB = segmentDirection.SupportValue(segment.B);

            // Otherwise the endpoints cross when their projections have different signs.
            return Real.Sign(segmentA) != Real.Sign(segmentB);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EdgeContainsPointHelper(int edgeIndex, Vector2 point)
        {
            var edgeDirection = Edge(edgeIndex).Direction;

            var supportValueAtStart = edgeDirection.SupportValue(point - mVertices[edgeIndex]);
            var supportValueAtEnd = edgeDirection.ReverseOrientation.SupportValue(point - mVertices[(edgeIndex + 1) % VertexCount]);
            var normalSupportValue = edgeDirection.RightwardOrientation.SupportValue(point - mVertices[edgeIndex]);

            // The point must lie on the edge's line (zero normal component), project forward from
            // the start and project backward from the end, that is, lie between the two vertices
            // inclusive. Example: edge (0,0)-(2,0) and point (1,0) give 1, 1 and 0, so the point
            // is on the edge.
            return normalSupportValue == Real.Zero && supportValueAtStart >= Real.Zero && supportValueAtEnd >= Real.Zero;
        }

        #endregion
    }
}

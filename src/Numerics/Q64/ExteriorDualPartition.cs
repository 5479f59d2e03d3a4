/*
 * Collects obstacles together with semiplanes built around a reference point, so that obstacle
 * queries can first be answered cheaply. A point or segment lying inside every semiplane is
 * reported clear without touching the obstacles, and only otherwise are the obstacles tested one
 * by one. The obstacle overload of AddSeparatingPlane stores both the obstacle and a semiplane
 * built from it. The other overload stores a semiplane alone, so the two lists need not have equal
 * lengths. Clear empties both.
 */
using System.Linq;
using System.Runtime.CompilerServices;

using Carbon.Core.Collections;

using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// Essentially a CompoundSemiplane that also remembers the obstacles that
    /// define the semiplanes. Does not have identity semantics (i.e. can be reoriented, assigned, etc.)
    /// </summary>
    public class ExteriorDualPartition
    {
        /// <summary>
        /// Starting capacity hint for the obstacle list; the semiplane list starts one smaller.
        /// </summary>
        private const int kExpectedObstacleCount = 8;

        private Collection<Semiplane> mSemiplanes = new Collection<Semiplane>(kExpectedObstacleCount - 1);
        private Collection<ConvexBase> mObstacles = new Collection<ConvexBase>(kExpectedObstacleCount);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddSeparatingPlane(Vector2 referencePoint, ConvexBase obstacle)
        {
            // The obstacle is kept even when the semiplane built below fails to exclude it, so
            // later exact tests still see it.
            mObstacles.Add(obstacle);

            (_, Vector2 sepParallel, Rect tightBox) = Geometry2D.MinimumTranslation(obstacle, referencePoint);

            // The box is normalised before its corner Px is compared with its left and right
            // edges.
            tightBox.Normalize();

            // A zero separation vector falls back to left or right, depending on whether Px sits
            // on the box's left edge.
            var sepDirection = Orientation2.FromDirectionOrDefault(sepParallel, tightBox.Px == tightBox.Left ? Orientation2.LocalLeft : Orientation2.LocalRight);

            Validation.Assert(Orientation2.FromDirection(sepParallel) == sepDirection);
            Validation.Assert(sepDirection != Orientation2.LocalLeft || tightBox.Px == tightBox.Left);
            Validation.Assert(sepDirection != Orientation2.LocalRight || tightBox.Px == tightBox.Right);

            //Move a very little beyond the box wrt to the reference point
            var extraDist = tightBox.Px.To(referencePoint + sepParallel).SqrMagnitude.SquareRoot() * Real.Epsilon;

            // The offset is the obstacle's smallest projection on the separation direction, minus
            // a margin of Real.Epsilon times the distance from Px to referencePoint + sepParallel.
            Semiplane semiplane = new Semiplane(referencePoint, sepDirection, obstacle.MinSupportValue(sepDirection) - extraDist);

            Validation.Assert(semiplane.Contains(referencePoint));

            // True only when the new semiplane contains no part of the obstacle; the semiplane is
            // added either way.
            var result = !semiplane.ContainsAny(obstacle);

            mSemiplanes.Add(semiplane);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddSeparatingPlane(Vector2 referencePoint, Orientation2 semiplaneOutwardNormal, Real semiplaneSupportValue)
        {
            Semiplane semiplane = new Semiplane(referencePoint, semiplaneOutwardNormal, semiplaneSupportValue);

            Validation.Assert(semiplane.Contains(referencePoint));

            mSemiplanes.Add(semiplane);

            // Always returns false, and no obstacle is recorded for this semiplane.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            mObstacles.Clear();
            mSemiplanes.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PointIntersectsObstacles(Vector2 point)
        {
            // Enumerable.All is true on an empty list, so with no semiplanes every point is
            // reported clear without checking any obstacle.
            if (mSemiplanes.All(sp => sp.GetSide(point) == Semiplane.Side.Inside))
            {
                return false;
            }

            return mObstacles.Any(ob => ob.ContainsPoint(point));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SegmentIntersectsObstacles(Segment2 segment)
        {
            // Each semiplane is convex, so when both endpoints are inside all of them the whole
            // segment is too and counts as clear.
            if (mSemiplanes.All(sp => sp.GetSide(segment.A) == Semiplane.Side.Inside && sp.GetSide(segment.B) == Semiplane.Side.Inside))
            {
                return false;
            }

            return mObstacles.Any(ob => ob.IntersectsSegment(segment));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindSegmentIntersectionPoint(Segment2 segment, out Vector2 intersectionPoint)
        {
            intersectionPoint = Vector2.Zero;

            if (mSemiplanes.All(sp => sp.GetSide(segment.A) == Semiplane.Side.Inside && sp.GetSide(segment.B) == Semiplane.Side.Inside))
            {
                return false;
            }

            bool found = false;
            Real nearestSqrDistance = Real.Zero;

            foreach (var obstacle in mObstacles)
            {
                // An obstacle containing segment.A yields A itself at once, since nothing can be
                // nearer to A.
                if (obstacle.ContainsPoint(segment.A))
                {
                    intersectionPoint = segment.A;
                    return true;
                }

                int vertexCount = obstacle.VertexCount;

                for (int i = 0; i < vertexCount; i++)
                {
                    var edge = Segment2.FromCap(obstacle[i], obstacle[(i + 1) % vertexCount]);

                    if (Geometry.SegmentsIntersect(segment, edge, out Vector2 edgePoint))
                    {
                        Real sqrDistance = (edgePoint - segment.A).SqrMagnitude;

                        // Keeps the edge hit nearest to segment.A across all obstacles; ties keep
                        // the one found first.
                        if (!found || sqrDistance < nearestSqrDistance)
                        {
                            found = true;
                            nearestSqrDistance = sqrDistance;
                            intersectionPoint = edgePoint;
                        }
                    }
                }
            }

            return found;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainedInAnySemiplane(Vector2 referencePoint, out Semiplane containingSemiplane)
        {
            // Returns the first match in insertion order.
            foreach (var semiplane in mSemiplanes)
            {
                if (semiplane.Contains(referencePoint))
                {
                    containingSemiplane = semiplane;

                    return true;
                }
            }

            // ExtremeSemiplane fills the out parameter when nothing matches, including when the
            // list is empty.
            containingSemiplane = Semiplane.ExtremeSemiplane;

            return false;
        }
    }
}

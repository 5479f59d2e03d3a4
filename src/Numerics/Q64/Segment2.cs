/*
 * Models a directed 2D line segment from From to To and answers distance, projection and side
 * queries against points and other segments. Point queries go through ClosestPointInSegmentTo,
 * which projects onto the unit DirectionVector and clamps to the endpoints. DistanceToPoint, its
 * squared form and the parallel fallback of both segment-to-segment routines all build on that
 * method. Side tests use the Direction orientation and its rightward or leftward normals, while
 * DirectionToCap gives a signed cross product for left checks. Equality compares ends in order, so
 * reversing a segment produces an unequal value.
 */
using System;
using System.Runtime.CompilerServices;


namespace Carbon.Core.Numerics.Q64
{
    public struct Segment2 : IEquatable<Segment2>
    {
        /// <summary>
        /// A fixed segment with both ends at (-1,-1); == against it matches only a segment whose
        /// two ends are both exactly (-1,-1).
        /// </summary>
        public static readonly Segment2 DefaultInvalid = new Segment2(Vector2.CreateFromInts(-1, -1), Vector2.CreateFromInts(-1, -1));
        /// <summary>
        /// Readonly, so a segment changes only by building a new one.
        /// </summary>
        public readonly Vector2 From, To;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Segment2(Vector2 from, Vector2 to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// Get the closest point in this segment to the given point.  If the closest point is not one of the endpoints, then the segment is "super-pointy" at that point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 ClosestPointInSegmentTo(Vector2 point)
        {
            // http://answers.unity3d.com/questions/324297/which-transform-is-closer-to-a-point.html

            var otherToTarget = point - From;
            // The offset from From is dotted with the unit direction, giving the signed distance
            // along the segment to the point's foot. For From (0,0), To (4,0) and point (2,3) this
            // is 2, inside [0, 4], so the result is (2,0); a point (-1,5) gives -1 and returns
            // From.
            var projectedLength = otherToTarget.Dot(DirectionVector);

            if (projectedLength < 0)
            {
                // Closest point was From
                return From;
            }

            // Because DirectionVector has unit length, projectedLength is in the same units as
            // Length, so exceeding Length means the foot lies past To.
            if (projectedLength > Length)
            {
                // Closest point was To
                return To;
            }

            // Rebuilds the foot point by stepping projectedLength along the unit direction from
            // From.
            var projected = DirectionVector * projectedLength;
            var projectedEnd = From + projected;
            return projectedEnd;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DistanceToPoint(Vector2 point)
        {
            // Distance from the point to its nearest point on the segment, zero when the point
            // lies on the segment.
            var closest = ClosestPointInSegmentTo(point);
            var distance = (closest - point).Length;
            return distance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DistanceToPointSquared(Vector2 point)
        {
            // Same as DistanceToPoint without the square root; squared distances sort in the same
            // order as distances, so they suit comparisons.
            var closest = ClosestPointInSegmentTo(point);
            var distance = (closest - point).LengthSquared;
            return distance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Geometry.BoundaryOrientation SideRelativeToNormal(Vector2 point)
        {
            var relative = point - From;
            // Positive support values of the offset from From map to RightExterior, negative to
            // LeftExterior and zero to OnBoundary. No endpoint checks are made, so points
            // alongside or beyond either end are classified the same way.
            var rightPerp = Direction.RightwardOrientation;
            var dot = rightPerp.SupportValue(relative);

            if (dot > 0)
                return Geometry.BoundaryOrientation.RightExterior;
            if (dot < 0)
                return Geometry.BoundaryOrientation.LeftExterior;
            return Geometry.BoundaryOrientation.OnBoundary;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetSideRelativeToNormal(Vector2 point, out Geometry.BoundaryOrientation side)
        {
            // Same classification as SideRelativeToNormal, except that a zero support value
            // returns false with side left at its default instead of reporting OnBoundary.
            var relative = point - From;
            var rightPerp = Direction.RightwardOrientation;
            var dot = rightPerp.SupportValue(relative);

            if (dot > 0)
            {
                side = Geometry.BoundaryOrientation.RightExterior;
                return true;
            }

            if (dot < 0)
            {
                side = Geometry.BoundaryOrientation.LeftExterior;
                return true;
            }
            side = default;
            return false;
        }

        #region SegmentToSegmentDistance

        /// <summary>
        /// Finds a parameter s on this segment (From + s·u) and t on the other (otherSegment.From +
        /// t·v) that minimise the gap, keeps each within [0, 1], and returns the length of the
        /// vector between the two resulting points.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DistanceToSegment(Segment2 otherSegment)
        {
            // https://stackoverflow.com/questions/2824478/shortest-distance-between-two-line-segments

            var u = To - From;
            var v = otherSegment.To - otherSegment.From;
            var w = From - otherSegment.From;

            // a and c are the squared lengths of u and v, b is their dot product, and d and e are
            // the dots of each with w; together they are the coefficients of the squared distance
            // as a function of s and t.
            var a = u.Dot(u);
            var b = u.Dot(v);
            var c = v.Dot(v);
            var d = u.Dot(w);
            var e = v.Dot(w);
            // D is a·c − b², which is never negative and is zero when u and v are parallel or
            // either segment has zero length; it is the shared denominator of the unclamped s and
            // t.
            var D = a * c - b * b;

            // sD and tD start as D and change only when the clamping below needs a different
            // denominator; the numerators are replaced by the solve before use.
            var sc = D;
            var sN = D;
            var sD = D;
            var tc = D;
            var tN = D;
            var tD = D;

            // For near-parallel or degenerate segments the division by D is unreliable. The
            // minimum is taken instead over the distances from each endpoint of either segment to
            // the other segment, plus the other segment's midpoint to this one.
            if (D < Real.Epsilon)
            {
                var dist1 = DistanceToPoint(otherSegment.From);
                var dist2 = DistanceToPoint(otherSegment.To);
                var dist3 = DistanceToPoint((otherSegment.From + otherSegment.To) / 2);
                var dist4 = otherSegment.DistanceToPoint(From);
                var dist5 = otherSegment.DistanceToPoint(To);
                return Real.Min(Real.Min(dist1, dist2, dist3), dist4, dist5);
            }

            // Unclamped numerators for the closest points of the two infinite lines: s = sN/D and
            // t = tN/D.
            sN = (b * e - c * d);
            tN = (a * e - b * d);

            // If s falls below 0 or above 1 it is pinned to that end of this segment, and t is
            // re-solved for the fixed point: with s at 0 the best t is e/c, and with s at 1 it is
            // (e + b)/c.
            if (sN < 0)
            {
                sN = 0;
                tN = e;
                tD = c;
            }
            else if (sN > sD)
            {
                sN = sD;
                tN = e + b;
                tD = c;
            }

            // If t then falls outside [0, 1] it is pinned, and s is re-solved for the fixed point
            // on the other segment and clamped to [0, 1]. With t at 0 the best s is −d/a; with t
            // at 1 it is (b − d)/a.
            if (tN < 0)
            {
                tN = 0;
                if (-d < 0)
                    sN = 0;
                else if (-d > a)
                    sN = sD;
                else
                {
                    sN = -d;
                    sD = a;
                }
            }
            else if (tN > tD)
            {
                tN = tD;
                if (-d + b < 0)
                    sN = 0;
                else if (-d + b > a)
                    sN = sD;
                else
                {
                    sN = (-d + b);
                    sD = a;
                }
            }

            // A zero numerator yields 0 directly without performing the division.
            sc = sN == 0 ? 0 : sN / sD;
            tc = tN == 0 ? 0 : tN / tD;

            // dp runs from the chosen point on the other segment to the chosen point on this one.
            // Example: this (0,0)–(2,0) and other (1,1)–(1,3) give a=4, b=0, c=4, d=−2, e=−2 and
            // D=16. sN=8 stays in range, but tN=−8 is pinned to 0, so sN=2, sD=4, sc=0.5 and tc=0.
            // That gives dp=(0,−1), a distance of 1.
            var dp = w + (u * sc - v * tc);

            return dp.Length;
        }

        /// <summary>
        /// Follows the same steps as DistanceToSegment but returns the squared length, avoiding the
        /// square root. Its parallel fallback also uses squared point distances, whose minimum is
        /// the square of the minimum distance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DistanceToSegmentSquared(Segment2 otherSegment)
        {
            // https://stackoverflow.com/questions/2824478/shortest-distance-between-two-line-segments

            var u = To - From;
            var v = otherSegment.To - otherSegment.From;
            var w = From - otherSegment.From;

            var a = u.Dot(u);
            var b = u.Dot(v);
            var c = v.Dot(v);
            var d = u.Dot(w);
            var e = v.Dot(w);
            var D = a * c - b * b;
           
            var sc = D;
            var sN = D;
            var sD = D;
            var tc = D;
            var tN = D;
            var tD = D;

            if (D < Real.Epsilon)
            {
                var dist1 = DistanceToPointSquared(otherSegment.From);
                var dist2 = DistanceToPointSquared(otherSegment.To);
                var dist3 = DistanceToPointSquared((otherSegment.From + otherSegment.To) / 2);
                var dist4 = otherSegment.DistanceToPointSquared(From);
                var dist5 = otherSegment.DistanceToPointSquared(To);
                return Real.Min(Real.Min(dist1, dist2, dist3), dist4, dist5);
            }

            sN = (b * e - c * d);
            tN = (a * e - b * d);

            if (sN < 0)
            {
                sN = 0;
                tN = e;
                tD = c;
            }
            else if (sN > sD)
            {
                sN = sD;
                tN = e + b;
                tD = c;
            }

            if (tN < 0)
            {
                tN = 0;
                if (-d < 0)
                    sN = 0;
                else if (-d > a)
                    sN = sD;
                else
                {
                    sN = -d;
                    sD = a;
                }
            }
            else if (tN > tD)
            {
                tN = tD;
                if (-d + b < 0)
                    sN = 0;
                else if (-d + b > a)
                    sN = sD;
                else
                {
                    sN = (-d + b);
                    sD = a;
                }
            }

            sc = sN == 0 ? 0 : sN / sD;
            tc = tN == 0 ? 0 : tN / tD;

            var dp = w + (u * sc - v * tc);

            return dp.LengthSquared;
        }
        #endregion


        /// <summary>
        /// Signed area of the parallelogram of this segment and the point: positive when the point is to its left.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real DirectionToCap(Vector2 point)
        {
            var direction = To - From;
            var relative = point - From;
            // Two-dimensional cross product of the segment vector and the offset to the point.
            // From (0,0), To (1,0) and point (0,1) give 1·1 − 0·0 = 1. A point on the line gives
            // 0, which LeftOf, using a strict comparison, counts as not left.
            return direction.X * relative.Y - direction.Y * relative.X;
        }

        /// <summary>
        /// The point at the fraction t of the way from From to To.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 PointAt(Real t) => From + (To - From) * t;

        /// <summary>
        /// Whether the point is to the left of the segment, as seen from From towards To.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool LeftOf(Vector2 point) => DirectionToCap(point) > Real.Zero;

        /// <summary>
        /// Whether the whole segment lies beyond the given support value along the normal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsInPositiveSubspaceOf(Orientation2 normal, Real supportValue) => normal.SupportValue(From) > supportValue && normal.SupportValue(To) > supportValue;

        /// <summary>
        /// A and B are alternate names for From and To.
        /// </summary>
        public Vector2 A
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => From;
        }

        public Vector2 B
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => To;
        }

        /// <summary>
        /// Uses exact vector equality, so a point only nearly equal to an endpoint returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PointIsSegmentEndpoint(Vector2 point) => point == From || point == To;

        /// <summary>
        /// Recomputed on every access, including a square root; ClosestPointInSegmentTo reads it up
        /// to twice per call.
        /// </summary>
        public Vector2 DirectionVector
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (To - From).Normalized;
        }

        /// <summary>
        /// Built from the unnormalized segment vector each time it is read.
        /// </summary>
        public Orientation2 Direction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Orientation2.FromDirection(To - From);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Orientation2 NormalDirection(Geometry.BoundaryOrientation orientation)
        {
            // Maps a side to the matching normal of Direction; OnBoundary or any other value
            // throws ArgumentOutOfRangeException.
            switch (orientation)
            {
                case Geometry.BoundaryOrientation.RightExterior: 
                    return Direction.RightwardOrientation;
                case Geometry.BoundaryOrientation.LeftExterior:
                    return Direction.LeftwardOrientation;
                default: 
                    throw new ArgumentOutOfRangeException(nameof(orientation));
            }
        }



        /// <summary>
        /// Get the length of the segment (faster to use LengthSqr if it isn't needed in its 'real' form, as Length & LengthSqr share no calculations)
        /// </summary>
        public Real Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (To - From).Length;
        }

        /// <summary>
        /// Get the length-squared of the segment (faster to use LengthSqr if it isn't needed in its 'real' form, as Length & LengthSqr share no calculations)
        /// </summary>
        public Real LengthSqr
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (To - From).LengthSquared;
        }

        /// <summary>
        /// Average of the endpoints: (0,0) and (4,2) give (2,1).
        /// </summary>
        public Vector2 Midpoint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (From + To) / Real.Two;
        }

        #region Comparison Related

        /// <summary>
        /// Determine if two <see cref="Segment2"/>s are equal
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Segment2 a, Segment2 b) => b.From == a.From && b.To == a.To;

        /// <summary>
        /// Determine if two <see cref="Segment2"/>s are not equal
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Segment2 a, Segment2 b) => b.From != a.From || b.To != a.To;

        /// <summary>
        /// Determine if this <see cref="Segment2"/> is equal to another <see cref="Segment2"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Segment2 obj) => obj == this;

        /// <summary>
        /// Determine if this <see cref="Segment2"/> and an object are equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj) => obj is Segment2 && Equals((Segment2)obj);

        /// <summary>
        /// Get the hash-code for this <see cref="Segment2"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode() => From.GetHashCode() ^ To.GetHashCode();

        /// <summary>
        /// These overloads are marked obsolete as errors, so comparing a Segment2 with a nullable
        /// Segment2 fails to compile instead of returning the fixed result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'false' since a value of type 'Segment2' is never equal to 'null'", true)]
        public static bool operator ==(Segment2 a, Segment2? b) => false;
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'true' since a value of type 'Segment2' is never equal to 'null'", true)]
        public static bool operator !=(Segment2 a, Segment2? b) => true;
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'false' since a value of type 'Segment2' is never equal to 'null'", true)]
        public static bool operator ==(Segment2? a, Segment2 b) => false;
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'true' since a value of type 'Segment2' is never equal to 'null'", true)]
        public static bool operator !=(Segment2? a, Segment2 b) => true;

        #endregion
    }
}

/*
 * Implements quaternion orientation math and two round shapes on Q64 reals. OrientationVector
 * stores W as the scalar part and offers factories from angle-axis, look-at bases and vector
 * pairs, plus normalization, slerp, inverse, composition and vector rotation. Its equality treats
 * q and -q as the same rotation. Capsule2 is a ConvexBase made of an axis segment padded by a
 * radius, serialized as layer flag, raw radius and both endpoints. The Circle part adds tangent
 * construction, projection onto the circle, raycasting and circle-circle intersection, all built
 * on the shared proximity tolerances.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Extensions;
using Carbon.Core.IO.Streams;

namespace Carbon.Core.Numerics.Q64
{
    #region Orientation

    public struct OrientationVector : IEquatable<OrientationVector>
    {
        /// <summary>
        /// W = 1 with a zero vector part, the rotation that changes nothing.
        /// </summary>
        public static readonly OrientationVector Identity = FromRawValues(Real.One, Real.Zero,
            Real.Zero, Real.Zero);

        /// <summary>
        /// Slerp switches to normalized linear interpolation when the aligned dot product exceeds
        /// this, because the sine it would divide by gets close to zero.
        /// </summary>
        private static readonly Real kMinSinAngleBefore180 = Real.Parse("0.999999999999951");
        /// <summary>
        /// The largest allowed deviation of the squared length from 1 after FastNormalize before
        /// the debug failure fires.
        /// </summary>
        private static readonly Real kFastNormalizeErrorThreshold = Real.Parse("1.0e-15");

        /// <summary>
        /// These fields are public and mutable. Only FromVectorToVector and the linear branch of
        /// Slerp normalize their results.
        /// </summary>
        public Real X, Y, Z, W;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OrientationVector FromRawValues(Real w, Real x, Real y, Real z)
        {
            // Argument order is w, x, y, z, unlike the field declaration order.
            return new OrientationVector { W = w, X = x, Y = y, Z = z };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OrientationVector FromAngleAxis(Vector3 axis, Real phiRads)
        {
            // The angle is scaled by Real.ReciprocatedMul0_5 before the sine and cosine are taken.
            // The axis is not normalized here, so the result has unit length only for a unit axis.
            var half = phiRads * Real.ReciprocatedMul0_5;
            var quatOrigin = Real.Sin(half);

            return FromRawValues(
                w: Real.Cos(half),
                x: axis.X * quatOrigin,
                y: axis.Y * quatOrigin,
                z: axis.Z * quatOrigin);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OrientationVector FromLookAt(Vector3 forward)
        {
            // A zero forward has no direction, so the identity is returned.
            if(forward.IsZero) return Identity;

            var normalized = forward.Normalized();
            // The basis is forward crossed with world up, then right crossed with forward. The
            // nine vXY values below lay out these three vectors as the columns right, up and
            // forward.
            var right = normalized.Cross(Vector3.Up).Normalized();
            var up = right.Cross(normalized).Normalized();

            var v11 = right.X;
            var v12 = up.X;
            var v13 = normalized.X;

            var v21 = right.Y;
            var v22 = up.Y;
            var v23 = normalized.Y;

            var v31 = right.Z;
            var v32 = up.Z;
            var v33 = normalized.Z;

            // Standard matrix-to-quaternion conversion: the branch is chosen by the trace or by
            // the largest diagonal entry, so the value fed to ReciprocatedSqrt stays well above
            // zero.
            var trace = v11 + v22 + v33;

            if(trace > Real.Zero)
            {
                var phi = trace + Real.One;
                // dot is half the reciprocal root of phi, so phi * dot is half the square root of
                // phi; for example, phi = 4 gives dot 0.25 and w = 1.
                var dot = Real.ReciprocatedSqrt(phi) * Real.Half;

                return FromRawValues(
                    w: phi * dot,
                    x: (v32 - v23) * dot,
                    y: (v13 - v31) * dot,
                    z: (v21 - v12) * dot
                );
            }
            else if(v11 > v22 && v11 > v33)
            {
                // Here v11 dominates the diagonal, so x is built from phi and the other components
                // come from off-diagonal sums and differences.
                var phi = Real.One + v11 - v22 - v33;
                var dot = Real.ReciprocatedSqrt(phi) * Real.Half;

                return FromRawValues(
                    w: (v32 - v23) * dot,
                    x: phi * dot,
                    y: (v12 + v21) * dot,
                    z: (v13 + v31) * dot
                );
            }
            else if(v22 > v33)
            {
                var phi = Real.One + v22 - v11 - v33;
                var dot = Real.ReciprocatedSqrt(phi) * Real.Half;

                return FromRawValues(
                    w: (v13 - v31) * dot,
                    x: (v12 + v21) * dot,
                    y: phi * dot,
                    z: (v23 + v32) * dot
                );
            }

            // In the remaining case v33 is at least as large as the other diagonal entries, so z
            // carries delta.
            var delta = Real.One + v33 - v11 - v22;
            var factor = Real.ReciprocatedSqrt(delta) * Real.Half;

            return FromRawValues(
                w: (v21 - v12) * factor,
                x: (v13 + v31) * factor,
                y: (v23 + v32) * factor,
                z: delta * factor
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OrientationVector FromLookAt(Vector3 forward, Vector3 up)
        {
            if(forward.IsZero || up.IsZero) return Identity;

            var normalizedForward = forward.Normalized();

            var right = Vector3.Normalized(Vector3.Cross(normalizedForward, up));
            // newUp needs no normalization: right is unit length and perpendicular to the unit
            // forward, so their cross product already has unit length.
            var newUp = Vector3.Cross(right, normalizedForward);

            var v11 = right.X;
            var v12 = newUp.X;
            var v13 = normalizedForward.X;

            var v21 = right.Y;
            var v22 = newUp.Y;
            var v23 = normalizedForward.Y;

            var v31 = right.Z;
            var v32 = newUp.Z;
            var v33 = normalizedForward.Z;

            var trace = v11 + v22 + v33;

            if(trace > Real.Zero)
            {
                var phi = trace + Real.One;
                var dot = Real.ReciprocatedSqrt(phi) * Real.Half;

                // Uses the same branch logic and formulas as the one-argument FromLookAt, with
                // Real.UnsafeMul for the final products.
                return FromRawValues(
                    w: Real.UnsafeMul(phi, dot),
                    x: Real.UnsafeMul(v32 - v23, dot),
                    y: Real.UnsafeMul(v13 - v31, dot),
                    z: Real.UnsafeMul(v21 - v12, dot)
                );
            }
            else if(v11 > v22 && v11 > v33)
            {
                var phi = Real.One + v11 - v22 - v33;
                var dot = Real.ReciprocatedSqrt(phi) * Real.Half;

                return FromRawValues(
                    w: Real.UnsafeMul(v32 - v23, dot),
                    x: Real.UnsafeMul(phi, dot),
                    y: Real.UnsafeMul(v12 + v21, dot),
                    z: Real.UnsafeMul(v13 + v31, dot)
                );
            }
            else if(v22 > v33)
            {
                var phi = Real.One + v22 - v11 - v33;
                var dot = Real.ReciprocatedSqrt(phi) * Real.Half;

                return FromRawValues(
                    w: Real.UnsafeMul(v13 - v31, dot),
                    x: Real.UnsafeMul(v12 + v21, dot),
                    y: Real.UnsafeMul(phi, dot),
                    z: Real.UnsafeMul(v23 + v32, dot)
                );
            }

            var delta = Real.One + v33 - v11 - v22;
            var divisor = Real.ReciprocatedSqrt(delta) * Real.Half;

            return FromRawValues(
                w: Real.UnsafeMul(v21 - v12, divisor),
                x: Real.UnsafeMul(v13 + v31, divisor),
                y: Real.UnsafeMul(v23 + v32, divisor),
                z: Real.UnsafeMul(delta, divisor)
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OrientationVector FromVectorToVector(Vector3 u, Vector3 v)
        {
               var uSquaredMagnitude = u.SquareMagnitude;
               var vSquaredMagnitude = v.SquareMagnitude;

               // If either vector's squared length is at most EpsilonFarZero, the identity is
               // returned.
               if(uSquaredMagnitude <= Real.EpsilonFarZero || 
                  vSquaredMagnitude <= Real.EpsilonFarZero) return Identity; 

               // After the guard above, both squared lengths exceed EpsilonFarZero, so this
               // selects u.
               var projectedU = uSquaredMagnitude > Real.EpsilonFarZero && 
                                vSquaredMagnitude > Real.EpsilonFarZero ? u : u.IsZero && v.IsZero ? 
                                Vector3.Forward : uSquaredMagnitude > Real.EpsilonFarZero ? u : u.IsZero ? v :  Vector3.Forward;

               // Normalizes only when either input is not unit length within EpsilonFarZero; unit
               // inputs are dotted directly.
               var cos = Real.Abs(uSquaredMagnitude - Real.One) > Real.EpsilonFarZero || 
                         Real.Abs(vSquaredMagnitude - Real.One) > Real.EpsilonFarZero ? 
                         projectedU.Normalized().Dot(v.Normalized()) : projectedU.Dot(v);
               
               if(Real.Abs(cos - Real.One) < Real.EpsilonFarZero) 
                   return Identity; // no rotation needed

               if(Real.Abs(cos + Real.One) < Real.EpsilonFarZero) 
               {
                   // half way rotation (angle of pi away)
                   var xDominant = Real.Abs(projectedU.X) > Real.Abs(projectedU.Z);
                   // The axis is perpendicular to u: (-uy, ux, 0) when |ux| > |uz|, otherwise (0,
                   // -uz, uy), and both have a zero dot product with u. For u = (1, 0, 0) the axis
                   // is (0, 1, 0), a half turn about Y.
                   var ax = xDominant ? -projectedU.Y : Real.Zero;
                   var ay = xDominant ? projectedU.X : -projectedU.Z;
                   var az = xDominant ? Real.Zero : projectedU.Y;

                   var q = new OrientationVector();
                   
                   // W = 0 with a unit axis is a rotation by π. Infinite components are replaced
                   // by 1 before normalizing.
                   q.W = Real.Zero;
                   q.X = !ax.IsInfinite ? ax : Real.One;
                   q.Y = !ay.IsInfinite ? ay : Real.One;
                   q.Z= !az.IsInfinite ? az : Real.One;

                   q.FastNormalize();

                   return q;
               }

               var cp = projectedU.Normalized().Cross(v.Normalized());

               // Normalizing (1 + cos, u × v) yields the half-angle quaternion. For example, u =
               // (1, 0, 0) and v = (0, 1, 0) give (1; 0, 0, 1), which normalizes to about 0.707 in
               // w and z, a quarter turn about Z.
               var result = FromRawValues(
                   w: cos + Real.One,
                   x: cp.X,
                   y: cp.Y,
                   z: cp.Z
               );

               result.FastNormalize();

               return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNormalized()
        {
            var length = Dot(this, this);
            // Compares the squared length, not the length, against 1 within EpsilonFarZero.
            return (length - Real.One).WithinEpsilonFarZero(Real.Zero); 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FastNormalize()
        {
            if(IsNormalized()) return;
            
            var length = Real.Zero;

            var length1 = Real.UnsafeMul(X, X) + Real.UnsafeMul(Y, Y) + Real.UnsafeMul(Z, Z) + 
                           Real.UnsafeMul(W, W);

            // length is the reciprocal square root. A zero sum leaves it at zero, so Scale zeroes
            // every component and the debug check below then fails.
            if(length1.IsPositive)
                length = Real.ReciprocatedSqrt(length1);
            else if(length1.IsNegative)
                length = -Real.One;
            
            Scale(length);

            // The result is checked only through Debug.Fail, which does nothing in release builds.
            var length3 = Dot(this, this);

            if((length3 - Real.One).Abs() > kFastNormalizeErrorThreshold)
                System.Diagnostics.Debug.Fail("Poor normalized quaternion."); 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Scale(Real byAmount)
        {
            this.X *= byAmount;
            this.Y *= byAmount;
            this.Z *= byAmount;
            this.W *= byAmount;
        }

        public Real SquareMagnitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return X * X + Y * Y + Z * Z + W * W;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real Dot(OrientationVector a, OrientationVector b)
        {
            // Four-component dot product; for unit quaternions it is the cosine of half the angle
            // between the two rotations.
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OrientationVector Slerp(OrientationVector from, OrientationVector to, Real t)
        {
            var dot = Dot(to, from);
            var x = to.X;
            var y = to.Y;
            var z = to.Z;
            var w = to.W;

            // q and -q encode the same rotation, so a negative dot flips the target to take the
            // shorter path.
            if(dot < Real.Zero)
            {
                x = -x;
                y = -y;
                z = -z;
                w = -w;

                dot = -dot;
            }

            // factorization implies dot >= Real.Zero
            if(dot > kMinSinAngleBefore180)
            {
                // For near-parallel inputs, linear interpolation followed by FastNormalize avoids
                // dividing by a sine near zero.
                var lerped = FromRawValues(
                    w: from.W + t * (w - from.W),
                    x: from.X + t * (x - from.X),
                    y: from.Y + t * (y - from.Y),
                    z: from.Z + t * (z - from.Z)
                );

                lerped.FastNormalize();

                return lerped;
            }

            // Standard slerp weights: sin((1 - t)θ)/sin θ for from and sin(tθ)/sin θ for the
            // aligned target. t = 0 gives weights 1 and 0 and so returns from. This branch does
            // not renormalize.
            var angle = Real.Acos(dot);
            var inverseSinAngle = Real.One / Real.Sin(angle);
            var base2 = t * angle;
            var base1 = angle - base2;
            var factorX = Real.Sin(base1) * inverseSinAngle;
            var factorY = Real.Sin(base2) * inverseSinAngle;

            return FromRawValues(
                w: from.W * factorX + w * factorY,
                x: from.X * factorX + x * factorY,
                y: from.Y * factorX + y * factorY,
                z: from.Z * factorX + z * factorY
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OrientationVector Inverse(OrientationVector of)
        {
            var inverse = FromRawValues(of.W, -of.X, -of.Y, -of.Z);
            // Divides the conjugate by the squared length, so for a unit quaternion the inverse is
            // just the conjugate. For example, (2; 0, 0, 0) becomes (0.5; 0, 0, 0).
            inverse.Scale(Real.One / FromRawValues(of.W, of.X, of.Y, of.Z).SquareMagnitude);
            return inverse;
        }        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OrientationVector operator*(OrientationVector q, OrientationVector r)
        {
            // The components match the Hamilton product r·q, with r on the left, so q is applied
            // first when the result rotates a vector.
            return FromRawValues(
                w: r.W * q.W - r.X * q.X - r.Y * q.Y - r.Z * q.Z,
                x: r.W * q.X + r.X * q.W + r.Y * q.Z - r.Z * q.Y,
                y: r.W * q.Y + r.Y * q.W + r.Z * q.X - r.X * q.Z,
                z: r.W * q.Z + r.Z * q.W + r.X * q.Y - r.Y * q.X
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 operator*(OrientationVector t, Vector3 vec)
        {
            // a is w² minus the squared vector part, and c is 2w. Each output component adds
            // a·vec, b times t's vector part, and c times the cross product of t's vector part
            // with vec.
            var a = t.W * t.W - t.X * t.X - t.Y * t.Y - t.Z * t.Z;
            var b = Real.From2UnsignedMulAdd(t.X, vec.X, t.Y, vec.Y, t.Z, vec.Z) *  
                     new Real(2);

            var c = t.W * new Real(2);

            return new Vector3(
                x: a * vec.X + b * t.X + (t.Y * vec.Z - t.Z * vec.Y) * c,
                y: a * vec.Y + b * t.Y + (t.Z * vec.X - t.X * vec.Z) * c,
                z: a * vec.Z + b * t.Z + (t.X * vec.Y - t.Y * vec.X) * c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(OrientationVector other)
        {
            // Uses the absolute dot product, so q and -q compare equal. This is a rotation test
            // that is meaningful for unit inputs; it does not compare fields one by one.
            var dot = Dot(this, other).Abs();
            return (dot - Real.One).WithinEpsilonFarZero(Real.Zero); 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"x:{X} y:{Y} z:{Z} w:{W}";
        }
    }
    #endregion

    #region Circle & Capsule - Geometry
    /// <summary>
    /// A stadium shape: every point within mRadius of the axis segment. Distances are measured to
    /// the axis and then reduced by the radius.
    /// </summary>
    public class Capsule2 : ConvexBase
    {
        private Real mRadius;

        private Segment2 mAxis;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Capsule2()
        {
            mAxis = Segment2.Zero;
            mRadius = Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Capsule2(Segment2 axis, Real radius)
        {
            mAxis = new Segment2(axis);
            mRadius = radius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Capsule2(Vector2 from, Vector2 to, Real radius)
        {
            mAxis = new Segment2(from, to);
            mRadius = radius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Capsule2(Vector2 center, Orientation2 direction, Real radius, Real axisLength)
        {
            mRadius = radius;
            mAxis = ConstructAxis(center, direction, axisLength);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Capsule2(Capsule2 other)
        {
            // The layer flag is not copied, so the new capsule keeps its default of zero.
            mAxis   = new Segment2(other.mAxis);
            mRadius = other.mRadius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateCapsuleTransform(Vector2 center, Orientation2 direction, Real axisLength)
        {
            mAxis = ConstructAxis(center, direction, axisLength);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Segment2 ConstructAxis(Vector2 center, 
                                       Orientation2 direction, 
                                       Real length)
        {
            if(direction.IsZero || length.WithinEpsilon0(Real.Zero))
                return Segment2.Zero;

            var rotatedVector = Vector2.LocalToOther(
                direction, 
                new Vector2_<Real>(Real.From2SignedMulAdd(-.5, length, 0), Real.Zero));

            // The endpoints are center plus and minus the same rotated vector, so the axis is
            // symmetric about center.
            return new Segment2(
                center + rotatedVector,
                center - rotatedVector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Real DistanceToPoint(Vector2 point)
        {
            var distToSegment = mAxis.DistanceToPoint(point);
            // Example: with axis (0, 0)–(10, 0) and radius 2, point (5, 5) is 5 from the axis and
            // gives 3, while (5, 1) gives -1, clamped to 0.
            var distToRadius = distToSegment - mRadius;
            
            if(distToRadius.IsNegative) distToRadius = Real.Zero;

            return distToRadius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Real DistanceToSegment(Segment2 segment)
        {
            // Not clamped, unlike DistanceToPoint, so a segment that comes closer to the axis than
            // the radius gives a negative value.
            return mAxis.DistanceToSegment(segment) - mRadius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Vector2 PointAtMinimumDistanceClosestTo(Vector2 point, Real minimumDistance)
        {
            var basisVector = Segment2.VectorParallelToSegmentSuchThatDistanceFromPointToSegmentEquals(
                point, mAxis, mRadius + minimumDistance);
            
            return Vector2.Translate(mAxis.From, basisVector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Orientation2 BoundaryNormalAtClosestPointTo(Vector2 point)
        {
            var intersection = PointOnBoundaryClosestTo(point);

            // A closest boundary point equal to an axis endpoint returns the axis direction,
            // reversed at To. Otherwise it returns RightDirection from the nearest axis point to
            // that boundary point.
            if(intersection == mAxis.From) return mAxis.Direction;
            if(intersection == mAxis.To)   return -mAxis.Direction;

            return mAxis.ClosestPointTo(intersection).RightDirection(intersection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Vector2 SupportPoint(Orientation2 supportDirection)
        {
            // A positive cosine between the direction and mAxis.Direction selects To, and a zero
            // or negative one selects From. The point is then pushed mRadius along the direction.
            if(supportDirection.CosAlphaMinusBeta(mAxis.Direction) > Real.Zero)
                return mAxis.To + supportDirection * mRadius;
            else
                return mAxis.From + supportDirection * mRadius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real SupportValue(Orientation2 supportDirection)
        {
            // Makes the same endpoint choice as SupportPoint and returns that endpoint's
            // projection on the direction plus mRadius.
            return mAxis.Direction.CosAlphaMinusBeta(supportDirection) > Real.Zero ?
                    mAxis.To.Dot(supportDirection) + mRadius :
                    mAxis.From.Dot(supportDirection) + mRadius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool RaycastHits(Vector2 rayOrigin, Orientation2 rayDirection, out Vector2 hitPoint)
        {
            // A ray starting inside the capsule hits at its own origin.
            if(ContainsPoint(rayOrigin))
            {
                hitPoint = rayOrigin;
                return true;
            }

            // Requires both axis endpoints to report an intersection with the ray, then keeps the
            // one lower along the axis direction. On a miss, hitPoint is Vector2.Identity.
            if(mAxis.From.IntersectsRayAtPoint(rayOrigin, rayDirection, out var ipFrom) &&
               mAxis.To.IntersectsRayAtPoint(rayOrigin, rayDirection, out var ipTo))
            {
                hitPoint = ipFrom.Dot(mAxis.Direction) < ipTo.Dot(mAxis.Direction) ?
                    ipFrom : ipTo;

                return true;   
            }

            hitPoint = Vector2.Identity;

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 TangentPointThrough(Vector2 meetPoint, Geometry.BoundaryOrientation tangentToMeetPointBoundaryOrientation)
        {
            // A meet point that the unpadded circle accepts is first moved by UpDir.
            if(Tolerances.DefaultProximity.CircleAcceptsPointAsHit(meetPoint,
                UnpaddedUncheckedCircle))
                meetPoint += Vector2.UpDir;
            
            // The search segment joins the two axis ends, each moved half a radius to opposite
            // sides of the axis. It is intersected with a circle of radius 1.5 × mRadius around
            // the meet point.
            var roundedEnds = new Segment2(
                Vector2.TranslateByOrientation(mAxis.From, mRadius * Real.Half, 
                                               mAxis.Direction.GetClockwiseNormal()),
                Vector2.TranslateByOrientation(mAxis.To, mRadius * Real.Half,
                                               mAxis.Direction.GetCounterClockwiseNormal()));

            var innerCircle = new Circle(meetPoint, mRadius + mRadius * Real.Half);

            Vector2 intersection;
            if(roundedEnds.IntersectsCircle(innerCircle, out var fstIntersection, out var sndIntersection))
            {
                // Of the two intersections, the one nearer mAxis.From is kept; finding no
                // intersection throws.
                intersection = fstIntersection.DistanceToPoint(mAxis.From) < sndIntersection.DistanceToPoint(mAxis.From) ?
                    fstIntersection : sndIntersection;
            }
            else
                throw new System.Exception("Capsule2: configuration bug, _tanPoint_ nil");

            var tangentPoint = Vector2.TranslateByOrientation(intersection,
                Tolerances.DefaultProximity.PointDistAccuracy, Orientation2.Down);

            // Left returns the nudged point directly. Any other orientation translates it by
            // mAxis.To and the inverted mAxis.From.
            if(tangentToMeetPointBoundaryOrientation == Geometry.BoundaryOrientation.Left)
                return tangentPoint;

            return Vector2.Translate(mAxis.To, Vector2.Translate(tangentPoint, mAxis.From.Invert()));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(BinaryStreamWriter writer)
        {
            // The field order here is the wire format: layer flag, raw 64-bit radius, From, To.
            // Read consumes them in the same order.
            writer.Write(LayerFlag);
            writer.Write(mRadius.mRaw);
            writer.WriteVector2r(mAxis.From);
            writer.WriteVector2r(mAxis.To);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Read(BinaryStreamReader reader)
        {
            // Must mirror Write's order exactly; the radius is restored by writing its raw bits
            // back.
            SetLayerFlag(reader.ReadUInt32());
            mRadius.mRaw = reader.ReadInt64();
            mAxis = new Segment2(reader.ReadVector2r(), reader.ReadVector2r());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(ConvexBase other)
        {
            if(!(other is Capsule2 cap))
                return false;

            // Endpoints are compared in order, so the same capsule with From and To swapped is not
            // equal. A non-capsule is never equal.
            return cap.Radius == mRadius && cap.mAxis.From.Xyz.Equal(mAxis.From.Xyz) && 
                    cap.Axis.To.Xyz.Equal(Axis.To.Xyz);
        }

        public Real Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mRadius;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mRadius = value;
            }
        }   

        public Segment2 Axis
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAxis;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mAxis = value;
            }
        } 

    }

    public partial struct Circle : IEquatable<Circle>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Circle CreateTangentCircle(Vector2 pointThroughTangent,
                                                 Orientation2 tangentDirection,
                                                 Real radius,
                                                 Geometry.BoundaryOrientation tangentBoundaryOrientation)
        {
            var orientationVector = new Vector2(tangentDirection);
            
            // The tangent's orthogonal is used as is for a Left boundary and is otherwise rotated
            // by RotatedRightAngleCCW. midPoint is then derived from it and the tangent point in
            // screen coordinates.
            var middleOfScreen = tangentBoundaryOrientation == Geometry.BoundaryOrientation.Left ?
                orientationVector.Orthogonal() : orientationVector.Orthogonal().RotatedRightAngleCCW();

            var midPoint = Vector2.DirectionByOrientation(middleOfScreen, pointThroughTangent, 
                Geometry.EuclidianPlaneType.Screen);

            // The center is midPoint moved by radius: left or right for a vertical tangent,
            // depending on the side, and down for any other tangent.
            return new Circle(
                tangentDirection.IsVertical ?
                (
                    tangentBoundaryOrientation == Geometry.BoundaryOrientation.Left ? 
                        Vector2.TranslateByOrientation(midPoint, radius, Orientation2.Left) :
                        Vector2.TranslateByOrientation(midPoint, radius, Orientation2.Right)
                ) : 
                (
                    Vector2.TranslateByOrientation(midPoint, radius, Orientation2.Down)
                ),
                radius);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsPoint(Vector2 point)
        {
            return Tolerances.DefaultProximity.PointWithinCircle(point, this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 ProjectToCircle(Vector2 point)
        {
            var intersection = point - Center;

            // When the offset's LeftDirection is exactly Down or Up, the result is the circle's
            // bottom or top point. Otherwise the normalized offset is scaled by Radius and moved
            // back to Center; for example, center (0, 0), radius 2 and point (3, 4) give (1.2,
            // 1.6).
            if (intersection.LeftDirection.Equals(Orientation2.Down) ||
                intersection.LeftDirection.Equals(Orientation2.Up))
            {
                intersection = intersection.LeftDirection.Equals(Orientation2.Down) ?
                   Vector2.TranslateByOrientation(Center, Radius, Orientation2.Down) :
                   Vector2.TranslateByOrientation(Center, Radius, Orientation2.Up);
            }
            else
                intersection = intersection.Normalized * Radius + Center;

            return intersection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 TangentPointMeeting(Vector2 exteriorPoint, 
                                           Geometry.BoundaryOrientation tangentToExteriorPointBoundaryOrientation)
        {
            if(Tolerances.DefaultProximity.PointWithinCircle(exteriorPoint, this))
                exteriorPoint += Vector2.DownDir;

            // The base point adds Center to the exterior point. A half-radius step in the
            // direction chosen by the boundary orientation is then projected onto the circle.
            var tangentBasePoint = exteriorPoint + Center;

            return ProjectToCircle(tangentBasePoint +
                tangentBasePoint.DirectionFromVectorAndBoundaryOrientation(Center, tangentToExteriorPointBoundaryOrientation)
                    * .5 * Radius);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 TangentialProjection(Vector2 point, 
                                            Geometry.BoundaryOrientation tangentToExteriorPointBoundaryOrientation)
        {
            var ptCircle = TangentPointMeeting(point, tangentToExteriorPointBoundaryOrientation)  
                + Center;
            
            var tangentDest = Center.DirectionFromVectorAndBoundaryOrientation(
                    ptCircle, tangentToExteriorPointBoundaryOrientation);
            
            var halfPt = Vector2.TranslateByOrientation(ptCircle, Radius, tangentDest) * .5;

            return Vector2.TranslateByOrientation(point, halfPt.x, Orientation2.Left);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RaycastHits(Vector2 rayOrigin, Orientation2 rayDirection, out Vector2 hitPoint)
        {
            if (ContainsPoint(rayOrigin))
            {
                hitPoint = rayOrigin;

                return true;
            }

            var neigh = ProjectToCircle(rayOrigin);

            // When the ray points at the nearest circle point, that point's ray test decides the
            // result.
            if(rayDirection.Equals(neigh - rayOrigin)) 
                return neigh.IntersectsRayAtPoint(rayOrigin, rayDirection, out hitPoint);

            // Otherwise two candidate directions run from points rotated from rayOrigin toward a
            // point just below the projection of the front point. Whichever is closer in angle to
            // rayDirection is tested, unless the two are perpendicular.
            var backPoint = rayOrigin.RotatedBackAngleBy(Orientation2.Down);
            var frontPoint = rayOrigin.RotatedBackAngleBy(Orientation2.Up);
            var tangentOrigin = Vector2.TranslateByOrientation(ProjectToCircle(frontPoint), 
                                                               Tolerances.DefaultProximity.PointDistAccuracy * Real.Half, 
                                                               Orientation2.Down);

            var fDir = tangentOrigin - frontPoint;
            var bDir = tangentOrigin - backPoint;

            if(!fDir.IsPerpendicularTo(bDir))
                return rayDirection.CosAlphaMinusBeta(fDir) > rayDirection.CosAlphaMinusBeta(bDir) ?
                    tangentOrigin.IntersectsRayAtPoint(rayOrigin, fDir, out hitPoint) :
                    tangentOrigin.IntersectsRayAtPoint(rayOrigin, bDir, out hitPoint);
            
            // Perpendicular candidates fall back to the point one radius along the ray from the
            // projected point, tested as a ray from there along rayDirection against rayOrigin.
            hitPoint = neigh + rayDirection * Radius;
            
            return rayOrigin.IntersectsRayAtPoint(hitPoint, rayDirection, out _);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Intersects(Circle otherCircle, out Vector2 penetrationIntoOther)
        {
            // Concentric circles always report an intersection. Equal radii give Vector2.Identity,
            // a radius difference within the linear tolerance gives Vector2.Zero, and otherwise
            // the penetration is the lesser center projected onto the greater circle.
            if (Center == otherCircle.Center)
            {
                if (Radius == otherCircle.Radius)
                {
                    penetrationIntoOther = Vector2.Identity;
                    return true;
                }

                Circle greaterArc = default, lesserArc = default;

                if (Radius > otherCircle.Radius)
                {
                    greaterArc = this; lesserArc = otherCircle;
                }
                else
                {
                    greaterArc = otherCircle; lesserArc = this;
                }

                if (Tolerances.DefaultLinear.LagsWithinProximity(
                                    greaterArc.Radius - lesserArc.Radius,
                                    Vector2.Zero,
                                    lesserArc.Center))
                {
                    penetrationIntoOther = Vector2.Zero;
                    return true;
                }

                penetrationIntoOther = greaterArc.ProjectToCircle(lesserArc.Center);
                return true;
            }

            // Only when this circle encloses the other does the segment start at the other's
            // center; in every other case it runs from this center to the other. maxReach is the
            // other radius minus this one when enclosing, and the radius sum otherwise.
            LineSegment segment = default;

            bool isEnclosing = Encloses(otherCircle, out _);
            if (otherCircle.Encloses(this, out _) || isEnclosing)
            {
                if (isEnclosing)
                    segment = new LineSegment(otherCircle.Center, Center);
                else
                    segment = new LineSegment(Center, otherCircle.Center);
            }
            else
                segment = new LineSegment(Center, otherCircle.Center);

            var neighPoint = segment.ProjectPoint(Center);
            var maxReach = isEnclosing ? (otherCircle.Radius - Radius) : (Radius + otherCircle.Radius);

            if (isEnclosing)
                penetrationIntoOther = otherCircle.ProjectToCircle(neighPoint.DirectionToPointFrom(Center, maxReach));
            else
                penetrationIntoOther = ProjectToCircle(neighPoint.DirectionToPointFrom(otherCircle.Center, maxReach));

            // Reports an intersection unless the linear tolerance check accepts maxReach minus the
            // center distance for the penetration and projected points.
            return !Tolerances.DefaultLinear.LagsWithinProximity(maxReach - segment.Length,
                                         penetrationIntoOther, neighPoint);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Intersects(Circle otherCircle)
        {
            // Runs the same test as the overload above without the penetration output. The
            // difference is that concentric circles with different radii intersect only when the
            // radius difference passes the tolerance check.
            if (Center == otherCircle.Center)
            {
                if (Radius == otherCircle.Radius)
                    return true;

                Circle greaterArc = default, lesserArc = default;

                if (Radius > otherCircle.Radius)
                {
                    greaterArc = this; lesserArc = otherCircle;
                }
                else
                {
                    greaterArc = otherCircle; lesserArc = this;
                }

                if (Tolerances.DefaultLinear.LagsWithinProximity(greaterArc.Radius - lesserArc.Radius,
                                    Vector2.Zero, lesserArc.Center))
                    return true;

                return false;
            }

            LineSegment segment = default;

            bool isEnclosing = Encloses(otherCircle);
            if (otherCircle.Encloses(this) || isEnclosing)
            {
                if (isEnclosing)
                    segment = new LineSegment(otherCircle.Center, Center);
                else
                    segment = new LineSegment(Center, otherCircle.Center);
            }
            else
                segment = new LineSegment(Center, otherCircle.Center);

            var neighPoint = segment.ProjectPoint(Center);
            var penetrationIntoOther = isEnclosing ?
                  otherCircle.ProjectToCircle(neighPoint.DirectionToPointFrom(Center, 
                    (otherCircle.Radius - Radius))) : 
                  ProjectToCircle(neighPoint.DirectionToPointFrom(otherCircle.Center,
                    (Radius + otherCircle.Radius)));

            return !Tolerances.DefaultLinear.LagsWithinProximity((isEnclosing ?
                         (otherCircle.Radius - Radius) : (Radius + otherCircle.Radius)) -
                             segment.Length, penetrationIntoOther, neighPoint);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Encloses(Circle other)
        {
            return Encloses(other, out _);
        }

    }
    #endregion
}

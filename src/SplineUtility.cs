/*
 * Extension and helper methods for Catmull-Rom splines stored as a list of control points, where
 * each run of four consecutive points i..i+3 forms segment i. GetClosestParametrizedPoint finds
 * the nearest sample by brute-force sampling of every segment, and GetClosestPoint evaluates the
 * spline again at the segment and parameter it returns. Move feeds a shifted parameter into
 * GetPointAtArcLength. The two DrawDebugSpline overloads walk the segments with the same geometry:
 * one issues triangles to a DebugDrawContext, the other appends vertices and per-triangle colours
 * to lists the caller owns.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Data;
using Carbon.Core.Numerics.Q64;
using static Carbon.Core.Numerics.Q64.Algebraics;

namespace Carbon.Core
{
    public static class SplineUtility
    {
        /// <summary>
        /// Evaluates every segment at a fixed number of parameter values and keeps the closest
        /// sample, so accuracy is limited by the sample spacing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ParametrizedSplinePoint GetClosestParametrizedPoint(this CatmullRomSpline spline, Vector3 testPoint)
        {
            // These are the not-found values. With fewer than four control points the loop never
            // runs, and they are returned unchanged; GetClosestPoint detects that case through the
            // negative segment index.
            var closestVector = new Vector3(Real.Infinity, Real.Infinity, Real.Infinity);
            var closestParam = Real.NegativeOne;
            var closestSegmentIdx = -1;
            // Segment i uses control points i..i+3, so a spline of Count points has Count - 3
            // segments; for example, Count 6 gives segments 0, 1 and 2.
            for (int i = 0; i < spline.Count - 3; i++)
            {
                var c0 = spline[i + 0];
                var c1 = spline[i + 1];
                var c2 = spline[i + 2];
                var c3 = spline[i + 3];
                for (int j = 0; j < CatmullRomSpline.SuggestedPointsPerSegment; j++)
                {
                    var po = Real.FromNumerator(j);
                    var fp = Real.FromNumerator(CatmullRomSpline.SuggestedPointsPerSegment);
                    // t = j / N, where N is SuggestedPointsPerSegment, so the samples are 0, 1/N,
                    // ... (N-1)/N and t = 1 itself is never sampled. For example, N = 4 gives 0,
                    // 0.25, 0.5 and 0.75.
                    var t = po / fp;
                    var closePoint = CatmullRomSpline.GetPoint(c0, c1, c2, c3, t);
                    // Squared distances order samples the same way as true distances without
                    // needing a square root. The strict comparison keeps the earliest sample when
                    // two are equally close.
                    if (GetVector2SqrDistance(testPoint, closestVector) > GetVector2SqrDistance(testPoint, closePoint)
                        || (closestSegmentIdx != i && closestParam == Real.One))
                    {
                        closestParam = t;
                        closestVector = closePoint;
                        closestSegmentIdx = i;
                    }
                }
            }

            return new ParametrizedSplinePoint(closestSegmentIdx, closestParam, closestVector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector3 GetClosestPointInSegment(Vector3 test, Vector3 p1, Vector3 p2)
        {
            return Vector3.ProjectOnSegment(test, p1, p2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetVector2SqrDistance(Vector3 a, Vector3 b)
        {
            // The squared length of a - b over all three components.
            var vec = a - b;
            return vec.SqrMagnitude;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetClosestPoint(this CatmullRomSpline spline, Vector3 testPoint)
        {
            var closestParam = spline.GetClosestParametrizedPoint(testPoint);
            var i = closestParam.SegmentIdx;
            // A negative index is the not-found result from GetClosestParametrizedPoint, and it is
            // reported as the same infinite vector.
            if (i < 0)
                return new Vector3(Real.Infinity, Real.Infinity, Real.Infinity);
            // Evaluates the same formula on the same four-point window and parameter, so the point
            // matches the sample chosen during the search.
            return CatmullRomSpline.GetPoint(spline[i + 0], spline[i + 1], spline[i + 2], spline[i + 3], closestParam.Parameter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real GetSignedSplineDistance(ParametrizedSplinePoint p1, ParametrizedSplinePoint p2)
        {
            // The difference comes from ParametrizedSplinePoint's subtraction operator; unlike
            // GetSplineDistance, it keeps the sign.
            Real sign = p1 - p2;
            return sign;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real GetSplineDistance(ParametrizedSplinePoint p1, ParametrizedSplinePoint p2)
        {
            // The magnitude of the same difference that GetSignedSplineDistance returns.
            return Real.Abs(p1 - p2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ParametrizedSplinePoint Move(this CatmullRomSpline spline, ParametrizedSplinePoint point, Real distance)
        {
            // Only the point's Parameter is shifted by distance; its segment index and position
            // are not read.
            var d = point.Parameter + distance;
            return spline.GetPointAtArcLength(d);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ParametrizedSplinePoint GetPointAtArcLength(this CatmullRomSpline spline, Real t)
        {
            // Reads only the last two control points, so the spline needs at least two. The result
            // names segment Count - 3, parameter One minus the distance between those two points,
            // and the second-to-last control point as its position.
            var length = (spline[spline.Count - 1] - spline[spline.Count - 2]).Magnitude;
            return new ParametrizedSplinePoint(spline.Count - 3, Real.One - length, spline[spline.Count - 2]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawDebugSpline(this CatmullRomSpline spline, DebugDrawContext drawContext, Real width,  uint rgbaColour)
        {
            // Half the band width, computed as 50/100 in fixed point; the band edges sit this far
            // to either side of the centre line.
            var halfWidth = width * Real.FromQuotient(50, 100);
            var halfApex = Real.FromLong(1140); // ~= sqrt(2)/2 * 1600
            var indexCountSpecia = 0; // track idx
            for (var i = 0; i < spline.Count - 3; i++)
            {
                // The side vector of the straight span from control point i+1 to i+2. The band for
                // segment i is built on that span, not on the curve.
                var mtx = Vector2.ToSide(spline[i + 1], spline[i + 2]);
                var leftHalf0 = spline[i + 1] - mtx * halfWidth;
                var leftHalf3 = spline[i + 2] - mtx * halfWidth;
                var rightHalf0 = spline[i + 1] + mtx * halfWidth;
                var rightHalf3 = spline[i + 2] + mtx * halfWidth;

                // Forward vectors along the span, one in each direction and each scaled by
                // halfApex, push the cap tips toward either end.
                var leftApex = Vector2.Forward(spline[i + 1], spline[i + 2]) * halfApex;
                var rightApex = Vector2.Forward(spline[i + 2], spline[i + 1]) * halfApex;

                // Start cap
                if (spline[i + 0] == spline[i + 1])
                {
                    // When control point i equals i+1, the start gets a cap of two triangles whose
                    // tips lie halfApex below the point, pushed forward and back along the span.
                    drawContext.Triangle(leftHalf0, rightHalf0, spline[i + 1] - Vector3.Up * halfApex + leftApex);
                    drawContext.Triangle(leftHalf0, rightHalf0, spline[i + 1] - Vector3.Up * halfApex + rightApex);
                }
                else
                {
                    // Otherwise, the band is joined back toward control point i through its offset
                    // edge points.
                    drawContext.Triangle(leftHalf0, spline[i + 0] - mtx * halfWidth, rightHalf0);
                    drawContext.Triangle(spline[i + 0] - mtx * halfWidth);
                    drawContext.Triangle(spline[i + 0] + mtx * halfWidth, rightHalf0);
                }

                // End Cap
                if (spline[i + 2] == spline[i + 3])
                {
                    // The same cap test is applied at the far end, where control points i+2 and
                    // i+3 are equal.
                    drawContext.Triangle(leftHalf3, rightHalf3, spline[i + 2] - Vector3.Up * halfApex + leftApex);
                    drawContext.Triangle(leftHalf3, rightHalf3, spline[i + 2] - Vector3.Up * halfApex + rightApex);
                }
                else
                {
                    drawContext.Triangle(leftHalf3, spline[i + 3] - mtx * halfWidth, rightHalf3);
                    drawContext.Triangle(spline[i + 3] - mtx * halfWidth);
                    drawContext.Triangle(spline[i + 3] + mtx * halfWidth, rightHalf3);
                }

                // Spline Line
                // Ref: http://forums.tigsource.com/index.php?topic=23564.0
                drawContext.Triangle(leftHalf0, rightHalf0, rightHalf3);
                // Two triangles sharing the diagonal from leftHalf0 to rightHalf3 fill the quad
                // between the left and right edges of the span.
                drawContext.Triangle(leftHalf0, rightHalf3, leftHalf3);

                
                
                //End Cap Triangle Shape
                var separator = spline.Count - 3;
                // separator is the segment count. Within the order steps, every step where z + 1
                // is divisible by separator takes the cross-piece branch, and the rest take the
                // sine/cosine branch; for example, order 8 and separator 3 give cross-pieces at z
                // = 2 and 5.
                var order = CatmullRomSpline.SuggestedPointsPerSegment;
                var j0 = 0;
                // j runs from 1 to order alongside z, so p goes from 1/order up to 1 inclusive,
                // while j0 stays 0.
                var j = 1;
                for (var z = 0; z < order; z++)
                {
                    var p = (Real.FromNumerator(j) / Real.FromNumerator(order));
                    if (separator > 0)
                        if ((z + 1) % separator == 0)
                        {
                            // indexCountSpecia is declared outside the segment loop, so
                            // cross-pieces advance through the control points across all segments.
                            // They stop after 30, or when index + 3 would run past the end of the
                            // spline.
                            if (indexCountSpecia < 30 && indexCountSpecia + 3 < spline.Count)
                            {
                                var normal =  Vector2.ToSide(spline[indexCountSpecia + 1], spline[indexCountSpecia + 2]);
                                var bsp = CatmullRomSpline.GetPoint(spline[indexCountSpecia + 0], spline[indexCountSpecia + 1], spline[indexCountSpecia + 2], spline[indexCountSpecia + 3], p);
                                // The cross-piece ends sit a full width, not halfWidth, to either
                                // side of the curve point.
                                var vert0 = bsp + width * normal;
                                var vert1 = bsp - width * normal;
                                drawContext.Triangle(vert0,vert1);
                                ++indexCountSpecia;
                            }
                        }
                        else if (indexCountSpecia + 3 < spline.Count)
                        {
                            // pLeft always samples the first segment (control points 0..3) at p,
                            // while pRight0 samples the segment starting at indexCountSpecia.
                            Vector3 pLeft = CatmullRomSpline.GetPoint(spline[0], spline[1], spline[2], spline[3], p);

                            // The angle is HalfPI - 2j/order; for example, order 10 and j = 1 give
                            // HalfPI - 0.2, and j = order gives HalfPI - 2.
                            Real length = HalfPI - Real.FromNumerator(2 * (j - j0)) / Real.FromNumerator(order);
                            Vector3 pRight0 = CatmullRomSpline.GetPoint(spline[indexCountSpecia], spline[indexCountSpecia + 1], spline[indexCountSpecia + 2], spline[indexCountSpecia + 3], p);

                            Real offset = Sin(length);
                            // The half-difference is divided by the sine, and the same variable is
                            // then reused for the cosine that places p1 and p2 along the line from
                            // pLeft to pRight0.
                            Vector3 norm = -(pRight0 - pLeft) / Real.FromNumerator(2) / offset;
                            offset = Cos(length);
                            Vector3 p1 = pLeft + offset * (pRight0 - pLeft) / 2 - halfWidth * norm;
                            Vector3 p2 = pLeft + offset * (pRight0 - pLeft) / 2 + halfWidth * norm;
                            drawContext.Triangle(p1,p2);
                        }
                    ++j;
                }
            }
        }

        /// <summary>
        /// Uses the same geometry as the DebugDrawContext overload, but each triangle appends three
        /// vertices to verts and one rgbaColour to colors. Every block keeps that 3:1 ratio, so
        /// triangle k uses verts[3k..3k+2] and colors[k]. Both lists are appended to and never
        /// cleared here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawDebugSpline(this CatmullRomSpline spline, Real width, uint rgbaColour, List<Vector3> verts, List<uint> colors)
        {
            var halfWidth = width * Real.FromQuotient(50, 100);
            var halfApex = Real.FromLong(1140); // ~= sqrt(2)/2 * 1600
            var indexCountSpecia = 0; // track idx
            for (var i = 0; i < spline.Count - 3; i++)
            {
                var mtx = Vector2.ToSide(spline[i + 1], spline[i + 2]);
                var leftHalf0 = spline[i + 1] - mtx * halfWidth;
                var leftHalf3 = spline[i + 2] - mtx * halfWidth;
                var rightHalf0 = spline[i + 1] + mtx * halfWidth;
                var rightHalf3 = spline[i + 2] + mtx * halfWidth;

                var leftApex = Vector2.Forward(spline[i + 1], spline[i + 2]) * halfApex;
                var rightApex = Vector2.Forward(spline[i + 2], spline[i + 1]) * halfApex;

                // Start cap
                if (spline[i + 0] == spline[i + 1])
                {
                    verts.Add(leftHalf0);
                    verts.Add(rightHalf0);
                    verts.Add(spline[i + 1] - Vector3.Up * halfApex + leftApex);

                    colors.Add(rgbaColour);

                    verts.Add(leftHalf0);
                    verts.Add(rightHalf0);
                    verts.Add(spline[i + 1] - Vector3.Up * halfApex + rightApex);

                    colors.Add(rgbaColour);
                }
                else
                {
                    verts.Add(leftHalf0);
                    // This branch adds two triangles, six vertices and two colours, joining the
                    // band toward control point i.
                    verts.Add(spline[i + 0] - mtx * halfWidth);
                    verts.Add(rightHalf0);

                    verts.Add(spline[i + 0] + mtx * halfWidth);

                    verts.Add(spline[i + 0] - mtx * halfWidth);
                    verts.Add(rightHalf0);

                    colors.Add(rgbaColour);
                    colors.Add(rgbaColour);
                }

                // End Cap
                if (spline[i + 2] == spline[i + 3])
                {
                    verts.Add(leftHalf3);
                    verts.Add(rightHalf3);
                    verts.Add(spline[i + 2] - Vector3.Up * halfApex + leftApex);

                    colors.Add(rgbaColour);

                    verts.Add(leftHalf3);
                    verts.Add(rightHalf3);
                    verts.Add(spline[i + 2] - Vector3.Up * halfApex + rightApex);

                    colors.Add(rgbaColour);

                }
                else
                {
                    verts.Add(leftHalf3);
                    verts.Add(spline[i + 3] - mtx * halfWidth);
                    verts.Add(rightHalf3);

                    verts.Add(spline[i + 3] - mtx * halfWidth);

                    verts.Add(spline[i + 3] + mtx * halfWidth);
                    verts.Add(rightHalf3);

                    colors.Add(rgbaColour);
                    colors.Add(rgbaColour);
                }

                // Spline Line
                // Ref: http://forums.tigsource.com/index.php?topic=23564.0
                verts.Add(leftHalf0);
                // The band quad is added as two triangles, with one colour after each vertex
                // triple.
                verts.Add(rightHalf0);
                verts.Add(rightHalf3);

                    colors.Add(rgbaColour);
                verts.Add(leftHalf0);
                verts.Add(rightHalf3);
                verts.Add(leftHalf3);

                colors.Add(rgbaColour);

                
                
                //End Cap Triangle Shape
                var separator = spline.Count - 3;
                var order = CatmullRomSpline.SuggestedPointsPerSegment;
                var j0 = 0;
                var j = 1;
                for (var z = 0; z < order; z++)
                {
                    var p = (Real.FromNumerator(j) / Real.FromNumerator(order));
                    if (separator > 0)
                        if ((z + 1) % separator == 0)
                        {
                            if (indexCountSpecia < 30 && indexCountSpecia + 3 < spline.Count)
                            {
                                var normal =  Vector2.ToSide(spline[indexCountSpecia + 1], spline[indexCountSpecia + 2]);
                                var bsp = CatmullRomSpline.GetPoint(spline[indexCountSpecia + 0], spline[indexCountSpecia + 1], spline[indexCountSpecia + 2], spline[indexCountSpecia + 3], p);
                                var vert0 = bsp + width * normal;
                                var vert1 = bsp - width * normal;
                                verts.Add(vert0);
                                verts.Add(vert1);
                                // The third vertex of the cross-piece is control point
                                // indexCountSpecia + 2.
                                verts.Add(spline[indexCountSpecia + 2]);

                                colors.Add(rgbaColour);
                                ++indexCountSpecia;
                            }
                        }
                        else if (indexCountSpecia + 3 < spline.Count)
                        {
                            Vector3 pLeft = CatmullRomSpline.GetPoint(spline[0], spline[1], spline[2], spline[3], p);
                            
                            Real length = HalfPI - Real.FromNumerator(2 * (j - j0)) / Real.FromNumerator(order);

                            Vector3 pRight0 = CatmullRomSpline.GetPoint(spline[indexCountSpecia], spline[indexCountSpecia + 1], spline[indexCountSpecia + 2], spline[indexCountSpecia + 3], p);

                            Real offset = Sin(length);
                            Vector3 norm = -(pRight0 - pLeft) / Real.FromNumerator(2) / offset;
                            offset = Cos(length);
                            Vector3 p1 = pLeft + offset * (pRight0 - pLeft) / 2 - halfWidth * norm;
                            Vector3 p2 = pLeft + offset * (pRight0 - pLeft) / 2 + halfWidth * norm;
                            verts.Add(p1);
                            verts.Add(p2);
                            // pRight0 closes the triangle together with p1 and p2.
                            verts.Add(pRight0);
                            colors.Add(rgbaColour);
                        }
                    ++j;
                }
            }
        }
    }
}

// Left out of the build: CatmullRomSplineHelper, moved here verbatim from SplineData.cs. Nothing calls it, and
// it is written against another CatmullRomSpline (GetPoint, PointCount, SegmentData, Setup) and Mathr.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Serialization;

namespace Carbon.Core.Data
{
    public static class CatmullRomSplineHelper
    {
        #region CatmullRom Position Sampling

        /// <summary>
        /// Get point on the catmull-rom spline, segment homogeneous function, for x, y and z.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetCatmullRomPosition(Real t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Real oneOverTwo = Real.OneOverTwo;
            Vector3 a = 2f * p1;
            Vector3 b = p2 - p0;
            Vector3 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
            Vector3 d = -p0 + 3f * p1 - 3f * p2 + p3;

            Real t2 = t * t;
            Real t3 = t2 * t;

            return oneOverTwo * (a + (b * t) + (c * t2) + (d * t3));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetCatmullRomPosition(CatmullRomSpline spline, Real t, int controlPointIndex)
        {
            Vector3 p0 = spline.GetPoint(controlPointIndex - 1);
            Vector3 p1 = spline.GetPoint(controlPointIndex);
            Vector3 p2 = spline.GetPoint(controlPointIndex + 1);
            Vector3 p3 = spline.GetPoint(controlPointIndex + 2);

            return GetCatmullRomPosition(t, p0, p1, p2, p3);
        }

        /// <summary>
        /// Get tangent on the catmull-rom spline, segment derivative function, for x, y and z.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetCatmullRomDerivative(Real t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Real oneOverTwo = Real.OneOverTwo;
            Vector3 a = p2 - p0;
            Vector3 b = 2f * p0 - 5f * p1 + 4f * p2 - p3;
            Vector3 c = -p0 + 3f * p1 - 3f * p2 + p3;

            Real t2 = t * t;
            return oneOverTwo * (a + 2f * b * t + 3 * c * t2);
        }

        #endregion

        #region CatmullRom Normal and Tangent Vectors Sampling

        /// <summary>
        /// Find the normalized normal vector on the spline
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetCatmullRomNormal(Real t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vector3 normal = Vector3.Cross(GetCatmullRomPosition(t, p0, p1, p2, p3).normalized,
                GetCatmullRomDerivative(t, p0, p1, p2, p3).normalized).normalized;

            return normal;
        }

        /// <summary>
        /// Get both normal and tangent vectors at once
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetCatmullRomNormalTangent(Real t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3,
            out Vector3 normal, out Vector3 tangent)
        {
            tangent = GetCatmullRomDerivative(t, p0, p1, p2, p3);
             
            normal = Vector3.Cross(GetCatmullRomPosition(t, p0, p1, p2, p3).normalized,
                tangent.normalized).normalized;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetClampedIndex(this CatmullRomSpline spline, int index)
        {
            return Mathr.Clamp(index, 0, spline.PointCount - 1);
        }
        #endregion
        
        #region Parametrization

        /// <summary>
        /// Calculates information regarding the number of sub-segments and their length.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateSubsegmentPointsInfo(this CatmullRomSpline spline, int segmentIndex)
        {
            if (spline.PointCount < 4)
            {
                return;
            }

            if (!PreprocessSubsegmentPointInfo(spline, segmentIndex))
            {
                return;
            }

            // Start Segment
            var segmentNodeInfo = spline.SegmentData[segmentIndex];
            segmentNodeInfo.SegmentLength = GetLengthSimpsons(spline, segmentIndex, 0, 1);
            segmentNodeInfo.TValueForSubSegment[0] = 0;
            segmentNodeInfo.TotalArcLengthTillNode[0] = 0;

            int subSegmentCount = segmentNodeInfo.SubSegmentCount;
            Assert.IsTrue(subSegmentCount >= 0, $"Sub Segment Count not valid {subSegmentCount}");

            Real subSegmentLen = segmentNodeInfo.SegmentLength / (Real)subSegmentCount;
                
            for (int i = 1; i <= subSegmentCount; i++)
            {
                Real prevSubSegmentTVal = segmentNodeInfo.TValueForSubSegment[i - 1];
                Assert.IsTrue(prevSubSegmentTVal >= 0, "TValue not valid");

                Real arcLengthTillNode = segmentNodeInfo.TotalArcLengthTillNode[i - 1];
                Assert.IsTrue(arcLengthTillNode >= 0 && arcLengthTillNode <= segmentNodeInfo.SegmentLength,
                    "ArcLengthTillNode value not valid");

                Real nextSubSegmentTVal = FindTValue(spline, segmentIndex, arcLengthTillNode + subSegmentLen, segmentNodeInfo.SegmentLength);
                Assert.IsTrue(nextSubSegmentTVal >= prevSubSegmentTVal,
                    "Calculated TValue is not greater than previous");

                var subSegmentArcLength = GetLengthSimpsons(spline, segmentIndex, prevSubSegmentTVal, nextSubSegmentTVal);

                segmentNodeInfo.TValueForSubSegment[i] = nextSubSegmentTVal;
                segmentNodeInfo.TotalArcLengthTillNode[i] = arcLengthTillNode + subSegmentArcLength;
            }

            segmentNodeInfo.TotalArcLengthTillNode[subSegmentCount] = segmentNodeInfo.SegmentLength;
            segmentNodeInfo.TValueForSubSegment[subSegmentCount] = 1;
            spline.SegmentData[segmentIndex] = segmentNodeInfo;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool PreprocessSubsegmentPointInfo(CatmullRomSpline spline, int segmentIndex)
        {
            int ctrlPointIndex = segmentIndex;
            var currentNodeInfo = spline.SegmentData[segmentIndex];

            int subSegmentCount = spline.Setup.SegmentResolution;

            if (Real.Abs(spline.PointArray[ctrlPointIndex + 1] - spline.PointArray[ctrlPointIndex]) > spline.Setup.SubSegmentSensitivity)
            {
                //increase manually
                subSegmentCount *= 2;
            }

            subSegmentCount = Mathr.CalcuateNextPrime(subSegmentCount);
            currentNodeInfo.SegmentLength = GetLengthSimpsons(spline, segmentIndex, 0, 1);
            currentNodeInfo.SubSegmentCount = subSegmentCount;
            Real previousArcLength = currentNodeInfo.SegmentLength / subSegmentCount;

            //If the distance between previous node.arclength and totallength is less than 5% then we will keep our resolution.
            if (Real.Abs((previousArcLength - currentNodeInfo.SegmentLength) /
                         currentNodeInfo.SegmentLength) < (Real)0.05f)
            {
                return true;
            }

            int maxSubSegmentation = 100;
            for (int subSegmentationCount = subSegmentCount; subSegmentationCount < maxSubSegmentation; subSegmentationCount = Mathr.CalcuateNextPrime(subSegmentationCount))
            {
                currentNodeInfo.SubSegmentCount = subSegmentationCount;

                Real currentArcLength = currentNodeInfo.SegmentLength / subSegmentationCount;
                if (previousArcLength > currentArcLength)
                {
                    //We are looking for the subsegment that lies between perfect optimization 
                    //and a little bit more segmentation in that case.
                    // previousArcLength < segment_length <currentArcLength
                    subSegmentCount = subSegmentationCount;
                    break;
                }

                previousArcLength = currentArcLength;
            }
            spline.SegmentData[segmentIndex] = currentNodeInfo;
            return true;
        }

        /// <summary>
        /// Gives constant velocity along the spline.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateParametrization(this CatmullRomSpline spline)
        {
            int ctrlPointCount = spline.Setup.ControlPointCount;
            if (ctrlPointCount < 4)
            {
                return;
            }
              
            for (int i = 0; i < spline.Setup.SegmentCount; i++)
            {
                var segmentNodeInfo = spline.SegmentData[i];
                segmentNodeInfo.SegmentLength = GetLengthSimpsons(spline, i, 0, 1);

                Real accumArcLength = 0;
                Real currentGlobalLength = segmentNodeInfo.SegmentLength;
                int subSegmentCount = segmentNodeInfo.SubSegmentCount;
                Real divisionBetweenSegments = segmentNodeInfo.SegmentLength / subSegmentCount;

                int counter = 0;
                for (int subSegment = 0; subSegment <= subSegmentCount; subSegment++)
                {
                    Real tValue;
                    if (subSegment == subSegmentCount)
                    {
                        tValue = 1;
                        segmentNodeInfo.TValueForSubSegment[subSegment] = tValue;
                        segmentNodeInfo.TotalArcLengthTillNode[subSegment] = segmentNodeInfo.SegmentLength;
                    }
                    else
                    {
                        Real derivativeMag =
                            GetCatmullRomDerivative(0, spline.PointArray[i], spline.PointArray[i + 1],
                                spline.PointArray[i + 2], spline.PointArray[i + 3]).magnitude;

                        while (accumArcLength < divisionBetweenSegments && currentGlobalLength > 0)
                        {
                            accumArcLength += derivativeMag * (Real)0.005;

                            currentGlobalLength = (Real) 0.005;

                            derivativeMag = GetCatmullRomDerivative(counter * (Real)0.005, spline.PointArray[i],
                                    spline.PointArray[i + 1],
                                    spline.PointArray[i + 2], spline.PointArray[i + 3])
                                .magnitude;

                            counter++;
                        }

                        tValue = FindTValue(spline, i, accumArcLength, divisionBetweenSegments);

                        segmentNodeInfo.TValueForSubSegment[subSegment] = tValue;
                        segmentNodeInfo.TotalArcLengthTillNode[subSegment] = segmentNodeInfo.SegmentLength;
                        accumArcLength = 0;
                    }
                }
                spline.SegmentData[i] = segmentNodeInfo;
            }
        }

        /// <summary>
        /// Derivative of the catmull-rown function length integral
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetArcLengthIntegrand(this CatmullRomSpline spline, int nodeIndex, Real t)
        {
            Vector3 derivative = GetCatmullRomDerivative(t,
                spline.PointArray[nodeIndex], spline.PointArray[nodeIndex + 1],
                spline.PointArray[nodeIndex + 2], spline.PointArray[nodeIndex + 3]);

            return derivative.magnitude;
        }

        /// <summary>
        /// Get Length of a segment of the catmull-rom spline using simpson's rule
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real GetLengthSimpsons(this CatmullRomSpline spline, int nodeIndex, Real tStart, Real tEnd)
        {
            Real a = tStart;
            Real b = tEnd;

            Real[] t = {(a + b) / 2, (a + ((b - a) / 2)), (b - ((b - a) / 2))}; //calculate the points to take samples at

            //loop over t and add up derivative magnitude as calc via function
            Real sum = 0;
            for (int i = 0; i < 3; i++)
            {
                sum += spline.GetArcLengthIntegrand(nodeIndex, t[i]);
            }

            return ((b - a) * (sum / 3)); //simpsons rule that outputs the length
        }

        /// <summary>
        /// Calculates the point on catmull-rom spline parametrically using simplsons rule at equal short distances (resolution) against 
        /// total length. And gets the point at which traveled (from previous point) distance by constant distance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real FindTValue(this CatmullRomSpline spline, int nodeIndex, Real d, Real totalLength)
        {
            Real t = 0;
            Real res = (Real)0.005; //increasing this makes the stepping equal distance on the spline which adds a smoothness - it makes the function finding the next node slower

            Real splineLength = 0;
            do
            {
                Real tNext = t + res;
                Real temp = GetLengthSimpsons(spline, nodeIndex,
                    Real.ClampOneAndMinusOne(t),
                    Real.ClampOneAndMinusOne(tNext));
                splineLength += Real.Abs(temp); //keep adding the legnth of small steps

                t = tNext;

            } while (splineLength < d && t < 1);

            return Real.Clamp(Real.Abs(splineLength) / totalLength, 0, 1);
        }

        #endregion
    }
}

/*
 * Describes a named Catmull-Rom path through Q64 Vector3 control points that can loop. It carries
 * public collections of per-segment subsegment point data and of parametrized points, and it
 * answers Real-valued queries for subsegment and total arc length. The class is marked
 * Serializable, and kNumDivisionsPerSegment, set to 10, is public for other code to read.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Data
{
    [Serializable]
    public sealed class CatmullRomSpline
    {
        private const int kNumExpectedPoints = 10;
        public const int kNumDivisionsPerSegment = 10;
        
        private Collection<Numerics.Q64.Vector3> mControlPoints;

        /// <summary>
        /// SegmentsPointsInfo and ParametrizedPoints are public fields rather than properties, so
        /// callers can replace or change them with no setter involved.
        /// </summary>
        public Collection<SplineSubsegmentPointInfo[]> SegmentsPointsInfo;
        public Collection<ParametrizedSplinePoint> ParametrizedPoints;
        private bool mIsLooping;
        private string mName;
        private string mParentPath;

        public Collection<Numerics.Q64.Vector3> ControlPoints
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mControlPoints;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mControlPoints = value;
        }

        /// <summary>
        /// The setter only stores the flag and leaves the control points and the public point
        /// collections unchanged.
        /// </summary>
        public bool IsLooping
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mIsLooping;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mIsLooping = value;
        }
        
        
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mName;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mName = value;
        }

        public string ParentPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mParentPath;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mParentPath = value;
        }

        public int ControlPointCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mControlPoints == null ? 0 : mControlPoints.Count; }
        }

        /// <summary>
        /// A segment runs between the middle two of four consecutive control points; a looping spline wraps around.
        /// </summary>
        public int SegmentCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mIsLooping ? ControlPointCount : (ControlPointCount > 3 ? ControlPointCount - 3 : 0); }
        }

        /// <summary>
        /// Length of a subsegment, counted over all segments, kNumDivisionsPerSegment to a segment.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real SegmentLength(int subsegmentIndex)
        {
            return SegmentsPointsInfo[subsegmentIndex / kNumDivisionsPerSegment][subsegmentIndex % kNumDivisionsPerSegment].SubsegmentLength;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real TotalArcLength()
        {
            Real length = Real.Zero;
            for (int i = 0; i < SegmentsPointsInfo.Count; ++i)
            {
                foreach (SplineSubsegmentPointInfo subsegment in SegmentsPointsInfo[i])
                {
                    length += subsegment.SubsegmentLength;
                }
            }
            return length;
        }
    }
}

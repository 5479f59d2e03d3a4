/*
 * Exercises an assortment of numeric, collection, geometry and helper types, one fact per area,
 * with each test building its inputs inline and checking the outputs with worked values. Results
 * of type Real are turned into doubles through D from RealMathTests so they can be compared
 * against plain literals. Nothing is shared between the tests except the statically imported
 * helpers. The random test also checks that a generator refuses use from a thread other than the
 * one that created it. The spline test fills in per-subsegment lengths by hand so that segment and
 * total lengths can be predicted exactly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Data;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Fixed;
using Carbon.Core.Numerics.Float;
using Carbon.Core.Numerics.Generic;
using Carbon.Core.Numerics.Graph;
using Carbon.Core.Numerics.Q64;
using Xunit;
using static Carbon.Core.Tests.Numerics.GeometryTests;
using static Carbon.Core.Tests.Numerics.RealMathTests;
using Random = Carbon.Core.Numerics.Q64.Random;

namespace Carbon.Core.Tests.Numerics
{
    public class MiscNumericsTests
    {
        [Fact]
        public void RandomStaysInRangeOnItsOwnThreadOnly()
        {
            var random = new Random();
            for (int i = 0; i < 50; ++i)
            {
                // The upper bound is exclusive here: Next(5, 10) may give 5 through 9 but never
                // 10.
                Assert.InRange(random.Next(5, 10), 5, 9);
                Assert.InRange(D(random.Next(Real.Two)), 0, 2);
                Assert.InRange(D(random.Next(Real.One, Real.Two)), 1, 2);
            }
            // An exception thrown on another thread does not reach Join, so the lambda stores it
            // here for the assertion after the thread ends.
            Exception fromOtherThread = null;
            var thread = new Thread(() => { try { random.Next(); } catch (Exception e) { fromOtherThread = e; } });
            thread.Start();
            thread.Join();
            // The generator is expected to be tied to its creating thread, so even a plain Next()
            // from elsewhere must throw InvalidOperationException.
            Assert.IsType<InvalidOperationException>(fromOtherThread);
        }

        [Fact]
        public void HermiteInterpolationAndNoise()
        {
            // With zero derivatives at both ends the curve from 0 to 1 is 3t²−2t³.
            var from = new CubicHermiteInterpolation.ValueAndDerivative { value = 0, derivative = 0 };
            var to = new CubicHermiteInterpolation.ValueAndDerivative { value = 1, derivative = 0 };
            // At t = 0.5 that gives 3·0.25 − 2·0.125 = 0.5.
            Assert.Equal(0.5, D(CubicHermiteInterpolation.InterpolateValueRelative01(from, to, Real.Half)));
            // The slope of 3t²−2t³ is 6t−6t², which is 1.5 at t = 0.5. The expected 0.75 is that
            // slope scaled by 1/2.
            Assert.Equal(0.75, D(CubicHermiteInterpolation.InterpolateDerivative(from, to, 1, 2)));

            var noise = new QuasiPeriodicNoise(new[] { new WaveletAttributes(2, 4), new WaveletAttributes(1, 8) });
            // Sample yields value and derivative together. The two single-purpose accessors below
            // must give the same numbers at the same point.
            noise.Sample(0, out Real value, out Real derivative, out _);
            Assert.Equal(1.5, D(value));
            Assert.Equal(D(value), D(noise.SampleValueAt(0)));
            Assert.Equal(D(derivative), D(noise.SampleDerivativeAt(0)));
        }

        [Fact]
        public void BitAndByteTricks()
        {
            // 0xFF has eight set bits. Reverse mirrors the bit order of a byte, so bit 0 moves to
            // bit 7 (0x80).
            Assert.Equal(8UL, Bitwise.HammingWeight(0xFF));
            Assert.Equal(0x80, Bitwise.Reverse((byte)1));
            // 5 rounds up to the next power of two, 8. 64 is 2^6.
            Assert.Equal(8u, Bitwise.RoundUpPowerOf2(5));
            Assert.Equal(6, Bitwise.Log2ForPowerOf2(64));
            Assert.Equal(1000, Bitwise.PowerOf10(3));
            // Make01 maps any non-zero value to 1 and zero to 0.
            Assert.Equal(1u, Bitwise.Make01(8u));
            Assert.Equal(0, Bitwise.Make01(0));
            // Rotating 0x80000001 left by one carries the top bit round to bit 0, giving
            // 0x00000003. Rotating right carries bit 0 to the top, giving 0xC0000000.
            Assert.Equal(3u, Bitwise.CircularShiftLeft(0x80000001, 1));
            Assert.Equal(0xC0000000u, Bitwise.CircularShiftRight(0x80000001, 1));
            // Both conversions are expected to reverse the byte order of the value.
            Assert.Equal((ushort)0x3412, Bytewise.HTON((ushort)0x1234));
            Assert.Equal(0x78563412, Bytewise.NTOH(0x12345678));
        }

        [Fact]
        public void OtherNumberTypes()
        {
            // 1.5 · 2.25 = 3.375, which the type is expected to hold exactly.
            Assert.Equal(3.375f, (float)((UQ10_6)1.5f * (UQ10_6)2.25f));
            Assert.Equal(2f, (float)((UQ10_6)3f - (UQ10_6)1f));
            // Subtracting a larger value is expected to give 0, not a negative or wrapped result.
            Assert.Equal(0f, (float)((UQ10_6)1f - (UQ10_6)2f));
            Assert.Equal(2.5f, Mathf.Lerp(2, 3, 0.5f));
            Assert.Equal(3, GenericMath.Clamp(5, 0, 3));
        }

        [Fact]
        public void SortingAndSelection()
        {
            int[] array = { 3, 1, 4, 1, 5, 9, 2, 6 };
            // The bounds are inclusive, so the last index is Length − 1.
            QuickSort<int>.Run(array, 0, array.Length - 1, Comparer<int>.Default);
            Assert.Equal(new[] { 1, 1, 2, 3, 4, 5, 6, 9 }, array);

            var list = new List<int> { 7, 3, 9, 1, 5 };
            // Selecting rank 2 within indices 0..4 puts the third-smallest value, 5, at index 2,
            // with smaller values before it and larger ones after it.
            CollectionAlgorithms.QuickSelect<List<int>, int>(list, 0, 4, 2, (a, b) => a.CompareTo(b));
            Assert.Equal(5, list[2]);
            Assert.True(list[0] < 5 && list[1] < 5 && list[3] > 5 && list[4] > 5);
            // A rank of −1 is expected to leave the whole range fully sorted.
            CollectionAlgorithms.QuickSelect<List<int>, int>(list, 0, 4, -1, (a, b) => a.CompareTo(b));
            Assert.Equal(new[] { 1, 3, 5, 7, 9 }, list);

            // A reversed comparer makes the insertion sort order the list descending.
            CollectionAlgorithms.InsertionSort<List<int>, int>(list, (a, b) => b.CompareTo(a));
            Assert.Equal(new[] { 9, 7, 5, 3, 1 }, list);
            CollectionAlgorithms.SwapValues<List<int>, int>(list, 0, 4);
            Assert.Equal(new[] { 1, 7, 5, 3, 9 }, list);
        }

        [Fact]
        public void WeightedShuffleSkipsItsHistoryInOrder()
        {
            var contents = new Collection<Tuple<string, Real>>();
            contents.Add(Tuple.Create("a", Real.FromInt(5)));
            contents.Add(Tuple.Create("b", Real.FromInt(20)));
            contents.Add(Tuple.Create("c", Real.FromInt(75)));
            var shuffle = new WeightedRandomShuffle<string>();
            // With a history of 2, the last two picks are barred from being drawn again.
            shuffle.Init(contents, 2);
            var random = new Random();

            // Three draws from three items must all differ. By the fourth draw, the two most
            // recent picks are barred, so only the first pick is left. This holds whatever the
            // weights are.
            string first = shuffle.NextElement(random), second = shuffle.NextElement(random), third = shuffle.NextElement(random);
            Assert.Equal(3, new HashSet<string> { first, second, third }.Count);
            Assert.Equal(first, shuffle.NextElement(random));

            // With no history, any item may come next.
            shuffle.Init(contents, 0);
            Assert.Contains(shuffle.NextElement(random), new[] { "a", "b", "c" });
        }

        [Fact]
        public void GraphFindsTheMaximumClique()
        {
            // Vertices are linked when they differ by at most 2. Vertex 1 therefore links to 2 and
            // 3 but not to itself or to 10 and 11, which gives two neighbours.
            var graph = new Graph<int>(new GraphThresholdComparer<int, int>((a, b, threshold) => System.Math.Abs(a - b) <= threshold, 2));
            foreach (int vertex in new[] { 1, 2, 3, 10, 11 })
                graph.AddVertex(vertex);
            Assert.Equal(2, graph.Vertices[0].Neighbours.Count);

            var clique = new Collection<int>();
            // The graph splits into the groups {1, 2, 3} and {10, 11}. The larger one is the
            // maximum clique.
            new GraphMaxCliqueFinder<int>().GetMaximumCliqueForGraph(graph, clique, 10);
            Assert.Equal(new[] { 1, 2, 3 }, Sorted(clique.Items));
        }

        /// <summary>
        /// Sorts the array in place and returns that same array, so a result can be sorted inline
        /// before comparison.
        /// </summary>
        private static int[] Sorted(int[] values)
        {
            Array.Sort(values);
            return values;
        }

        [Fact]
        public void SmallHelpers()
        {
            var buffered = new DoubleBuffered<string>();
            // The value set on one side only becomes readable through Acquire after Swap. Each
            // Acquire is paired with a Release.
            buffered.Set("a");
            buffered.Swap();
            Assert.Equal("a", buffered.Acquire());
            buffered.Release();

            // The 2D components become X and Z, and the extra argument becomes Y.
            Assert.Equal(new Vector3(2, 1, 5), VectorHelper.SimVector2ToSimVector3(V(2, 5), 1));
            // Flatten3 zeroes Y and keeps a 3D vector. Flatten drops Y and returns the X and Z
            // pair.
            Assert.Equal(new Vector3(3, 0, 5), VectorHelper.Flatten3(new Vector3(3, 4, 5)));
            Assert.Equal(V(3, 5), VectorHelper.Flatten(new Vector3(3, 4, 5)));

            // Updating an ID keeps only the part after the underscore as the spline name.
            Assert.Equal("b", SplineID.UpdateSplineID(new SplineID("a_b")).SplineName);
            // A default-constructed ID is expected to equal None, including by hash.
            Assert.Contains(SplineID.None, new HashSet<SplineID> { new SplineID() });

            Assert.Equal(Colour.Red, Colour.FromRGBA(255, 0, 0, 255));
            Assert.Equal("RGBA(0, 255, 255, 255)", Colour.Cyan.ToString());

            MapHelper.GetBilinearInterpolationParameters(new Vector2(Real.FromRational(5, 2), Real.FromRational(5, 4)), 1, 4, 4,
                out int anchorX, out int anchorY, out Real u, out Real v);
            // For the position (2.5, 1.25), the expected anchor cell is (1, 0) with weights u =
            // 0.5 and v = 0.75.
            Assert.Equal((1, 0, 0.5, 0.75), (anchorX, anchorY, D(u), D(v)));
        }

        [Fact]
        public void CatmullRomSplineCountsAndLengths()
        {
            var spline = new CatmullRomSpline { ControlPoints = new Collection<Vector3>() };
            for (int i = 0; i < 5; ++i)
                spline.ControlPoints.Add(new Vector3(i, 0, 0));
            // Five open control points make two segments. Looping makes one segment per control
            // point.
            Assert.Equal(5, spline.ControlPointCount);
            Assert.Equal(2, spline.SegmentCount);
            spline.IsLooping = true;
            Assert.Equal(5, spline.SegmentCount);

            // The lengths are set by hand: every subsegment of segment 0 has length 1, and every
            // subsegment of segment 1 has length 2.
            spline.SegmentsPointsInfo = new Collection<SplineSubsegmentPointInfo[]>();
            for (int segment = 0; segment < 2; ++segment)
            {
                var subsegments = new SplineSubsegmentPointInfo[CatmullRomSpline.kNumDivisionsPerSegment];
                for (int i = 0; i < subsegments.Length; ++i)
                    subsegments[i].SubsegmentLength = Real.FromInt(segment + 1);
                spline.SegmentsPointsInfo.Add(subsegments);
            }
            // Index 11 falls in the second segment, whose subsegments have length 2.
            Assert.Equal(2.0, D(spline.SegmentLength(11)));
            // Both segments have kNumDivisionsPerSegment subsegments, so the total is that count
            // times 1 + 2. The expected 30 ties the count to 10.
            Assert.Equal(30.0, D(spline.TotalArcLength()));
        }
    }
}

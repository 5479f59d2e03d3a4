/*
 * Summarizes a set of integer samples as count, min, max and sum, and merges such summaries.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Carbon.Core.Metrics
{
	[StructLayout(LayoutKind.Sequential)]
	public struct MetricStats
	{
		public int SampleCount;
		public int Min;
		public int Max;
		public long AggregateValue;

		/// <summary>
		/// Min starts at int.MaxValue and Max at int.MinValue, so the first real sample replaces
		/// both.
		/// </summary>
		internal static readonly MetricStats kEmptyStats = new MetricStats(0, int.MaxValue, int.MinValue, 0);

		public int StepAverage
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return SampleCount == 0 ? 0 : (int)(AggregateValue / SampleCount); }
		}

		public float TrueAverage
		{
			// Unlike StepAverage, this divides with no zero check, so an empty record yields NaN.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return (float)AggregateValue / SampleCount; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public MetricStats(int count, int min, int max, long total)
		{
			SampleCount = count;
			Min = min;
			Max = max;
			AggregateValue = total;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(MetricStats other)
		{
			// Merging {2 samples, min 3, max 9, sum 12} with {1, 1, 1, 1} gives {3, 1, 9, 13}.
			SampleCount += other.SampleCount;
			AggregateValue += other.AggregateValue;

			if (other.Max > Max)
				Max = other.Max;

			if (other.Min < Min)
				Min = other.Min;
		}
	}
}

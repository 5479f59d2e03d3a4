/*
 * Counts events between ticks and turns each tick's count into rate and average figures.
 * DoIncrement adds to a running count. On each Tick from ApplicationMetrics that count is stored
 * as the newest entry of a ten-slot ring, folded into the all-time totals as a one-sample record,
 * and fed into a weighted moving average. The count then restarts at zero.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Metrics
{
	public sealed class Counter : Metric
	{
		private const int kWeightedSamples = 10;
		private readonly int mSamplingWindowMilliseconds;

		private readonly int kMaxSampleSize;

		private int mCounter;

		private readonly int[] mValues;
		private int mValuesHeadIndex;
		private int mSampleCount;

		private MetricStats mCurrentWindowStats;
		private MetricStats mAllTimeStats;

		private int mWeightedWindowAverage;
		private long mWeightedWindowSum;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Counter(string name, int sampleWindowMilliseconds) : base(name)
		{
			mSamplingWindowMilliseconds = sampleWindowMilliseconds;
			kMaxSampleSize = kWeightedSamples;
			mValues = new int[kMaxSampleSize];
			Reset();
		}


		public int CurrentWindowSum
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mSampleCount > 0 ? mValues[mValuesHeadIndex] : 0; }
		}

		public int CurrentPerSecond
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return (int)(CurrentWindowSum * (ApplicationMetrics.kMillisecondsPerSecond / (float)mSamplingWindowMilliseconds)); }
		}

		public int CurrentPerMinute
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return (int)(CurrentWindowSum * (ApplicationMetrics.kMillisecondsPerMinute / (float)mSamplingWindowMilliseconds)); }
		}

		public long Total
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return AllTime.AggregateValue; }
		}

		public override MetricStats AllTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mAllTimeStats; }
		}

		public override int CurrentAverage
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mCurrentWindowStats.StepAverage; }
		}

		public override int WeightedAverage
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mWeightedWindowAverage; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetCurrentPerInterval(int intervalMilliseconds)
		{
			return (int)(CurrentWindowSum * (intervalMilliseconds / (float)mSamplingWindowMilliseconds));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override void Tick()
		{
			// Reset leaves the head on the last slot, so the first Tick writes slot 0; the sample
			// count stops growing at 10.
			mSampleCount = mSampleCount + 1 > kMaxSampleSize ? kMaxSampleSize : mSampleCount + 1;
			mValuesHeadIndex = mValuesHeadIndex + 1 == kMaxSampleSize ? 0 : mValuesHeadIndex + 1;

			var currValue = mCounter;
			mCounter = 0;

			mValues[mValuesHeadIndex] = currValue;

			mCurrentWindowStats = new MetricStats(1, currValue, currValue, currValue);

			// Each tick adds one sample, so AllTime counts ticks, and its AggregateValue, returned
			// by Total, sums every increment since Reset.
			mAllTimeStats.Add(mCurrentWindowStats);

			// The sum tracks about ten times the average: starting from 0 with counts of 50, the
			// sum goes 50, 95, 136 and the average 5, 9, 13, approaching 50.
			mWeightedWindowSum += currValue - mWeightedWindowSum / kWeightedSamples;
			mWeightedWindowAverage = (int)(mWeightedWindowSum / kWeightedSamples);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Reset()
		{
			mCounter = 0;
			mValuesHeadIndex = kMaxSampleSize - 1;
			mSampleCount = 0;
			mCurrentWindowStats = MetricStats.kEmptyStats;
			mAllTimeStats = MetricStats.kEmptyStats;
			mWeightedWindowAverage = 0;
			mWeightedWindowSum = 0;
			System.Array.Clear(mValues, 0, mValues.Length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[System.Diagnostics.Conditional("FEATURE_APPLICATION_METRICS")]
		internal void DoIncrement(int amount)
		{
			mCounter += amount;
		}
	}
}

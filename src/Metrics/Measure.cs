/*
 * Collects sampled integer values and summarizes them per tick. DoSet offers each value to a
 * producer-consumer queue with a backlog setting of 8. Tick, holding mLock, drains that queue into
 * min, max, sum and count, and merges this window into the all-time stats. It also stores the
 * window in a ten-slot ring and feeds the window's mean into a weighted moving average.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Core.Metrics
{
	public sealed class Measure : Metric
	{
		private readonly object mLock;

		private readonly int kMaxSampleSize;

		private MetricStats mCurrentStats;
		private MetricStats mAllTimeStats;

		private const int kDefaultMaxUnprocessedSampleBacklog = 8;

		private const int kWeightedSamples = 10;
		private int mSampleCount;
		private int mValuesHeadIndex;
		private readonly MetricStats[] mValues;
		private int mWeightedWindowAverage;
		private long mWeightedWindowSum;

		private readonly ProducerConsumerQueue<int> mSamples = new ProducerConsumerQueue<int>();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Measure(string name, int sampleWindowMilliseconds) : base(name)
		{
			mLock = new object();
			kMaxSampleSize = kWeightedSamples;
			mValues = new MetricStats[kMaxSampleSize];
			Reset();
		}

		public MetricStats Current
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mCurrentStats; }
		}

		public override MetricStats AllTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mAllTimeStats; }
		}

		public override int CurrentAverage
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mCurrentStats.StepAverage; }
		}

		public override int WeightedAverage
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mWeightedWindowAverage; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override void Tick()
		{
			lock (mLock)
			{
				// Only Tick folds samples into mCurrentStats, and it then resets it, so Current
				// read between ticks reports the empty stats and CurrentAverage reports 0.
				while (mSamples.TryConsume(out var value))
				{
					if (value < mCurrentStats.Min)
						mCurrentStats.Min = value;

					if (value > mCurrentStats.Max)
						mCurrentStats.Max = value;

					mCurrentStats.AggregateValue += value;
					++mCurrentStats.SampleCount;
				}

				mAllTimeStats.Add(mCurrentStats);

				var windowStats = mCurrentStats;
				mCurrentStats = MetricStats.kEmptyStats;

				mSampleCount = mSampleCount + 1 > kMaxSampleSize ? kMaxSampleSize : mSampleCount + 1;

				mValuesHeadIndex = mValuesHeadIndex + 1 == kMaxSampleSize ? 0 : mValuesHeadIndex + 1;

				mValues[mValuesHeadIndex] = windowStats;
				var currValue = mValues[mValuesHeadIndex];

				// A window with no samples counts as a mean of 0, pulling the weighted average
				// toward 0; values 4, 6 and 11 give 21 / 3 = 7 by integer division.
				var currAverage = currValue.SampleCount == 0 ? 0 : currValue.AggregateValue / currValue.SampleCount;

				mWeightedWindowSum += currAverage - mWeightedWindowSum / kWeightedSamples;
				mWeightedWindowAverage = (int)(mWeightedWindowSum / kWeightedSamples);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Reset()
		{
			lock (mLock)
			{
				mSampleCount = 0;
				mValuesHeadIndex = kMaxSampleSize - 1;
				mCurrentStats = MetricStats.kEmptyStats;
				mAllTimeStats = MetricStats.kEmptyStats;
				mWeightedWindowAverage = 0;
				mWeightedWindowSum = 0;
				// Clears the ring and then drains the queue, so values set before Reset never
				// reach a later Tick.
				System.Array.Clear(mValues, 0, mValues.Length);
				while (mSamples.TryConsume(out _)) ;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[System.Diagnostics.Conditional("FEATURE_APPLICATION_METRICS")]
		internal void DoSet(int value)
		{
			// The result of TryProduce is ignored, so the caller is not told whether the value was
			// queued.
			mSamples.TryProduce(kDefaultMaxUnprocessedSampleBacklog, value);
		}
	}
}

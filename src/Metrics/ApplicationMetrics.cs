/*
 * Holds a process-wide registry of metrics and drives their periodic ticks. Create builds a metric
 * of the requested type through its (name, window) constructor and appends it to a growable array
 * under a lock. Update accumulates elapsed time and ticks every registered metric once per full
 * interval. Calls to the methods marked Conditional are removed at compile time unless
 * FEATURE_APPLICATION_METRICS is defined, while Create runs in every build.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Metrics
{
	public static class ApplicationMetrics
	{
		public const int kMillisecondsPerSecond = 1000;
		public const int kMillisecondsPerMinute = 60000;

		private static Metric[] sMetrics;
		private static int sMaxMetrics;
		private static int sNumMetrics;

		private static object sLock = new object();

		private static int sTickIntervalMilliseconds;
		private static int sMillisecondAccumulator;

		public static IEnumerable<Metric> Metrics
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Reads the array without taking sLock; ResetAll takes the lock itself around its
				// enumeration.
				for (var i = 0; i < sNumMetrics; i++)
				{
					yield return sMetrics[i];
				}
			}
		}

		[Conditional("FEATURE_APPLICATION_METRICS")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Initialize(int maxMetrics, int tickIntervalMilliseconds)
		{
			sMetrics = new Metric[maxMetrics];
			sLock = new object();
			sMaxMetrics = maxMetrics;
			sTickIntervalMilliseconds = tickIntervalMilliseconds;
		}

		[Conditional("FEATURE_APPLICATION_METRICS")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Shutdown()
		{
			sMetrics = null;
			sNumMetrics = 0;
			sMaxMetrics = 0;
		}

		/// <summary>
		/// Initializes and returns a new Metric of the provided type
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TMetric Create<TMetric>(string name, int sampleWindowMilliseconds) where TMetric : Metric
		{
			lock (sLock)
			{
				// TMetric needs a public constructor taking (string, int), or Activator throws
				// MissingMethodException.
				var resultingMetric = (TMetric)System.Activator.CreateInstance(typeof(TMetric),
					name, sampleWindowMilliseconds);

				if (sMetrics == null || sNumMetrics >= sMetrics.Length)
				{
					// Capacity starts at 1 when the array is unset, including after Shutdown, and
					// doubles when full: 1, 2, 4, 8, whatever maxMetrics was.
					System.Array.Resize(ref sMetrics, sMetrics == null ? 1 : sMetrics.Length * 2);
				}

				sMetrics[sNumMetrics] = resultingMetric;
				++sNumMetrics;

				return resultingMetric;
			}
		}

		[Conditional("FEATURE_APPLICATION_METRICS")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Update(int elapsedMilliseconds)
		{
			sMillisecondAccumulator += elapsedMilliseconds;

			// Yield while we have enough time to tick
			while (sMillisecondAccumulator > sTickIntervalMilliseconds)
			{
				Tick();
			}
		}

		[Conditional("FEATURE_APPLICATION_METRICS")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Tick()
		{
			sMillisecondAccumulator -= sTickIntervalMilliseconds;

			System.Threading.Monitor.Enter(sLock);

			for (var i = 0; i < sNumMetrics; i++)
			{
				sMetrics[i].Tick();
			}

			System.Threading.Monitor.Exit(sLock);
		}

		[Conditional("FEATURE_APPLICATION_METRICS")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ResetAll()
		{
			System.Threading.Monitor.Enter(sLock);
			foreach (var metric in Metrics)
			{
				metric.Reset();
			}

			System.Threading.Monitor.Exit(sLock);
		}
	}
}

/*
 * Exposes incrementing as an extension method whose calls are compiled out unless
 * FEATURE_APPLICATION_METRICS is defined; the amount defaults to 1.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Metrics
{
	public static class CounterExtensions
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_APPLICATION_METRICS")]
		public static void Increment(this Counter counter, int amount = 1)
		{
			counter.DoIncrement(amount);
		}
	}
}

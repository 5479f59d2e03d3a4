/*
 * Exposes setting a sample as an extension method whose calls are compiled out unless
 * FEATURE_APPLICATION_METRICS is defined.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Metrics
{
	public static class MeasureExtensions
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_APPLICATION_METRICS")]
		public static void Set(this Measure measure, int value)
		{
			measure.DoSet(value);
		}
	}
}

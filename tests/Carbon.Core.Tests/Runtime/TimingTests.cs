/*
 * Tests the metrics and timing helpers. These cover block timers with reporting thresholds, named
 * Timekeeper heats, CSV output from TimeReporter through Trace, DebugSplitTime's fixed-step clock,
 * week and epoch helpers on DateTime, and the ApplicationMetrics registry of counters and
 * measures. Most of these are static, so tests clean up in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Carbon.Core.Metrics;
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    /// <summary>
    /// Sharing the "Console" collection keeps xUnit from running these tests in parallel with other
    /// tests in that collection, which matters because they change static state and Trace
    /// listeners.
    /// </summary>
    [Collection("Console")]
    public class TimingTests
    {
        [Fact]
        public void ClosedBlockReportsOnlyBlocksOverItsThreshold()
        {
            var spans = 0;
            // BeginBlock always reports (+1); a block far shorter than one hour is not reported
            // (+0); a zero threshold always reports (+100); total 101.
            using (HighPrecisionBlockTimer.BeginBlock(span => spans++)) { }
            using (HighPrecisionBlockTimer.EnterClosedBlock(TimeSpan.FromHours(1), span => spans += 10)) { }
            using (HighPrecisionBlockTimer.EnterClosedBlock(TimeSpan.Zero, span => spans += 100)) { }

            Assert.Equal(101, spans);
        }

        /// <summary>
        /// Copies the Heats enumeration into a list so Contains and DoesNotContain can be asserted.
        /// </summary>
        private static System.Collections.Generic.List<Timekeeper.Heat> Heats()
        {
            var heats = new System.Collections.Generic.List<Timekeeper.Heat>();
            foreach (var heat in Timekeeper.Heats)
                heats.Add(heat);
            return heats;
        }

        [Fact]
        public void TimekeeperHeatsTimeTheirNamedStopwatches()
        {
            var heat = Timekeeper.AddHeat("tests");
            heat.Add("wait", new Stopwatch());

            heat.Start("wait");
            Thread.Sleep(2);
            heat.Stop("wait");

            // Adding a heat under a name that already exists returns the existing heat.
            Assert.Same(heat, Timekeeper.AddHeat("tests"));
            Assert.True(heat["wait"].ElapsedTicks > 0);
            Assert.Contains(heat, Heats());
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => Timekeeper.Start("missing"));
            Timekeeper.RemoveHeat(heat);
            Assert.DoesNotContain(heat, Heats());
        }

        [Fact]
        public void TimeReporterReportsAccumulatedTimersAsCsv()
        {
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                TimeReporter.StartTiming("load");
                Thread.Sleep(5);
                // Both start/stop pairs on "load" accumulate, so the report shows a count of 2 and
                // at least the 5 ms slept.
                TimeReporter.StopTiming("load", false);
                TimeReporter.StartTiming("load");
                TimeReporter.StopTiming("load");
                TimeReporter.Report();
                listener.Flush();
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }

            // Report writes one CSV line per timer to the Trace listeners: the name, then the
            // accumulated time, then the count.
            string[] fields = Array.Find(output.ToString().Split(Environment.NewLine), line => line.StartsWith("load,")).Split(',');
            Assert.Equal("load", fields[0]);
            Assert.True(double.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture) >= 4);
            Assert.Equal("2", fields[2]);
        }

        [Fact]
        public void DebugSplitTimeStepsByTheFrequencyAndWrapsEachSecond()
        {
            DebugSplitTime.FrequencyHz = 60;
            long before = DebugSplitTime.Now;
            DebugSplitTime.DoTick();

            // At 60 Hz one step is 10,000,000 / 60 = 166,666 ticks after truncation, and Now wraps
            // modulo one second.
            Assert.Equal((before + 166666) % TimeSpan.TicksPerSecond, DebugSplitTime.Now);
            Assert.Equal(60, DebugSplitTime.FrequencyHz);
            // The delta wraps across the second: from 9,900,000 to 100,000 ticks is 100,000 +
            // 100,000 = 200,000 ticks, which is 20 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(20), DebugSplitTime.CalculateDelta(9900000, 100000));
        }

        [Fact]
        public void WeekHelpersFindTheWeekAroundADate()
        {
            var date = new DateTime(2024, 5, 15);

            // By default the week starts on Monday; asking for a Sunday start moves the start back
            // one day, but FormatWeekRange throws for a Sunday start.
            Assert.Equal("2024-05-13_2024-05-19", date.FormatWeekRange());
            Assert.Equal(new DateTime(2024, 5, 12), date.GetWeekStart(DayOfWeek.Sunday));
            Assert.Equal(TimeSpan.FromDays(1), new DateTime(1970, 1, 2).TimeSinceEpoch());
            Assert.Throws<ArgumentException>(() => date.FormatWeekRange(DayOfWeek.Sunday));
        }

        [Fact]
        public void MetricsAggregateCountsAndMeasuresPerTick()
        {
            ApplicationMetrics.Initialize(1, 100);
            try
            {
                var counter = ApplicationMetrics.Create<Counter>("frames", 100);
                var measure = ApplicationMetrics.Create<Measure>("load", 100);
                counter.Increment(3);
                measure.Set(5);
                measure.Set(9);
                ApplicationMetrics.Update(250);
                // The first Update folds both samples into AllTime: 2 samples, min 5, max 9.
                Assert.Equal((2, 5, 9), (measure.AllTime.SampleCount, measure.AllTime.Min, measure.AllTime.Max));
                measure.Set(0);
                ApplicationMetrics.Update(101);
                Assert.Equal((3, 0, 4), (measure.AllTime.SampleCount, measure.AllTime.Min, measure.AllTime.StepAverage));

                Assert.Equal(3, counter.Total);
                // Update resets the window sum, while Total keeps every increment until ResetAll.
                Assert.Equal(0, counter.CurrentWindowSum);
                Assert.Equal(2, System.Linq.Enumerable.Count(ApplicationMetrics.Metrics));
                counter.Increment();
                ApplicationMetrics.ResetAll();
                Assert.Equal(0, counter.Total);
            }
            finally
            {
                // Shutdown clears the static registry, so the next test's Single check sees only
                // its own metric.
                ApplicationMetrics.Shutdown();
            }
        }

        [Fact]
        public void MetricIsCreatedWithoutInitialize()
        {
            try
            {
                var counter = ApplicationMetrics.Create<Counter>("frames", 100);
                Assert.Same(counter, System.Linq.Enumerable.Single(ApplicationMetrics.Metrics));
            }
            finally
            {
                ApplicationMetrics.Shutdown();
            }
        }
    }
}

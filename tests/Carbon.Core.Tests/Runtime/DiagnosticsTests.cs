/*
 * Covers three diagnostics services: the trace logger's console output, the unhandled-exception
 * listener that builds an ErrorReport from a platform environment file, and the validation
 * service. The class joins the "Console" collection because it redirects Console.Out and changes
 * static state (traced channels, reporting paths), which it restores in finally blocks. The
 * exception test calls the listener's private handler by reflection and then checks the report's
 * fields and attached files after gzip and Base64 decoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Carbon.Core.Utility.Logging;
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    [Collection("Console")]
    public class DiagnosticsTests
    {
        private sealed class Reporter : IErrorReporter
        {
            /// <summary>
            /// Keeps only the most recent report handed to it.
            /// </summary>
            public ErrorReport Report;
            public void PrepareAndSendReport(ErrorReport errorReport) => Report = errorReport;
        }

        private sealed class TreeValidator : ValidatorBase
        {
            public override IEnumerable<(string, string)> Validate(object context, object obj)
            {
                // Yields one failure for "bad" and none for any other object.
                if ((string)obj == "bad")
                    yield return ("Tree", "bad");
            }
        }

        [Fact]
        public void TraceLoggerIndentsNestedScopesOfTracedChannels()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            var logger = new TraceLogger("load", Log.Channel.Default);
            Console.SetOut(output);
            try
            {
                // The channel is not traced yet, so this scope prints nothing. Its line would have
                // matched the filter below at the outer indent.
                logger.OpenScope("ignored").Dispose();
                // Tracing state is static per channel, so the finally block turns it off again.
                TraceLogger.TraceChannel(Log.Channel.Default, true);
                using (IScopedTraceObject outer = logger.OpenScope("outer"))
                {
                    using (IScopedTraceObject inner = logger.OpenScope("inner"))
                        inner.Trace("{0} items", 3);
                    outer.Trace("done");
                    // A message with no arguments is printed literally, braces included. With
                    // arguments, as on the inner scope, it is formatted.
                    outer.Trace("{done}");
                }
            }
            finally
            {
                TraceLogger.TraceChannel(Log.Channel.Default, false);
                Console.SetOut(console);
            }

            // Only lines with the channel prefix and at least the base indent are kept. Each
            // nesting level adds two spaces.
            string[] lines = output.ToString().Split(Environment.NewLine).Where(line => line.StartsWith("[Default]   ")).ToArray();
            Assert.Equal(new[] { "[Default]   outer", "[Default]     inner", "[Default]     3 items", "[Default]   done", "[Default]   {done}" }, lines);
            // Once every scope is disposed, no current scope remains.
            Assert.Null(logger.CurrentScope);
        }

        private static string Decode(string encoded)
        {
            // The encoded file text is Base64 of gzip-compressed bytes, so decoding reverses both.
            using (var unzip = new GZipStream(new MemoryStream(Convert.FromBase64String(encoded)), CompressionMode.Decompress))
            using (var reader = new StreamReader(unzip))
                return reader.ReadToEnd();
        }

        [Fact]
        public void UnhandledExceptionsAreReportedWithTheEnvironmentFile()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "platform.env"), "Database=\"Main\"\nusername=ann\nerrorkey=k1\n");
            // These static settings are saved and restored in finally so other tests see the
            // original values.
            string path = ApplicationReporting.ExecutablePath, env = ApplicationReporting.PlatformEnv;
            ApplicationReporting.ExecutablePath = dir;
            ApplicationReporting.PlatformEnv = "platform.env";
            var reporter = new Reporter();
            var listener = new ApplicationExceptionErrorListener();
            try
            {
                listener.Begin(reporter);
                // Calling the private handler directly avoids raising a real unhandled exception,
                // which would end the process.
                typeof(ApplicationExceptionErrorListener).GetMethod("OnException", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(listener, new object[] { null, new UnhandledExceptionEventArgs(new Exception("outer", new Exception("inner")), true) });
                listener.End();

                ErrorReport report = reporter.Report;
                // The description lists each message, outer then inner, each followed by CRLF.
                Assert.Equal("outer\r\ninner\r\n", report.Description);
                // The quoted Database value is expected without its quotes.
                Assert.Equal(new[] { "Main", "ann", "k1" }, new[] { report.Database, report.UserName, report.Key });
                Assert.StartsWith("Database=", Decode(Assert.Single(report.Files).Encode()));
                File.WriteAllText(Path.Combine(dir, "crash.log"), "stack");
                // The file is read by Name, relative to ExecutablePath, which points at dir.
                Assert.Equal("stack", Decode(new ErrorReport.FileData { Name = "crash.log" }.Encode()));
            }
            finally
            {
                ApplicationReporting.ExecutablePath = path;
                ApplicationReporting.PlatformEnv = env;
            }
        }

        [Fact]
        public void ValidationCountsTestsAndFilesFailuresPerValidator()
        {
            var service = new ValidationService();
            var validator = new TreeValidator();
            service.AddValidator(validator);
            var failures = new Dictionary<object, List<ValidationResult>>();

            // Two objects and one validator make two tests. "bad" fails, which marks the batch as
            // an error.
            ValidationBatchResult result = service.BatchValidate(null, new object[] { "good", "bad" }, failures);

            Assert.Equal((1, 2, 1, true), (result.ValidatorsRan, result.TestsRan, result.TestsFailed, result.Error));
            Assert.StartsWith("==ERROR==: 1 validator(s) ran 2 test(s)", result.Message);
            // Failures are filed under the validator that found them.
            Assert.StartsWith("FAILURE: Tree : bad", Assert.Single(failures[validator]).Message);
            Assert.Same(validator, Assert.Single(service.Validators));
        }
    }
}

/*
 * Covers the LitJSON-backed serializer on a mixed object, its key-value helper and its
 * pretty-print switch. It also covers the stream-based JsonFormatter and the pass-through
 * NoSerializer.
 */
using System.Collections.Generic;
using System.IO;
using Carbon.Core.Serialization;
using LitJson;
using Xunit;

namespace Carbon.Core.Tests.Serialization
{
    public class JsonTests
    {
        public struct Point { public int X; public int Y; }
        /// <summary>
        /// Mixes a field, an auto-property and a nested struct so that one round trip covers all
        /// three member kinds.
        /// </summary>
        public class Poco { public int Count; public string Name { get; set; } public Point At; }

        [Fact]
        public void LitJsonSerializerRoundTripsAnObject()
        {
            var serializer = new LitJsonSerializer();
            var json = (string)serializer.Serialize(new Poco { Count = 3, Name = "n", At = new Point { X = 1, Y = -2 } });
            var back = serializer.Deserialize<Poco>(json);
            Assert.Equal((3, "n", 1, -2), (back.Count, back.Name, back.At.X, back.At.Y));
            // The key-value helper writes a compact two-member object with Key first.
            Assert.Equal("{\"Key\":\"k\",\"Value\":5}", serializer.SerializeKeyValuePair("k", 5));
        }

        [Fact]
        public void PrettyPrintFlagIndentsTheJson()
        {
            // The second constructor argument switches indentation on, and only the indented form
            // contains a newline.
            Assert.Contains("\n", (string)new LitJsonSerializer(false, true).Serialize(new Point { X = 1 }));
            Assert.DoesNotContain("\n", (string)new LitJsonSerializer(false, false).Serialize(new Point { X = 1 }));
        }

        [Fact]
        public void JsonFormatterWritesAndReadsThroughTextStreams()
        {
            var formatter = new JsonFormatter();
            var text = new StringWriter();
            // WriteTo must be called before Serialize, which writes into that writer; the expected
            // text shows spaces around the colon.
            formatter.WriteTo(text);
            formatter.Serialize(new Dictionary<string, int> { { "a", 1 } });
            Assert.Contains("\"a\" : 1", text.ToString());

            formatter.ReadFrom(new StringReader(text.ToString()));
            // With no target type, Deserialize yields JsonData, which is indexed by key and cast
            // to int.
            Assert.Equal(1, (int)((JsonData)formatter.Deserialize())["a"]);
        }

        [Fact]
        public void NoSerializerPassesValuesThrough()
        {
            var value = new Poco();
            Assert.Same(value, new NoSerializer().Serialize(value));
            Assert.Same(value, new NoSerializer().Deserialize<Poco>(value));
        }
    }
}

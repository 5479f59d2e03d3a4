/*
 * Tests BinaryStreamWriter and BinaryStreamReader. A writer built without a stream only counts
 * length and checksum but must match a real writer. Type-safe mode writes a tag before each value,
 * and the reader checks that tag. Other tests cover writing an entity collection and the round
 * trip of a serializable value through a DeserializationFactory.
 */
using System.IO;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Xunit;

namespace Carbon.Core.Tests.Serialization
{
    public class BinaryStreamTests
    {
        private class ShapeFactory : DeserializationFactory<int, string> { }

        public class StreamUnit : EntityType { }

        [Fact]
        public void WriterWritesValuesAndMeterCountsTheSame()
        {
            var stream = new MemoryStream();
            var writer = new BinaryStreamWriter(stream);
            // With no stream this writer writes nothing but still tracks Length and the checksum,
            // so it can measure output in advance.
            var meter = new BinaryStreamWriter();
            foreach (var w in new[] { writer, meter })
            {
                w.WriteInt32(5);
                w.WriteString("hi");
            }

            // Int32 is little-endian, and a string is written as its Int32 length followed by its
            // bytes.
            Assert.Equal(new byte[] { 5, 0, 0, 0, 2, 0, 0, 0, (byte)'h', (byte)'i' }, stream.ToArray());
            Assert.Equal(10, meter.Length);
            Assert.Equal(writer.GetChecksum(), meter.GetChecksum());

            var other = new BinaryStreamWriter();
            other.WriteInt32(6);
            other.WriteString("hi");
            Assert.NotEqual(meter.GetChecksum(), other.GetChecksum());

            // SeekToStart resets DataLength and the checksum to those of an empty writer, while
            // Length stays at the 10 bytes already in the stream.
            writer.SeekToStart();
            Assert.Equal((0, 10), (writer.DataLength, writer.Length));
            Assert.Equal(new BinaryStreamWriter().GetChecksum(), writer.GetChecksum());
        }

        [Fact]
        public void TypeSafeStreamsTagEachValueAndTheReaderChecksTheTag()
        {
            var stream = new MemoryStream();
            var writer = new BinaryStreamWriter(stream);
            // The toggle turns type safety on for the using block and switches it back off on
            // dispose, which the IsTypeSafe check confirms.
            using (new BinaryStreamWriter.TypeSafetyToggle(writer, true))
            {
                writer.WriteInt64(7);
                writer.WriteUInt32(8);
            }
            Assert.False(writer.IsTypeSafe);
            // Each value is preceded by its one-byte tag; the next bytes are the low bytes of the
            // Int64 value 7.
            Assert.Equal(new byte[] { 6, 7, 0 }, stream.ToArray()[..3]);

            stream.Position = 0;
            var reader = new BinaryStreamReader(stream) { IsTypeSafe = true };
            Assert.Equal(7L, reader.ReadInt64());
            // The second value was written as UInt32, so reading it as Int64 fails the tag check
            // with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => reader.ReadInt64());
        }

        [Fact]
        public void EntityCollectionWritesOnlyItsLiveItems()
        {
            var entities = new Collection<Entity<StreamUnit>>(8);
            entities.Add(5);
            var meter = new BinaryStreamWriter();
            meter.WriteEntityCollection(entities);
            Assert.Equal(8, meter.Length);
        }

        [Fact]
        public void SerializableTypesWriteAndReadThemselvesThroughTheFactory()
        {
            var stream = new MemoryStream();
            IBinaryStreamSerializable written = Orientation2.FromDirection(new Vector2(Real.One, Real.One));
            written.Write(new BinaryStreamWriter(stream));
            stream.Position = 0;

            IBinaryStreamSerializable read = new Orientation2();
            var factory = new ShapeFactory();
            // The factory maps a key to a constructor function; an unregistered key returns null
            // without touching the reader, so null can be passed.
            factory.RegisterFactory(1, r => { read.Read(r); return "read"; });
            Assert.Equal("read", factory.ConstructItem(1, new BinaryStreamReader(stream)));
            Assert.Null(factory.ConstructItem(2, null));
            // The value read back through the factory equals the one written.
            Assert.Equal(written, read);
        }
    }
}

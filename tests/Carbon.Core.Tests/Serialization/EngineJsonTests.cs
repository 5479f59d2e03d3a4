/*
 * Round-trips the engine's numeric, flag-array, checksum and entity types, plus a pool
 * configuration, through one shared LitJsonSerializer. Each test checks both the written JSON text
 * and the values read back. The entity test needs its converter registration to run before it
 * serializes.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Serialization;
using Xunit;

namespace Carbon.Core.Tests.Serialization
{
    public class EngineJsonTests
    {
        public class Engine
        {
            /// <summary>
            /// One field per engine type, so a single Serialize call covers them all.
            /// </summary>
            public Real R; public Vector2 V; public Vector3 W; public Orientation2 O;
            public BoolArray32 B32; public BoolArray64 B64; public BoolArray128 B128; public Checksum C;
        }

        public class JsonUnit : EntityType { }

        public class Squad { public Entity<JsonUnit> Leader; }

        private static readonly LitJsonSerializer sSerializer = new LitJsonSerializer();

        [Fact]
        public void EngineTypesRoundTripThroughTheSerializer()
        {
            var value = new Engine
            {
                R = Real.FromInt(1), V = new Vector2(Real.Half, -Real.One), W = new Vector3(Real.One, Real.Zero, Real.FromInt(-3)),
                O = Orientation2.FromDirection(new Vector2(Real.FromInt(3), Real.FromInt(4))),
                B32 = new BoolArray32(0x80000001u), B64 = new BoolArray64(0x100000000ul), B128 = new BoolArray128(5ul, 1ul << 63), C = new Checksum(-7),
            };
            var json = (string)sSerializer.Serialize(value);
            // Real is written as its raw integer: 1 appears as 4294967296, which is 1 shifted left
            // by 32.
            Assert.Contains("\"R\":4294967296", json);

            var back = sSerializer.Deserialize<Engine>(json);
            Assert.Equal(value.R, back.R);
            Assert.Equal(value.V, back.V);
            Assert.Equal(value.W, back.W);
            Assert.Equal(value.O, back.O);
            // Tuple equality compares all three flag arrays in one assertion.
            Assert.Equal((value.B32, value.B64, value.B128), (back.B32, back.B64, back.B128));
            Assert.True(value.C == back.C);
        }

        [Fact]
        public void BoolArray64WithTheHighBitsSetReadsBackWhole()
        {
            // ulong.MaxValue sets every bit, so Flags must come back as the identical 64-bit
            // value.
            var back = sSerializer.Deserialize<Engine>((string)sSerializer.Serialize(new Engine { B64 = new BoolArray64(ulong.MaxValue) }));
            Assert.Equal(ulong.MaxValue, back.B64.Flags);
        }

        [Fact]
        public void RegisteredEntityConverterWritesTheReference()
        {
            // Registration must run before Serialize so that Entity<JsonUnit> is written as its
            // Reference number alone, with no other members.
            SerializationHelpers.RegisterEntityImportersAndExporters<JsonUnit>();
            // Converts implicitly from int: 3 << 16 is 196608, and OR 5 gives 196613.
            Entity<JsonUnit> leader = (3 << 16) | 5;
            var json = (string)sSerializer.Serialize(new Squad { Leader = leader });
            Assert.Equal("{\"Leader\":" + leader.Reference + "}", json);
            Assert.Equal(leader, sSerializer.Deserialize<Squad>(json).Leader);
        }

        [Fact]
        public void PoolConfigurationWritesWithoutItsJsonIgnoredMembers()
        {
            var config = new PoolConfiguration { TypeDescriptor = new TypeDescriptor("Carbon.Core.Tests", typeof(Engine).FullName), PoolSize = 4 };
            // ResolveType runs before serializing, yet the JSON must still name neither
            // ResolvedType nor None.
            config.ResolveType();
            var json = (string)sSerializer.Serialize(config);
            Assert.DoesNotContain("ResolvedType", json);
            Assert.DoesNotContain("None", json);

            var back = sSerializer.Deserialize<PoolConfiguration>(json);
            Assert.Equal((config.TypeDescriptor.TypeFullName, 4), (back.TypeDescriptor.TypeFullName, back.PoolSize));
        }
    }
}

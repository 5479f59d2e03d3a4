/*
 * Tests the checksum helpers and DiscreteDataSpool. Checksums must stay fixed for a given input
 * and change when inputs are reordered, and resetting a Checksum makes it equal a new one. The
 * spool hands out offsets within a fixed size, joins freed regions that sit next to each other,
 * and throws when a region is freed twice.
 */
using System;
using Carbon.Core.Entities;
using Xunit;

namespace Carbon.Core.Tests.Serialization
{
    public class ChecksumAndSpoolTests
    {
        public class ChecksumUnit : EntityType { }

        [Fact]
        public void ChecksumsAreStableAndOrderSensitive()
        {
            // Fixes the checksum of a known string, so any change to the hashing fails this test.
            Assert.Equal(1602342303, "abc".GetChecksum());
            Assert.NotEqual(Checksum.Combine(1, 2), Checksum.Combine(2, 1));
            Assert.Equal(Checksum.Combine(1, 2), Checksum.Combine(new[] { 1, 2 }));
            Assert.NotEqual(new Entity<ChecksumUnit> { Index = 1, Generation = 2 }.GetChecksum(), new Entity<ChecksumUnit> { Index = 2, Generation = 1 }.GetChecksum());

            var sum = new Checksum();
            sum.Add(3);
            sum.Increment();
            // Add(3) followed by Increment raises the value by 4; unchecked lets the sum wrap
            // instead of throwing.
            Assert.Equal(unchecked(Checksum.kHashInitialValue + 4), sum.GetChecksum());
            sum.Reset();
            Assert.True(sum == new Checksum());
        }

        [Fact]
        public void SpoolHandsOutRegionsAndTakesThemBack()
        {
            var spool = new DiscreteDataSpool(16);
            spool.SpoolRegion(4, out var a);
            spool.SpoolRegion(4, out var b);
            spool.SpoolRegion(4, out var c);
            // a, b and c occupy offsets 0, 4 and 8; freeing b leaves a 4-byte gap in the middle.
            spool.UnspoolRegion(b);

            Assert.True(spool.SpoolRegion(4, out var d));
            // The next region goes to the unused tail at 12 rather than b's gap, and once the tail
            // is used a further 4-byte request fails.
            Assert.Equal(12, d.Offset);
            Assert.False(spool.SpoolRegion(4, out _));

            spool.UnspoolRegion(d);
            spool.UnspoolRegion(c);
            // Freeing d and c joins their space with b's gap into 12 bytes starting at offset 4.
            Assert.True(spool.SpoolRegion(12, out var e));
            Assert.Equal(4, e.Offset);

            spool.UnspoolRegion(a);
            // Freeing a region that was already freed throws.
            Assert.Throws<InvalidOperationException>(() => spool.UnspoolRegion(a));
        }
    }
}

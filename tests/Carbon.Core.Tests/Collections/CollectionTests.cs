/*
 * Unit tests of the Carbon.Core collection types and their extension methods. Each test builds a
 * small instance and checks exact results, so order, capacity limits, lookups after removal or
 * Clear, and other edge cases are pinned down. The cases cover list-like collections, keyed and
 * insertion-ordered dictionaries, a heap, queues, flag arrays, a keyed tree, comparers and
 * extensions of arrays and enumerables.
 */
using System;
using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Extensions;
using Xunit;

namespace Carbon.Core.Tests.Collections
{
    public class CollectionTests
    {
        private sealed class ByLength : KeyedCollection<int, string>
        {
            /// <summary>
            /// The key is the string's length, so two items of equal length share a key.
            /// </summary>
            protected override int GetKeyForItem(string item) => item.Length;
        }

        [Fact]
        public void CollectionInsertsSortsAndInsertsItself()
        {
            var c = new Collection<int>();
            foreach (var i in new[] { 5, 4, 3, 2, 1 }) c.Append(i);
            c.Insert(0, 9);
            // Appending 5 to 1 and putting 9 in front gives 9,5,4,3,2,1; sorting gives
            // 1,2,3,4,5,9.
            c.Sort();
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 9 }, c.Items);
            // Inserting the collection into itself at index 1 adds all six original items there:
            // 1, then 1 to 9, then 2 to 9.
            c.InsertRange(1, c);
            Assert.Equal(new[] { 1, 1, 2, 3, 4, 5, 9, 2, 3, 4, 5, 9 }, c.Items);
        }

        [Fact]
        public void FixedCapacityCollectionsRefuseToGrow()
        {
            Assert.Throws<InvalidOperationException>(() => EmptyCollection<int>.Empty.Add(1));
            Assert.True(EmptyCollection<int>.Empty.IsEmpty());
            var full = new FixedCapacityCollection<int>(2) { 1, 2 };
            Assert.Throws<InvalidOperationException>(() => full.Add(3));
            // The refused Add leaves the count at its capacity of 2.
            Assert.Equal(2, full.Count);
        }

        [Fact]
        public void KeyedCollectionFindsByKeyAndContainsIsFalseForAnAbsentItem()
        {
            var c = new ByLength { "abc", "de" };
            Assert.Equal("abc", c[3]);
            // Removal is by key: 2 is the length of "de".
            Assert.True(c.Remove(2));
            // Key 3 is present, but Contains compares the item itself, so "xyz" is not found.
            Assert.False(c.Contains("xyz"));
        }

        [Fact]
        public void SortedCollectionKeepsInsertionOrderAndReplacesByKey()
        {
            var d = new SortedCollection<string, int> { { "b", 2 }, { "a", 1 } };
            d["a"] = 3;
            // Keys keep insertion order, b before a, and replacing "a" keeps its position.
            Assert.Equal(new[] { "b", "a" }, d.Keys);
            Assert.Equal(3, d["a"]);
            Assert.False(d.TryAdd("a", 9));
            // TryAdd reports an existing key with false, while Add throws; the count stays 2.
            Assert.Throws<ArgumentException>(() => d.Add("a", 9));
            Assert.Equal(2, d.Count);
            Assert.True(((System.Collections.IDictionary)d).Contains("b"));
            var entryKeys = new List<object>();
            foreach (System.Collections.DictionaryEntry entry in (System.Collections.IDictionary)d)
                entryKeys.Add(entry.Key);
            Assert.Equal(new object[] { "b", "a" }, entryKeys);
            // The non-generic indexer returns null for an absent key instead of throwing.
            Assert.Null(((System.Collections.IDictionary)d)["zz"]);
            var generic = new SortedCollection<GenericOnlyKey, int> { { new GenericOnlyKey(1), 1 } };
            Assert.True(generic.ContainsKey(new GenericOnlyKey(1)));
        }

        /// <summary>
        /// Implements only IComparable&lt;T&gt;, to check that key lookup works without the
        /// non-generic interface.
        /// </summary>
        private readonly record struct GenericOnlyKey(int Id) : IComparable<GenericOnlyKey>
        {
            public int CompareTo(GenericOnlyKey other) => Id.CompareTo(other.Id);
        }

        [Fact]
        public void SELRENEXHashSetWithCapacityWorks()
        {
            var s = new SELRENEXHashSet<int>(100, 4);
            Assert.True(s.IsEmpty());
            s.Add(7);
            Assert.False(s.IsEmpty());
            Assert.Contains(7, s);
        }

        [Fact]
        public void DAryHeapPopsInOrder()
        {
            // With a null comparer the heap pops in ascending order, as the expected list shows.
            var heap = new DAryHeap<int>(null, 2);
            foreach (var i in new[] { 5, 3, 9, 1, 4, 8, 2, 7, 6 }) heap.Insert(i);
            var popped = new List<int>();
            while (!heap.Empty) popped.Add(heap.PopMin());
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, popped);
            // The reversed comparer makes PeekMin return the largest value, 3.
            var descending = new DAryHeap<int>(Comparer<int>.Create((a, b) => b.CompareTo(a)), 0);
            descending.Insert(new[] { 1, 3, 2 });
            Assert.Equal(3, descending.PeekMin());
        }

        [Fact]
        public void ProducerConsumerQueueCarriesZerosInOrderUpToTheBacklog()
        {
            var q = new ProducerConsumerQueue<int>();
            // The first argument is the backlog: with 2, two items fit and the third is refused. A
            // value of 0 is carried like any other.
            Assert.True(q.TryProduce(2, 0));
            Assert.True(q.TryProduce(2, 5));
            Assert.False(q.TryProduce(2, 6));
            Assert.True(q.TryConsume(out var a));
            Assert.True(q.TryConsume(out var b));
            Assert.False(q.TryConsume(out _));
            Assert.Equal((0, 5), (a, b));
            for (int i = 0; i < 100; i++)
            {
                // Producing and consuming one item at a time over 100 values keeps them in order.
                Assert.True(q.TryProduce(8, i));
                Assert.True(q.TryConsume(out var v));
                Assert.Equal(i, v);
            }
            var strings = new ProducerConsumerQueue<string>();
            strings.Clear();
            // A null item is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => strings.Enqueue(null));
            Assert.True(strings.TryProduce(1, "x"));
            Assert.True(strings.TryConsume(out var x));
            Assert.Equal("x", x);
        }

        [Fact]
        public void BoolArraysSetTestAndCombineFlags()
        {
            var b32 = new BoolArray32();
            b32[3] = true;
            // ToString writes bit 0 first, '.' for a clear bit and '1' for a set bit.
            Assert.StartsWith("...1.", b32.ToString());
            var b64 = new BoolArray64();
            b64[1] = true;
            Assert.StartsWith(".1..", b64.ToString());
            Assert.True(BoolArray64.Matches(b64, new BoolArray64(2), new BoolArray64(1)));

            // The int constructor sets that one bit: bit 3 gives LowFlags 8 (1 << 3), and bit 70
            // gives HighFlags 64 (1 << (70 - 64)).
            var mask = new BoolArray128(3) | new BoolArray128(70);
            Assert.True(mask[70] && mask[3] && !mask[6]);
            Assert.Equal((8ul, 64ul), (mask.LowFlags, mask.HighFlags));
            // Clearing bit 3 from the mask leaves only bit 70.
            Assert.Equal(new BoolArray128(70), (~new BoolArray128(3)) & mask);

            var flags = new BoolArray(20);
            flags[13] = true;
            var all = new BoolArray(20);
            all[13] = true;
            Assert.True(BoolArray.Matches(flags, all, new BoolArray(20)));
            // An empty array matches none of the set flags.
            Assert.False(BoolArray.MatchesAnyOf(new BoolArray(20), all));
        }

        [Fact]
        public void PairsTuplesAndComparers()
        {
            // The pair orders its values, so (3, 1) equals (1, 3).
            Assert.Equal(new SortedPair<int>(3, 1), new SortedPair<int>(1, 3));
            var (key, value) = new KeyValueTuple<string, int>("k", 1);
            Assert.Equal(("k", 1), (key, value));
            Assert.Equal(new KeyValueTuple<string, int>("k", 1), new KeyValueTuple<string, int>("k", 1));
            // The hash is the enum's numeric value; Tuesday is 2.
            Assert.Equal(2, EnumComparer<DayOfWeek>.Default.GetHashCode(DayOfWeek.Tuesday));
            // The two strings are equal in content but are different objects, so they are unequal
            // here.
            Assert.False(ReferenceEqualityComparer<string>.Default.Equals(new string('a', 1), "a"));
            Assert.True(new StructComparer<int>().Equals(4, 4));
        }

        [Fact]
        public void TypedObjectCollectionFindsObjectsAgainAfterClear()
        {
            // Add returns the collection, so calls chain.
            var c = new TypedObjectCollection(4).Add(5).Add("s");
            Assert.Equal("s", c.Get<string>());
            c.Clear();
            // After Clear the string is no longer found, and adding a new one afterwards works.
            Assert.False(c.TryGet<string>(out _));
            c.Add("t");
            var found = new Collection<string>();
            c.TryGetObjectsOfType(found);
            Assert.False(c.IsEmpty());
            Assert.Equal(new[] { "t" }, found.Items);
        }

        [Fact]
        public void IndexPoolBoundsAreZeroOnceEveryIndexIsFreed()
        {
            var pool = new IndexPool(8);
            for (int i = 0; i < 4; i++) pool.Allocate();
            for (int i = 0; i < 4; i++) pool.Free(i);
            // Once all four allocated indices are freed, both bounds fall back to 0.
            Assert.Equal((0, 0), (pool.Minimum, pool.Maximum));
            Assert.Equal(0, pool.Allocate());
            // After index 0 is allocated again, Maximum reads 1, one past the highest index in
            // use.
            Assert.Equal((0, 1), (pool.Minimum, pool.Maximum));
        }

        [Fact]
        public void CircularQueueCyclesOverTheList()
        {
            var q = new CircularQueue<int>();
            Assert.True(q.MakeEqual(new[] { 1, 2, 3 }));
            // MakeEqual returns true when it changes the contents and false when they already
            // match.
            Assert.False(q.MakeEqual(new[] { 1, 2, 3 }));
            q.MoveNext();
            q.MoveNext();
            q.MoveNext();
            // Three steps over three items come back to 1.
            Assert.Equal(1, q.Current);
        }

        [Fact]
        public void OrderedDictionaryTreeNodeFindsOnlyMatchingChildren()
        {
            var root = new OrderedDictionaryTreeNode<int, string>(0, "root", null);
            // A child may hold a null object; the searches below skip it.
            var empty = root.AddObjectAsNewChild(1, null);
            var b = root.AddObjectAsNewChild(2, "b");
            b.AddObjectAsNewChild(3, "c");
            Assert.True(root.FindChildWhere(s => s == "b", out var child));
            Assert.Same(b, child);
            Assert.True(root.FindDescendantWhere(s => s == "c", out var grandChild));
            Assert.Equal(3, grandChild.Key);
            b.ReParentNode(empty);
            Assert.True(b.IsDescendantOf(empty));
            var other = root.AddObjectAsNewChild(2, "x");
            // Empty already has a child with key 2 (b), so reparenting another key-2 node throws
            // and b stays.
            Assert.Throws<ArgumentException>(() => other.ReParentNode(empty));
            Assert.True(empty.TryGetChild(2, out var kept) && kept == b);
        }

        [Fact]
        public void DictionaryIteratorsWalkKeysAndValuesAgainAfterReset()
        {
            var d = new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 };
            var keys = new List<string>();
            foreach (var k in d.Keys()) keys.Add(k);
            Assert.Equal(new[] { "a", "b" }, keys);
            var values = d.Values();
            Assert.True(values.MoveNext());
            // Reset makes the iterator start again from the first value.
            values.Reset();
            Assert.True(values.MoveNext());
            Assert.Equal(1, values.Current);
        }

        [Fact]
        public void ExtensionsOfArraysEnumerablesAndHashSets()
        {
            Assert.Equal(new[] { 7, 7 }, new int[2].Populate(7));
            // An absent item gives index 0 rather than -1.
            Assert.Equal(0, new[] { "a", "b" }.IndexOfOrFirst("z"));
            Assert.True(((IEnumerable<int>)new int[0]).IsNullOrEmpty());
            Assert.Equal(3, EnumerableExtensions.Single(new[] { 3 }));
            Assert.Equal(new[] { 1 }, new HashSet<int> { 1 }.ToArray());
        }

        [Fact]
        public void ShuffleAndFillChangeTheCollectionItself()
        {
            var c = new Collection<int>(8);
            for (int i = 0; i < 8; i++) c.Add(i);
            c.Shuffle(new Random(3));
            // Seed 3 moves at least one of the eight items away from its place.
            Assert.NotEqual(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, c.Items);
            var q64 = new Collection<int>(32);
            for (int i = 0; i < 32; i++) q64.Add(i);
            q64.Shuffle(new Carbon.Core.Numerics.Q64.Random());
            Assert.NotEqual(System.Linq.Enumerable.Range(0, 32), q64.Items);
            // Fill overwrites the single item and fills the collection up to its capacity of 8.
            var filled = new Collection<int>(8) { 1 }.Fill(5);
            Assert.Equal(new[] { 5, 5, 5, 5, 5, 5, 5, 5 }, filled.Items);
        }

        [Fact]
        public void ArrayDereferenceFindsTheElementTypeOfGenericListsThroughCommonTypeCache()
        {
            // The "[0]" path resolves to the element type of the generic list.
            Assert.Equal(typeof(int), ArrayDereferenceConverter.GetConverter(typeof(List<int>)).GenerateDeclarationTypeFromPath(typeof(List<int>), "[0]"));
            Assert.Equal(typeof(string), ArrayDereferenceConverter.GetConverter(typeof(Collection<string>)).GenerateDeclarationTypeFromPath(typeof(Collection<string>), "[0]"));
        }
    }
}

/*
 * Checks that HierarchyBuilder flattens nested sections into a pre-ordered node list with Root at
 * index 0. Each node records its depth, its parent's index, how many nodes lie under it, and its
 * own record, which Current exposes while that section is open.
 */
using System.Collections.Generic;
using Xunit;

namespace Carbon.Core.Tests.Collections
{
    public class HierarchyTests
    {
        private sealed class Counter : IResettable
        {
            public int Hits;
            public void Reset() => Hits = 0;
        }

        [Fact]
        public void HierarchyBuilderNumbersNestedSections()
        {
            var builder = new HierarchyBuilder<Counter>();
            // Section opens A and the using block closes it, so C is begun after A has ended and
            // sits back at depth 1 under Root.
            using (builder.Section("A"))
            {
                builder.Current.Hits++;
                builder.Begin("B");
                builder.Current.Hits += 2;
                builder.End("B");
            }
            builder.Begin("C");
            builder.End("C");
            var nodes = new List<HierarchyNode<Counter>>(builder);
            Assert.Equal(new[] { "Root", "A", "B", "C" }, nodes.ConvertAll(n => n.Name));
            Assert.Equal(new[] { 0, 1, 2, 1 }, nodes.ConvertAll(n => n.Depth));
            // Next counts the nodes under each one. Root has A, B and C, giving 3, and A has only
            // B, giving 1, so A's sibling C is at index 1 + 1 + 1 = 3.
            Assert.Equal(new[] { 3, 1, 0, 0 }, nodes.ConvertAll(n => n.Next));
            Assert.Equal(new[] { 0, 0, 1, 0 }, nodes.ConvertAll(n => n.Parent));
            // Increments go only to the section open at the time: A keeps its 1 and B its 2, while
            // Root and C stay 0.
            Assert.Equal(new[] { 0, 1, 2, 0 }, nodes.ConvertAll(n => n.Record.Hits));
        }
    }
}

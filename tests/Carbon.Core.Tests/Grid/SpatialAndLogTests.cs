/*
 * Checks a loose quadtree over a 64x64 area, where items are inserted by rect or circle, found by
 * near-queries, removed and cleared, and a pathfinding debug log that indents its entries and
 * keeps only a bounded number of them.
 */
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Xunit;

namespace Carbon.Core.Tests.Grid
{
    public class SpatialAndLogTests
    {
        private struct LogEntry : IPathfindingDebugLogEntry
        {
            public string Message { get; set; }
            public uint IndentationLevel { get; set; }
        }

        [Fact]
        public void LooseQuadTreeFindsItemsNearWhereTheyWereInserted()
        {
            var tree = new LooseQuadTree<int>(new Rect(corner: Vector2.Zero, width: 64, height: 64), Real.Half, 4, 4);
            var small = new Rect(corner: new Vector2(2, 2), width: 1, height: 1);
            var far = new Rect(corner: new Vector2(50, 50), width: 2, height: 2);
            Assert.True(tree.InsertAtRect(1, small));
            Assert.True(tree.InsertAtCircle(2, new Circle(new Vector2(51, 51), 1)));
            // The rect at (100, 100) is outside the 64x64 area, so inserting it fails.
            Assert.False(tree.InsertAtRect(3, new Rect(corner: new Vector2(100, 100), width: 1, height: 1)));

            var near = new Collection<int>();
            tree.GatherItemsNearRect(near, small);
            Assert.Contains(1, near);
            Assert.DoesNotContain(2, near);
            // HasItemNearRect asks about one item: item 2 is near the far rect but not near the
            // small one at (2, 2).
            Assert.True(tree.HasItemNearRect(2, far));
            Assert.False(tree.HasItemNearRect(2, small));

            // A wide item is found from the far side of its min corner, and near the tree's max edge.
            var wideFarSide = new Rect(corner: new Vector2(50, 50), width: 1, height: 1);
            Assert.True(tree.InsertAtRect(4, new Rect(corner: new Vector2(31, 31), width: 20, height: 20)));
            // Item 4 spans (31, 31) to (51, 51), and a query at (50, 50), far from its min corner,
            // still finds it.
            Assert.True(tree.HasItemNearRect(4, wideFarSide));
            Assert.True(tree.InsertAtRect(5, new Rect(corner: new Vector2(62, 30), width: 2, height: 2)));
            near.Clear();
            // The query rect starts at x = 65, past the area's edge at 64, yet still finds item 5,
            // which ends at x = 64.
            tree.GatherItemsNearRect(near, new Rect(corner: new Vector2(65, 30), width: 1, height: 1));
            Assert.Contains(5, near);

            Assert.True(tree.RemoveAtRect(1, small));
            Assert.False(tree.HasItemNearRect(1, small));
            tree.Clear();
            Assert.True(tree.IsEmpty());
        }

        [Fact]
        public void DebugLogIndentsEntriesAndDropsTheOldestOnOverflow()
        {
            var log = new PathfindingDebugLog();
            log.AddLogEntry(new LogEntry { Message = "Path request", IndentationLevel = 0 });
            log.AddLogEntry(new LogEntry { Message = "Origin connection check passed.", IndentationLevel = 1 });
            // Each indentation level adds four spaces; Replace turns Windows line endings into \n
            // so the text compares the same on any platform.
            Assert.Equal("Path request\n    Origin connection check passed.\n", log.ToString().Replace("\r\n", "\n"));

            log.Clear();
            for (int i = 0; i < 1001; i++)
                log.AddLogEntry(new LogEntry { Message = i.ToString() });
            var lines = log.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
            // After 1001 entries only the newest 900 remain, numbered 101 through 1000.
            Assert.Equal(900, lines.Length);
            Assert.Equal("101", lines[0].Trim());
        }
    }
}

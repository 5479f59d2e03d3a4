/*
 * Drives SELRENEXPropertyPath over an object graph. The path text is split into nodes, the nodes
 * are bound to members of the root type, and then they are resolved against an instance, with
 * LastGetResult holding the final value. Dots step into properties or fields, and brackets index
 * lists, arrays and dictionaries, with the key text converted to the dictionary's key type.
 */
using System.Collections.Generic;
using Xunit;

namespace Carbon.Core.Tests.Config
{
    public class PropertyPathTests
    {
        public class Point { public int x; }

        public class Inner { public string b { get; set; } }

        public class Graph
        {
            public Inner a { get; set; } = new Inner { b = "bee" };
            public List<int> list { get; } = new List<int> { 10, 11, 12 };
            public Dictionary<string, Point> map = new Dictionary<string, Point> { ["key"] = new Point { x = 5 } };
            public List<Inner> items = new List<Inner> { new Inner { b = "zero" }, new Inner { b = "one" } };
            public List<List<int>> grid = new List<List<int>> { new List<int> { 1 }, new List<int> { 2, 3 } };
            public Dictionary<int, string> ids = new Dictionary<int, string> { [7] = "seven" };
            public Dictionary<string, int> scores = new Dictionary<string, int> { ["alice"] = 9 };
            public object[] objects = { "first", "second" };
        }

        /// <summary>
        /// Runs the three steps in order: parse the text, bind the nodes to the root's type, then
        /// resolve against the instance.
        /// </summary>
        private static object Resolve(object root, string path)
        {
            var propertyPath = new SELRENEXPropertyPath();
            propertyPath.GeneratePathNodesFromPath(path);
            propertyPath.InitializeTypeProperties(root.GetType());
            propertyPath.ResolveWithInstance(root, out _);
            return propertyPath.LastGetResult;
        }

        [Fact]
        public void PathWalksPropertiesFieldsAndDereferences()
        {
            var graph = new Graph();
            Assert.Equal("bee", Resolve(graph, "a.b"));
            Assert.Equal(12, Resolve(graph, "list[2]"));
            Assert.Equal(5, Resolve(graph, "map[key].x"));
        }

        [Fact]
        public void BracketsChainAndHandTheElementOn()
        {
            var graph = new Graph();
            Assert.Equal("one", Resolve(graph, "items[1].b"));
            Assert.Equal(3, Resolve(graph, "grid[1][1]"));
            // A missing closing bracket is tolerated, so "list[1" still reads index 1.
            Assert.Equal(11, Resolve(graph, "list[1"));
            Assert.Equal("seven", Resolve(graph, "ids[7]"));
            Assert.Equal(9, Resolve(graph, "scores[alice]"));
            // A dictionary key that is not present resolves to null rather than throwing.
            Assert.Null(Resolve(graph, "scores[bob]"));
            // A dot after a collection reaches the collection's own members, such as Count.
            Assert.Equal(3, Resolve(graph, "list.Count"));
            Assert.Equal("first", Resolve(graph, "objects[0]"));
            // Resolving leaves the array's contents unchanged.
            Assert.Equal(new object[] { "first", "second" }, graph.objects);
        }

        [Fact]
        public void UnknownMemberThrowsAtTypeSetup()
        {
            var propertyPath = new SELRENEXPropertyPath();
            propertyPath.GeneratePathNodesFromPath("a.nope");
            // An unknown member fails while binding to the type, before any instance is involved.
            Assert.Throws<WtfException>(() => propertyPath.InitializeTypeProperties(typeof(Graph)));
        }
    }
}

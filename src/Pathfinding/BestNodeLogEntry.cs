using System.Text;
using Carbon.Core.Collections;
using Carbon.Core.ExtensionMethods;

namespace Carbon.Core.Pathfinding
{
    /// <summary> Log entry type that logs the new best node found during pathfinding. </summary>
    public struct BestNodeLogEntry : IPathfindingDebugLogEntry
    {
        private string mMessage;

        public string Message
        {
            get { return mMessage; }
        }

        public uint IndentationLevel
        {
            get { return 1; }
        }

        public BestNodeLogEntry(VGPathNode node)
        {
            var builder = new StringBuilder();
            builder.Append("New Best Node: ");
            AddWithPredecessors(builder, node);
            mMessage = builder.ToString(); // NOTE: This is allocation heavy!
        }

        /// <summary> Appends node path to the builder by following "previous" links backward from the given node. </summary>
        private static void AddWithPredecessors(StringBuilder builder, VGPathNode node)
        {
            if (node != null)
            {
                AddWithPredecessors(builder, node.Previous);
                builder.Append(node.ToString());
                builder.Append("->");
            }
        }
    }
}

/*
 * Collects pathfinding debug entries in insertion order and renders them as one text block, one
 * line per entry. Each entry's IndentationLevel decides how many four-space indents come before
 * its message.
 */
using System.Text;
using Carbon.Core.Collections;

namespace Carbon.Core.Pathfinding
{
    public sealed class PathfindingDebugLog
    {
        private Collection<IPathfindingDebugLogEntry> mEntries = new Collection<IPathfindingDebugLogEntry>();
        private const int kMaxEntries = 1000;
        private const string kIndentationString = "    ";

        public void AddLogEntry(IPathfindingDebugLogEntry entry)
        {
            mEntries.Add(entry);
            const int k_extraToRemoveOnOverflow = 100;  // To avoid excessive remove calls
            if (mEntries.Count > kMaxEntries)
            {
                // Trimming removes the oldest entries in one batch. At 1001 entries, 1001 - 1000 +
                // 100 = 101 are removed, leaving 900, so the next hundred adds need no RemoveRange
                // call.
                mEntries.RemoveRange(0, mEntries.Count - kMaxEntries + k_extraToRemoveOnOverflow);
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var entry in mEntries)
            {
                Indent(sb, entry.IndentationLevel);
                sb.Append(entry.Message);
                // Each message ends its own line, so an empty log renders as an empty string.
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public void Clear()
        {
            mEntries.Clear();
        }

        /// <summary> Appends the needed number of indentations to the given StringBuilder to fill its indentation level. </summary>
        public static void Indent(StringBuilder builder, uint indentationLevel)
        {
            // A level of 0 appends nothing, and a level of 3 appends twelve spaces.
            for (uint i=0; i<indentationLevel; ++i)
            {
                builder.Append(kIndentationString);
            }
        }
    }
}

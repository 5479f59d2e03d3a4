/*
 * A pathfinding debug log line: its message and its indentation level.
 */
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
  public interface IPathfindingDebugLogEntry
  {
    string Message { get; }
    uint IndentationLevel { get; }
  }
}

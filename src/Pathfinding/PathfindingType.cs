/*
 * Enums for ground or air pathfinding and for blocking or unblocking grid changes.
 */
namespace Carbon.Core.Pathfinding
{
  public enum PathfindingType
  {
    Ground,
    Air
  }

  public enum GridChangeType
  {
    Blocking,
    Unblocking
  }
}

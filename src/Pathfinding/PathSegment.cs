/*
 * Flags describing how a node relates to the end points of a path, and the result record of a path
 * search.
 */
using Carbon.Core.Assertion;
using Carbon.Core.Collections;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
  public enum NodeToPathEndPointRegion
  {
    Unchecked = 0,
    RegionsComputed = 1 << 0,
    RegionsRaycast = 1 << 1,
    ValidForLeftApproach = 1 << 2,
    ValidForRightApproach = 1 << 3,
    /// <summary>
    /// Holds both approach bits, value 12, so either bit on its own does not equal this value.
    /// </summary>
    ValidForEitherApproach = ValidForLeftApproach | ValidForRightApproach
  }

  public struct FindPathResult
  {
    public enum PathFoundType
    {
      NoPathFound,
      FallbackPathFound,
      PathFound
    }

    /// <summary>
    /// Tells whether the search found a path, only a fallback, or nothing.
    /// </summary>
    public PathFoundType PathFound;

    public Collection<PathNode> ReversedPath;

    public Vector2 FallbackDestination;
  }
}

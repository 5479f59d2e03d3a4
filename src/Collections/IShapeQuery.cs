/*
 * A shape that reports its bounding rectangle and tests for overlap with a circle.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Collections
{
  public interface IShapeQuery
  {
    Rect BoundingRect { get; }

    bool Overlaps(Circle circle);
  }
}

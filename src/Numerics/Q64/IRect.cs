namespace Carbon.Core.Numerics.Q64
{
  public interface IRect
  {
    /// <summary>
    /// Height of the rect.
    /// </summary>
    Real Height { get; }

    /// <summary>
    /// Maximum value for X.
    /// </summary>
    Real MaxX { get; }

    /// <summary>
    /// Maximum value for Y.
    /// </summary>
    Real MaxY { get; }

    /// <summary>
    /// Minimum value for X.
    /// </summary>
    Real MinX { get; }

    /// <summary>
    /// Minimum value for Y.
    /// </summary>
    Real MinY { get; }

    /// <summary>
    /// The minimum point contained within this 
    /// rectangle. This will always be to the
    /// MinX OR MaxX and also the MinY OR MaxY.
    /// </summary>
    Vector2 Min { get; }

    /// <summary>
    /// The maximum point contained within the 
    /// rectangle. This will always be to the
    /// MinX OR MaxX and also the MinY OR MaxY.
    /// </summary>
    Vector2 Max { get; }

    /// <summary>
    /// The width of the rectangle.
    /// </summary>
    Real Width { get; }

    /// <summary>
    /// Predicate function for testing whether a point is contained
    /// within the rectangle.
    /// </summary>
    /// <param name="point">The point in question.</param>
    bool Contains(Vector2 point);

    /// <summary>
    /// Determines the closest point within the rectangle.
    /// </summary>
    /// <param name="point">The point in question.</param>
    Vector2 PointInsideClosestTo(Vector2 point);

    /// <summary>
    /// Determines if an oriented line given a specified direction
    /// intersects the rectangle.
    /// </summary>
    /// <param name="pointInLine">A point on the line.</param>
    /// <param name="lineDirection">The direction of the line.</param>
    bool IntersectsLine(Vector2 pointInLine, Orientation2 lineDirection);
  }
}

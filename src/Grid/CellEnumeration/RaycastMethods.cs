/*
 * Support values for SegmentCellIterator: a point's value along a normal is their dot product, and
 * a cell's is the largest value of its square along that normal. Values are measured from the
 * world origin, except a cell's test value, which is measured from the grid's position.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid.CellEnumeration
{
    public static class RaycastMethods
    {
        /// <summary>
        /// The segment's direction; an exact diagonal gives the shared diagonal constant so that
        /// it compares equal to it.
        /// </summary>
        public static Orientation2 SegmentNormal(Segment2 segment)
        {
            var direction = segment.To - segment.From;
            if (direction.X == direction.Y)
                return direction.X > Real.Zero ? Orientation2.UpRight : Orientation2.DownLeft;
            if (direction.X == -direction.Y)
                return direction.X > Real.Zero ? Orientation2.DownRight : Orientation2.UpLeft;

            return Orientation2.FromDirection(direction);
        }

        public static Real SupportValue(Orientation2 normal, Vector2 point) => normal.SupportValue(point);

        public static Real RayTestValueQ64(Orientation2 normal, Vector2 rayOrigin) => normal.SupportValue(rayOrigin);

        /// <summary>
        /// The largest support value of the cell square along the normal, and the same value
        /// measured from the grid's position.
        /// </summary>
        public static void CellSupportValuesQ64(Vector2 cellCenter, Real cellSize, Orientation2 normal, Vector2 gridPosition, out Real cellSupportValue, out Real cellTestSupportValue)
        {
            var halfExtent = (Math.Abs(normal.Forward.X) + Math.Abs(normal.Forward.Y)) * cellSize * Real.Half;
            cellSupportValue = normal.SupportValue(cellCenter) + halfExtent;
            cellTestSupportValue = cellSupportValue - normal.SupportValue(gridPosition);
        }
    }
}

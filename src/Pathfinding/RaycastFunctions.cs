/*
 * Casts a ray segment against the blocked-cell data of a grid. Every cell in the segment's bounding
 * cells is clipped against the segment; a cell that the clipped piece crosses into its blocked part
 * stops the ray, and the one reached first along the ray gives the hit obstacle's ID.
 */
using Carbon.Core.Grid;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public static class RaycastFunctions
    {
        /// <summary>
        /// Success is true when nothing blocks the ray; otherwise HitObstacle is the obstacle ID of
        /// the first blocked cell, which is PathfindingGridLayer.kInvalidID if none was baked.
        /// </summary>
        public static RaycastResult GridRayCast(RaycastRequest raycastRequest, GridRect gridRect, GridConnectivity gridConnectivity, Grid2SparseProperty<ushort> obstacleIDMap)
        {
            var segment = raycastRequest.RequestSegment;
            var minCorner = new Vector2(Math.Min(segment.From.X, segment.To.X), Math.Min(segment.From.Y, segment.To.Y));
            var maxCorner = new Vector2(Math.Max(segment.From.X, segment.To.X), Math.Max(segment.From.Y, segment.To.Y));
            var cells = new PartialGridIterator(gridRect, gridRect.PointToCellClamp(minCorner), gridRect.PointToCellClamp(maxCorner));

            var hitObstacle = PathfindingGridLayer.kInvalidID;
            var firstHit = Real.MaxValue;
            while (cells.MoveNext())
            {
                var cell = cells.Current;
                if (!TryClipToRect(segment, gridRect.CellRect(cell), out Real enter, out Segment2 piece) || enter >= firstHit)
                    continue;

                if (gridConnectivity.GetTriangle(cell).RaycastThroughMidCellBlocked(cell, gridRect, piece))
                {
                    firstHit = enter;
                    hitObstacle = obstacleIDMap.GetValueForCell(cell);
                }
            }

            return new RaycastResult(firstHit == Real.MaxValue, hitObstacle);
        }

        /// <summary>
        /// The part of the segment inside the rect, with the segment parameter where it enters.
        /// </summary>
        private static bool TryClipToRect(Segment2 segment, Rect rect, out Real enter, out Segment2 piece)
        {
            var direction = segment.To - segment.From;
            enter = Real.Zero;
            var exit = Real.One;
            piece = segment;
            if (!ClipAxis(segment.From.X, direction.X, rect.MinX, rect.MaxX, ref enter, ref exit) ||
                !ClipAxis(segment.From.Y, direction.Y, rect.MinY, rect.MaxY, ref enter, ref exit))
                return false;

            piece = new Segment2(segment.From + direction * enter, segment.From + direction * exit);
            return true;
        }

        private static bool ClipAxis(Real from, Real delta, Real min, Real max, ref Real enter, ref Real exit)
        {
            if (delta == Real.Zero)
                return min <= from && from <= max;

            var toMin = (min - from) / delta;
            var toMax = (max - from) / delta;
            enter = Math.Max(enter, Math.Min(toMin, toMax));
            exit = Math.Min(exit, Math.Max(toMin, toMax));
            return enter <= exit;
        }
    }
}

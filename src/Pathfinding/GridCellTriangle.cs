/*
 * Describes how one grid cell is split by a diagonal: fully open, fully blocked, or open only in
 * the triangle at one corner. Queries take the cell and the grid rect that owns it, and derive the
 * cell rect from them. The two full states answer at once. Otherwise a query builds the diagonal
 * between the two corners next to the open one and decides by the side of it that LeftOf reports.
 * The same ID also gives the diagonal contact flags that grid fill rules use, and shared static
 * instances stand for each shape.
 */
using System;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

using static Carbon.Core.Grid.GridCellID.NeighbourShift.DiagonalContactMask;

namespace Carbon.Core.Pathfinding
{

    public struct GridCellTriangle : IEquatable<GridCellTriangle>
    {
        public readonly GridTriangleID TriangleID;

        private GridCellTriangle(GridTriangleID triangleID) =>
            TriangleID = triangleID;

        // To track basic open corners and open full region.
        public enum GridTriangleID
        {
            /// <summary>
            /// MinCornerOpen has value 0, so default(GridCellTriangle) reads as MinCornerOpen
            /// rather than AllOpen or AllBlocked. The first four values also follow the corner
            /// order of GetCellIndexedCorner.
            /// </summary>
            MinCornerOpen,
            MaxMinCornerOpen,
            MaxCornerOpen,
            MinMaxCornerOpen,
            AllBlocked,
            AllOpen
        }

        /// <summary>
        /// The point must lie in the cell. For a corner triangle the point is blocked exactly when
        /// LeftOf reports it against the diagonal. In a cell from (0,0) to (1,1) with
        /// MinCornerOpen, the diagonal runs from (0,1) to (1,0), so (0.2,0.2) and (0.8,0.8) fall on
        /// opposite sides of it.
        /// </summary>
        public bool PointBlocked(GridCellID cell, GridRect owningGridRect, Vector2 point)
        {
            AssertPointInGridCell(cell, owningGridRect, point);

            if (TriangleID == GridTriangleID.AllOpen) return false;
            if (TriangleID == GridTriangleID.AllBlocked) return true;

            return DiagonalSegment(cell, owningGridRect).LeftOf(point);
        }

        /// <summary>
        /// The circle only has to touch the cell. The cell counts as blocked when
        /// WithinRadiusRagged finds the open corner and the From end of the segment that
        /// ClosestSegment returns for the centre within the radius. It also counts as blocked when
        /// the centre lies on the LeftOf side of that segment.
        /// </summary>
        public bool CircleBlocked(GridCellID cell, GridRect owningGridRect, Circle circle)
        {
            AssertCircleBoundsTouchGridCell(cell, owningGridRect, circle);

            if (TriangleID == GridTriangleID.AllOpen) return false;
            if (TriangleID == GridTriangleID.AllBlocked) return true;

            var unblockedCorner = GetUnblockedCorner(cell, owningGridRect);
            var closestCircleSegment = DiagonalSegment(cell, owningGridRect).ClosestSegment(circle.Center);

            return Geometry.WithinRadiusRagged(unblockedCorner, circle.Radius, closestCircleSegment.From, circle.Radius) ||
                   closestCircleSegment.LeftOf(circle.Center);
        }

        /// <summary>
        /// Runs the same tests as the overload above, in the same order, and also returns a contact
        /// point. The corner test returns the closest segment's From; the side test returns the
        /// point on that segment nearest the centre.
        /// AllBlocked returns true with the zero vector, so closestPoint only carries meaning for
        /// the corner-triangle cases.
        /// </summary>
        public bool CircleBlocked(GridCellID cell, GridRect owningGridRect, Circle circle, out Vector2 closestPoint)
        {
            AssertCircleBoundsTouchGridCell(cell, owningGridRect, circle);

            if (TriangleID == GridTriangleID.AllOpen)
            {
                closestPoint = new Vector2();
                return false;
            }

            if (TriangleID == GridTriangleID.AllBlocked)
            {
                closestPoint = new Vector2();
                return true;
            }

            var blockingSegment = DiagonalSegment(cell, owningGridRect);
            var unblockedCorner = GetUnblockedCorner(cell, owningGridRect);
            var closestCircleSegment = blockingSegment.ClosestSegment(circle.Center);

            if (Geometry.WithinRadiusRagged(unblockedCorner, circle.Radius, closestCircleSegment.From, circle.Radius))
            {
                closestPoint = closestCircleSegment.From;
                return true;
            }

            if (closestCircleSegment.LeftOf(circle.Center))
            {
                closestPoint = closestCircleSegment.ClosestPointInSegmentTo(circle.Center);
                return true;
            }

            closestPoint = new Vector2();
            return false;
        }

        /// <summary>
        /// Returns false only for AllBlocked. An open point comes back unchanged, and a point on
        /// the LeftOf side is moved to its nearest point on the diagonal. For example, (0.8,0.8)
        /// projected onto the diagonal from (0,1) to (1,0) lands at (0.5,0.5).
        /// </summary>
        public bool TryGetClosestPointTo(Vector2 testPoint, GridCellID cell, GridRect owningGridRect, out Vector2 closestPoint)
        {
            AssertPointInGridCell(cell, owningGridRect, testPoint);

            if (TriangleID == GridTriangleID.AllOpen)
            {
                closestPoint = testPoint;
                return true;
            }

            if (TriangleID == GridTriangleID.AllBlocked)
            {
                closestPoint = new Vector2();
                return false;
            }

            if (DiagonalSegment(cell, owningGridRect).LeftOf(testPoint))
                closestPoint = DiagonalSegment(cell, owningGridRect).ClosestPointInSegmentTo(testPoint);
            else
                closestPoint = testPoint;

            return true;
        }

        /// <summary>
        /// Both endpoints lie in the cell. The open part of a cell is the cell cut by a straight
        /// diagonal, so it is convex. A segment with both ends on the open side therefore stays
        /// open, and testing the two endpoints decides the whole ray.
        /// </summary>
        public bool RaycastThroughMidCellBlocked(GridCellID cell, GridRect owningGridRect, Segment2 raycastSegment)
        {
            AssertSegmentThroughCell(cell, owningGridRect, raycastSegment);

            if (TriangleID == GridTriangleID.AllOpen)
                return false;

            if (TriangleID == GridTriangleID.AllBlocked)
                return true;

            var diagonalSegment = DiagonalSegment(cell, owningGridRect);
            return diagonalSegment.LeftOf(raycastSegment.From) || diagonalSegment.LeftOf(raycastSegment.To);
        }

        /// <summary>
        /// From lies in the cell, so only raycastSegment.To is tested against the diagonal.
        /// </summary>
        public bool RaycastAtFirstCellBlocked(GridCellID cell, GridRect owningGridRect, Segment2 raycastSegment)
        {
            AssertFromIsInCell(cell, owningGridRect, raycastSegment);

            if (TriangleID == GridTriangleID.AllOpen)
                return false;

            if (TriangleID == GridTriangleID.AllBlocked)
                return true;

            return DiagonalSegment(cell, owningGridRect).LeftOf(raycastSegment.To);
        }

        /// <summary>
        /// Both endpoints lie outside the cell, and only raycastSegment.From is tested against the
        /// diagonal.
        /// </summary>
        public bool RaycastAtEndCellBlocked(GridCellID cell, GridRect owningGridRect, Segment2 raycastSegment)
        {
            AssertEndpointsNotInCell(cell, owningGridRect, raycastSegment);

            if (TriangleID == GridTriangleID.AllOpen)
                return false;

            if (TriangleID == GridTriangleID.AllBlocked)
                return true;

            return DiagonalSegment(cell, owningGridRect).LeftOf(raycastSegment.From);
        }

        private Segment2 DiagonalSegment(GridCellID cell, GridRect gridRect)
        {
            var cellRect = gridRect.CellRect(cell);
            return DiagonalSegment(cellRect, TriangleID);
        }

        /// <summary>
        /// Each segment joins the two corners beside the open one, and its direction sets which
        /// side LeftOf treats as blocked. AllOpen and AllBlocked have no diagonal and throw, so
        /// every caller returns early on them first.
        /// </summary>
        private static Segment2 DiagonalSegment(Rect cellRect, GridTriangleID triangleID) =>
            triangleID switch
            {
                GridTriangleID.MinCornerOpen => new Segment2(from: cellRect.MinMaxCorner, to: cellRect.MaxMinCorner),
                GridTriangleID.MaxMinCornerOpen => new Segment2(from: cellRect.MinCorner, to: cellRect.MaxCorner),
                GridTriangleID.MaxCornerOpen => new Segment2(from: cellRect.MaxMinCorner, to: cellRect.MinMaxCorner),
                GridTriangleID.MinMaxCornerOpen => new Segment2(from: cellRect.MaxCorner, to: cellRect.MinCorner),
                _ => throw new Exception("All blocked means no diagonal.")
            };

        /// <summary>
        /// Throws for AllOpen and AllBlocked; callers reach it only after those cases have
        /// returned.
        /// </summary>
        private Vector2 GetUnblockedCorner(GridCellID cell, GridRect gridRect)
        {
            var cellRect = gridRect.CellRect(cell);
            if (TriangleID == GridTriangleID.MinCornerOpen) return cellRect.MinCorner;
            if (TriangleID == GridTriangleID.MaxMinCornerOpen) return cellRect.MaxMinCorner;
            if (TriangleID == GridTriangleID.MaxCornerOpen) return cellRect.MaxCorner;
            if (TriangleID == GridTriangleID.MinMaxCornerOpen) return cellRect.MinMaxCorner;

            throw new Exception();
        }

        private static Vector2 GetCellIndexedCorner(Rect cellRect, int cornerIndex) =>
            cornerIndex switch
            {
                0 => cellRect.MinCorner,
                1 => cellRect.MaxMinCorner,
                2 => cellRect.MaxCorner,
                3 => cellRect.MinMaxCorner,
                _ => throw new Exception("Only four corners in rect")
            };

        /// <summary>
        /// Lists the three diagonal neighbours away from the open corner, so MinCornerOpen marks
        /// MaxMin, MaxMax and MinMax as blocked and leaves MinMin. AllBlocked marks all four and
        /// AllOpen marks none.
        /// </summary>
        public uint GetBlockedNeighbourContactFlag()
        {
            return TriangleID switch
            {
                GridTriangleID.MinCornerOpen => (uint)(BlockedMaxMin | BlockedMaxMax | BlockedMinMax),
                GridTriangleID.MaxMinCornerOpen => (uint)(BlockedMinMin | BlockedMaxMax | BlockedMinMax),
                GridTriangleID.MaxCornerOpen => (uint)(BlockedMinMin | BlockedMinMax | BlockedMaxMin),
                GridTriangleID.MinMaxCornerOpen => (uint)(BlockedMinMin | BlockedMaxMin | BlockedMaxMax),
                GridTriangleID.AllOpen => 0,
                GridTriangleID.AllBlocked => (uint)AllDiagonalContacts,
                _ => throw new Exception()
            };
        }

        /// <summary>
        /// Mirror of the blocked flags: the single open corner's flag, all four for AllOpen, and
        /// none for AllBlocked.
        /// </summary>
        public uint GetOpenNeighbourContactFlag()
        {
            return TriangleID switch
            {
                GridTriangleID.MinCornerOpen => (uint)OpenMinMin,
                GridTriangleID.MaxMinCornerOpen => (uint)OpenMaxMin,
                GridTriangleID.MaxCornerOpen => (uint)OpenMaxMax,
                GridTriangleID.MinMaxCornerOpen => (uint)OpenMinMax,
                GridTriangleID.AllOpen => (uint)AllDiagonalContacts,
                GridTriangleID.AllBlocked => 0,
                _ => throw new Exception()
            };
        }

        /// <summary>
        /// The Conditional attribute removes every call, including the evaluation of its arguments,
        /// unless FEATURE_PATHFINDING_ASSERTS is defined where the caller is compiled. Without that
        /// symbol these checks cost nothing.
        /// </summary>
        [System.Diagnostics.Conditional("FEATURE_PATHFINDING_ASSERTS")]
        public void AssertPointInGridCell(GridCellID cell, GridRect owningGridRect, Vector2 point)
        {
            if (!owningGridRect.CellRect(cell).Contains(point))
                throw new Exception();
        }

        [System.Diagnostics.Conditional("FEATURE_PATHFINDING_ASSERTS")]
        public void AssertCircleBoundsTouchGridCell(GridCellID cell, GridRect owningGridRect, Circle circle)
        {
            if (!Geometry.RectIntersectCircle(owningGridRect.CellRect(cell), circle))
                throw new Exception();
        }

        [System.Diagnostics.Conditional("FEATURE_PATHFINDING_ASSERTS")]
        public void AssertEndpointsNotInCell(GridCellID cell, GridRect owningGridRect, Segment2 segment)
        {
            var rect = owningGridRect.CellRect(cell);
            if (rect.Contains(segment.From) || rect.Contains(segment.To))
                throw new Exception();
        }

        [System.Diagnostics.Conditional("FEATURE_PATHFINDING_ASSERTS")]
        public void AssertFromIsInCell(GridCellID cell, GridRect owningGridRect, Segment2 segment)
        {
            if (!owningGridRect.CellRect(cell).Contains(segment.From))
                throw new Exception();
        }

        /// <summary>
        /// Requires both endpoints to be inside the cell, which RaycastThroughMidCellBlocked relies
        /// on.
        /// </summary>
        [System.Diagnostics.Conditional("FEATURE_PATHFINDING_ASSERTS")]
        public void AssertSegmentThroughCell(GridCellID cell, GridRect owningGridRect, Segment2 segment)
        {
            var cellRect = owningGridRect.CellRect(cell);
            if (!cellRect.Contains(segment.From) || !cellRect.Contains(segment.To))
                throw new Exception();
        }

        public bool Equals(GridCellTriangle other) =>
            TriangleID == other.TriangleID;

        public override bool Equals(object obj) =>
            obj is GridCellTriangle other && Equals(other);

        /// <summary>
        /// Each ID gets its own hash, which matches Equals comparing the ID alone.
        /// </summary>
        public override int GetHashCode() =>
            (int)TriangleID;

        /// <summary>
        /// The constructor is private, so these six instances and default(GridCellTriangle) are the
        /// only ways to get a value.
        /// </summary>
        public static readonly GridCellTriangle MinCornerOpen = new GridCellTriangle(GridTriangleID.MinCornerOpen);
        public static readonly GridCellTriangle MinMaxCornerOpen = new GridCellTriangle(GridTriangleID.MinMaxCornerOpen);
        public static readonly GridCellTriangle MaxCornerOpen = new GridCellTriangle(GridTriangleID.MaxCornerOpen);
        public static readonly GridCellTriangle MaxMinCornerOpen = new GridCellTriangle(GridTriangleID.MaxMinCornerOpen);
        public static readonly GridCellTriangle AllBlocked = new GridCellTriangle(GridTriangleID.AllBlocked);
        public static readonly GridCellTriangle AllOpen = new GridCellTriangle(GridTriangleID.AllOpen);

        private static readonly Orientation2 sMinCornerOpenExternal;
        private static readonly Orientation2 sMaxMinOpenExternal;
        private static readonly Orientation2 sMaxCornerOpenExternal;
        private static readonly Orientation2 sMinMaxCornerOpenExternal;
    }
}

/*
 * Enumerates the grid cells that a circle overlaps. The constructor turns the circle's bounding
 * box into an inclusive range of columns and rows, clamps it to the grid and hands it to a
 * PartialGridIterator. MoveNext then walks that range row by row and skips each cell whose bounds
 * do not overlap the circle. Because this is a mutable struct, its position is copied with it, so
 * advance it through a single variable.
 */
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Logging;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Carbon.Core.Grid.CellEnumeration
{
    public struct GridCircleIterator : IEnumerator<GridCellID>
    {
        private readonly GridRect mGridRect;
        private readonly Circle mCircle;

        private PartialGridIterator mPartialGridIterator;

        public GridCircleIterator(GridRect gridRect, Circle circle)
        {
            // Validate Inputs.
            {
                // A circle that misses the grid is only logged; construction carries on, and the
                // clamped range below decides what is yielded.
                if (gridRect.DoesOverlap(circle) == false)
                {
                    String errorText = String.Format("Attempted to construct {0} with a radius and grid that doesn't overlap (grid is {1}, circle has position {2} and radius {3} ", typeof(GridCircleIterator).Name, gridRect, circle.Center, circle.Radius);
                    Log.Error(errorText);
                }
            }

            mGridRect = gridRect;
            mCircle = circle;
            Vector2 centerPoint = circle.Center;

            // Find the grid points which are contained within the role & find the 'Grid Points' that intersect the rectangle
            int fromColumn = (int)((circle.BoundingRect.MinX - gridRect.Position.X) / gridRect.CellSize);
            int fromRow = (int)((circle.BoundingRect.MinY - gridRect.Position.Y) / gridRect.CellSize);
            int toColumn = (int)Numerics.Q64.Math.Ceiling(((centerPoint.X + circle.Radius) - gridRect.Position.X) / gridRect.CellSize);
            int toRow = (int)Numerics.Q64.Math.Ceiling(((centerPoint.Y + circle.Radius) - gridRect.Position.Y) / gridRect.CellSize);
            // Restrict ourselves to the current Grid.
            if (fromRow < 0)
                fromRow = 0;
            if (fromColumn < 0)
                fromColumn = 0;
            if (toRow >= gridRect.RowCount)
                toRow = gridRect.RowCount - 1;
            if (toColumn >= gridRect.ColumnCount)
                toColumn = gridRect.ColumnCount - 1;

            GridCellID fromCellID = new GridCellID(fromColumn, fromRow, gridRect.ColumnCount);
            GridCellID toCellID = new GridCellID(toColumn, toRow, gridRect.ColumnCount);

            mPartialGridIterator = new PartialGridIterator(gridRect, fromCellID, toCellID);
        }

        public GridCellID Current
        {
            get
            {
                return mPartialGridIterator.Current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            while (mPartialGridIterator.MoveNext())
            {
                var nextCell = mPartialGridIterator.Current;
                if (Overlaps(nextCell))
                    return true;
            }

            return false;
        }

        private bool Overlaps(GridCellID gridCell)
        {
            var aabb = mGridRect.BoundsOfCell(GridCellCoordinates.ColumnIndex(gridCell, mGridRect.ColumnCount), GridCellCoordinates.RowIndex(gridCell, mGridRect.ColumnCount), 0);
            return aabb.OverlapsCircle(mCircle);
        }

        public void Reset()
        {
            mPartialGridIterator.Reset();
        }
    }
}

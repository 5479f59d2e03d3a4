/*
 * Walks, one neighbouring cell at a time, the grid cells crossed by a ray or a segment, using
 * fixed-point Real values. Construction picks a test normal plus a likely and a rare neighbour
 * from the direction, and stores the ray origin's support value along that normal. Each MoveNext
 * proposes a neighbour of the current cell and moves onto it only if RaycastToCell finds it
 * touching the ray. The walk ends when a proposed cell misses the ray or when the walk reaches the
 * stop cell.
 */
using Carbon.Core.Numerics.Q64;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Carbon.Core.Grid.CellEnumeration
{
    /*
     * RayCaster for a Grid system, operating in Q64
     * using the Supercover Algorithm
     *
     * Given a ray and a grid, return all cells that the 
     * ray intersects, sequentially. 
     *
     *
     * "A Fast Voxel Traversal Algorithm Using Ray Tracing" 
     * John Amanatides and Andrew Woo, 1989 
     *
     */
    public partial struct SegmentCellIterator : IEnumerator<GridCellID>
    {
        /// <summary>
        /// FromCell is where the walk starts and where Reset returns to; ToCell is the cell that
        /// ends the walk.
        /// </summary>
        public readonly GridCellID FromCell;
        public readonly GridCellID ToCell;

        private readonly GridRect mGridRect;
        /// <summary>
        /// Normal along which the ray and each candidate cell are compared; mTestValue is the ray
        /// origin's value along it, fixed at construction.
        /// </summary>
        private readonly Orientation2 mTestNormal;
        /// <summary>
        /// Neighbour tried first on every step; mRareNeighbour is tried only when this one gives an
        /// invalid ID.
        /// </summary>
        private readonly GridCellNeighbour mLikelyNeighbour;
        private readonly GridCellNeighbour mRareNeighbour;
        private readonly Real mTestValue;

        private GridCellID mCurrentCell;
        private GridCellID mStopCell;

        /// <summary>
        /// The segment's normal drives the neighbour choice and its start point sets the test
        /// value; both end points are clamped into the grid to give FromCell and ToCell.
        /// </summary>
        public SegmentCellIterator(GridRect gridRect, Segment2 segment)
        {
            mGridRect = gridRect;
            Orientation2 normal = RaycastMethods.SegmentNormal(segment);
            ConfigureGridRaycast(normal, out mTestNormal, out mLikelyNeighbour, out mRareNeighbour);
            mTestValue = RaycastMethods.RayTestValueQ64(mTestNormal, segment.PointAt(0));

            FromCell = gridRect.PointToCellClamp(segment.PointAt(0));
            ToCell = gridRect.PointToCellClamp(segment.PointAt(1));

            mCurrentCell = FromCell;
            mStopCell = ToCell;
        }

        /// <summary>
        /// Already returns FromCell before the first MoveNext, so the start cell is read here
        /// first.
        /// </summary>
        public GridCellID Current
        {
            get
            {
                return mCurrentCell;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return mCurrentCell;
            }
        }

        public void Dispose()
        {
            // Nothing to dispose.
        }

        public bool MoveNext()
        {
            // Start by trying the cell most likely to be intersected by the ray.
            GridCellID next = GridCellNeighbours.GetNeighbourByIndex(mCurrentCell, mLikelyNeighbour, mGridRect);

            // The neighbouring cell isn't valid - try the fallback case.
            if (!next.IsValid)
            {
                // This can only happen when we are on a gridline.
                next = GridCellNeighbours.GetNeighbourByIndex(mCurrentCell, mRareNeighbour, mGridRect);
            }

            // Still not valid - this means we might be off the edge of the map or reaching the end of the ray.
            if (!next.IsValid)
            {
                // Try Diagonal in case of binade boundary.
                next = GridCellNeighbours.DiagonalMostLikely(mCurrentCell, mLikelyNeighbour, mRareNeighbour, mGridRect);
            }

            Debug.Assert(next != GridCellID.None);

            // Check if intersects.
            bool intersects = RaycastToCell(mTestNormal, mTestValue, mGridRect, next);
            // A hit always moves the walk, even onto the stop cell; reaching mStopCell returns
            // false with Current already left at that cell.
            if (intersects)
            {
                mCurrentCell = next;

                // Check if we've hit the destination yet.
                return (mCurrentCell != mStopCell);
            }
            else
            {

                // A miss leaves Current unchanged, so it still names the last cell the ray
                // touched.
                return false;
            }
        }

        public void Reset()
        {
            mCurrentCell = FromCell;
        }

        /// <summary>
        /// Axis directions, those for which IsASCII8 holds, use the ray direction as the normal, with
        /// the rare neighbour on a diagonal. Each diagonal direction uses the diagonal normal across
        /// it, with the rare neighbour on an axis. Any other direction falls back to Up, North and
        /// East.
        /// </summary>
        private static void ConfigureGridRaycast(Orientation2 rayDirection, out Orientation2 testNormal, out GridCellNeighbour likelyNeighbour, out GridCellNeighbour rareNeighbour)
        {
            if (rayDirection.IsASCII8)
            {
                testNormal = rayDirection;
                if (rayDirection == Orientation2.LocalLeft)
                {
                    likelyNeighbour = GridCellNeighbour.North;
                    rareNeighbour = GridCellNeighbour.NorthEast;
                }
                else if (rayDirection == Orientation2.LocalForward)
                {
                    likelyNeighbour = GridCellNeighbour.East;
                    rareNeighbour = GridCellNeighbour.NorthEast;
                }
                else if (rayDirection == Orientation2.LocalRight)
                {
                    likelyNeighbour = GridCellNeighbour.South;
                    rareNeighbour = GridCellNeighbour.SouthWest;
                }
                else
                {
                    // Every other IsASCII8 direction is handled as Left.
                    likelyNeighbour = GridCellNeighbour.West;
                    rareNeighbour = GridCellNeighbour.SouthWest;
                }

                return;
            }

            if (rayDirection == Orientation2.UpRight)
            {
                testNormal = Orientation2.UpLeft;
                likelyNeighbour = GridCellNeighbour.NorthEast;
                rareNeighbour = GridCellNeighbour.North;
                return;
            }
            if (rayDirection == Orientation2.DownRight)
            {
                testNormal = Orientation2.UpRight;
                likelyNeighbour = GridCellNeighbour.SouthEast;
                rareNeighbour = GridCellNeighbour.East;
                return;
            }
            if (rayDirection == Orientation2.DownLeft)
            {
                testNormal = Orientation2.UpLeft;
                likelyNeighbour = GridCellNeighbour.SouthWest;
                rareNeighbour = GridCellNeighbour.South;
                return;
            }
            if (rayDirection == Orientation2.UpLeft)
            {
                testNormal = Orientation2.UpRight;
                likelyNeighbour = GridCellNeighbour.NorthWest;
                rareNeighbour = GridCellNeighbour.West;
                return;
            }

            testNormal = Orientation2.LocalLeft;
            likelyNeighbour = GridCellNeighbour.North;
            rareNeighbour = GridCellNeighbour.East;
        }

        /// <summary>
        /// Compares the ray's value with two values of the cell along the test normal: the cell's
        /// own support value, and the grid origin's value plus the cell's test offset. It returns
        /// false when the cell value is below the ray value. Otherwise it returns true when the
        /// square value reaches the ray value or the cell value equals it, so ties count as
        /// touching. With a ray value of 5 and a cell value of 7, a square value of 4 gives false
        /// and a square value of 5 gives true.
        /// </summary>
        private static bool RaycastToCell(Orientation2 testNormalDirection, Real rayTestSupportValue, GridRect gridRect, GridCellID cell)
        {
            Real testLineSupportValue = RaycastMethods.SupportValue(testNormalDirection, gridRect.Position);

            Real cellSupportValue;
            Real cellTestSupportValue;
            {
                Real cellSize = gridRect.CellSize;
                Vector2 cellCenter = gridRect.CenterOfCell(GridCellCoordinates.ColumnIndex(cell, gridRect.ColumnCount), GridCellCoordinates.RowIndex(cell, gridRect.ColumnCount));
                RaycastMethods.CellSupportValuesQ64(cellCenter, cellSize, testNormalDirection, gridRect.Position, out cellSupportValue, out cellTestSupportValue);
            }

            var squareSupportValue = testLineSupportValue + cellTestSupportValue;
            var separating = cellSupportValue < rayTestSupportValue;
            if (separating)
                return false;

            var overlaps = squareSupportValue > rayTestSupportValue;
            if (overlaps)
                return true;

            // Support values lie along the same line, is the ray even passing through that line a point?
            if (cellSupportValue == rayTestSupportValue)
                return true;

            // Check maximum support point of the square against the ray origin point.
            if (squareSupportValue == rayTestSupportValue)
                return true;

            return false;
        }

        /// <summary>
        /// Calls are compiled in only for DEBUG builds. It runs the same comparison along the
        /// normal perpendicular to lineNormal. Only the separating case has an effect, failing the
        /// debug assertion; every other outcome returns silently.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertLineIntersects(Real lineValue, Orientation2 lineNormal, GridRect gridRect, GridCellID cell)
        {
            Real lineSupportValue = RaycastMethods.SupportValue(lineNormal, gridRect.Position);

            var testNormal = lineNormal == Orientation2.LocalLeft || lineNormal == Orientation2.LocalRight ? Orientation2.LocalForward : Orientation2.LocalLeft;
            Real cellSupportValue;
            Real cellTestSupportValue;
            {
                Real cellSize = gridRect.CellSize;
                Vector2 cellCenter = gridRect.CenterOfCell(GridCellCoordinates.ColumnIndex(cell, gridRect.ColumnCount), GridCellCoordinates.RowIndex(cell, gridRect.ColumnCount));
                RaycastMethods.CellSupportValuesQ64(cellCenter, cellSize, testNormal, gridRect.Position, out cellSupportValue, out cellTestSupportValue);
            }

            var squareSupportValue = lineSupportValue + cellTestSupportValue;
            var separating = cellSupportValue < lineValue;
            if (separating)
            {
                Debug.Assert(separating == false);
                return;
            }

            var overlaps = squareSupportValue > lineValue;
            if (overlaps)
                return;

            // Support values lie along the same line, is the ray even passing through that line a point?
            if (cellSupportValue == lineValue)
                return;

            // Check maximum support point of the square against the ray origin point.
            if (squareSupportValue == lineValue)
                return;
        }
    }
}

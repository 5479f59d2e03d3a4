using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>
    /// Cell filter for filtering cells inside a circle defined by cell center coordinates with radius circleRadius (in Q31.32)
    /// </summary>
    public struct UnblockedCircleFilter : IGridCellFilter
    {
        private readonly PathfindingGridLayer mPathfindingGridLayer;
        private readonly GridRect mGridRect;
        private readonly Real mRadius;

        /// <param name="pathfindingLayer">Pathfinding layer used to test cells for being blocked</param>
        /// <param name="gridRect">GridRect defining search-rectangle</param>
        /// <param name="circleRadius">Circle radius</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnblockedCircleFilter(PathfindingGridLayer pathfindingLayer, GridRect gridRect, Real circleRadius)
        {
            mPathfindingGridLayer = pathfindingLayer;
            mGridRect = gridRect;
            mRadius = circleRadius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Filter(GridCellID cell)
        {
            for (var x = cell.X - mGridRect.X; x <= cell.X + mGridRect.X; x++)
            {
                for (var y = cell.Y - mGridRect.Y; y <= cell.Y + mGridRect.Y; y++)
                {
                    var cellTmp = new GridCellID(x, y);
                    var vec = mPathfindingGridLayer.GetCellBoundsProperty(cellTmp).Center;

                    if (!mPathfindingGridLayer.IsBlocked(cellTmp) && (
                            (Vector2.Distance(vec, cell.GetCoordinatesFromCorner() + new Vector2(Real.PointFiveZero, Real.PointFiveZero)) <= mRadius)
                    )) return true; // If distance is smaller than circle radius and cell is not blocked -> return true
                }
            }
            return false;
        }
    }
}

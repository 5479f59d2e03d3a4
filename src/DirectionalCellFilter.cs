/*
 * Accepts grid cells whose centre lies within an angular threshold of a given direction, as seen
 * from a reference point.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    // Filter for restricting cells to a directional cone
    public struct DirectionalCellFilter : IGridCellFilter
    {
        private readonly Vector2 mReferencePoint;
        private readonly Orientation2 mDirection;
        private readonly GridRect mGridRect;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DirectionalCellFilter(Vector2 referencePoint, Orientation2 direction, GridRect gridRect)
        {
            mReferencePoint = referencePoint;
            mDirection = direction;
            mGridRect = gridRect;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Filter(GridCellID cell)
        {
            // The cell centre is the corner coordinate plus half a cell on each axis; for example,
            // corner (3, 4) gives (3.5, 4.5).
            var position = cell.GetCoordinatesFromCorner() + new Vector2(Real.PointFiveZero, Real.PointFiveZero);
            var toVec = position - mReferencePoint;
            var toDir = new Orientation2(toVec);
            // The absolute angle difference in degrees is compared, inclusively, against the grid
            // rect's Diagonal value, which serves as the threshold.
            return (toDir - mDirection).GetDegrees().Abs() <= mGridRect.Diagonal;
        }
    }
}

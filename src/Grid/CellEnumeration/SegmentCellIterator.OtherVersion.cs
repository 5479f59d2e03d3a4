/*
 * Left out of the build: this constructor reads Direction, OriginQ64 and FromCellID, which belong to
 * another version of RaycastRequest, and nothing calls it.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid.CellEnumeration
{
    public partial struct SegmentCellIterator
    {
        /// <summary>
        /// ToCell is set to FromCell here, so the walk goes on until a proposed cell misses the ray
        /// or the walk comes back to the start cell.
        /// </summary>
        public SegmentCellIterator(GridRect gridRect, RaycastRequest raycastRequest)
        {
            mGridRect = gridRect;
            ConfigureGridRaycast(raycastRequest.Direction, out mTestNormal, out mLikelyNeighbour, out mRareNeighbour);
            mTestValue = RaycastMethods.RayTestValueQ64(mTestNormal, raycastRequest.OriginQ64);

            FromCell = raycastRequest.FromCellID;
            ToCell = FromCell;

            mCurrentCell = FromCell;
            mStopCell = ToCell;
        }
    }
}

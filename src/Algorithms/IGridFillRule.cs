/*
 * Per-cell rule for the triangle flood fill: an eight-bit contact mask and an admission filter.
 */
using Carbon.Core.Grid;

namespace Carbon.Core.Algorithms
{
  public interface IGridFillRule
  {
    uint NeighbourContactFlag(GridCellID cell);

    bool CellFilter(GridCellID cell);
  }
}

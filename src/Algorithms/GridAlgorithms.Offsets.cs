/*
 * The neighbour table of the triangle flood fill: entry k steps to the neighbour of bit k of a
 * contact flag (GridCellNeighbour order, see GridCellID.NeighbourShift) and gives null off the grid.
 */
using Carbon.Core.Grid;

namespace Carbon.Core.Algorithms
{
  public static partial class GridAlgorithms
  {
    public struct TriangleFloodFillNeighbourOffset
    {
      private readonly GridCellNeighbour mNeighbour;

      public TriangleFloodFillNeighbourOffset(GridCellNeighbour neighbour)
      {
        mNeighbour = neighbour;
      }

      public GridCellID? Process<TGrid>(GridCellID cell, TGrid grid) where TGrid : IGrid2
      {
        GridCellID neighbour = grid.GetNeighbourCellID(cell, mNeighbour);
        return neighbour.IsValid ? neighbour : (GridCellID?)null;
      }
    }

    public static readonly TriangleFloodFillNeighbourOffset[] TriangleFloodFillNeighbourNeighbourOffsets =
    {
      new TriangleFloodFillNeighbourOffset(GridCellNeighbour.Right),
      new TriangleFloodFillNeighbourOffset(GridCellNeighbour.RightUp),
      new TriangleFloodFillNeighbourOffset(GridCellNeighbour.Up),
      new TriangleFloodFillNeighbourOffset(GridCellNeighbour.UpLeft),
      new TriangleFloodFillNeighbourOffset(GridCellNeighbour.Left),
      new TriangleFloodFillNeighbourOffset(GridCellNeighbour.LeftDown),
      new TriangleFloodFillNeighbourOffset(GridCellNeighbour.Down),
      new TriangleFloodFillNeighbourOffset(GridCellNeighbour.DownRight)
    };
  }
}

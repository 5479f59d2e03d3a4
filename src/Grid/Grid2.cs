using Carbon.Core.Assertion;
using Carbon.Core.Numerics.Q64;
using Log = Carbon.Core.Utility.Logging.Log;

namespace Carbon.Core.Grid
{
  public enum GridCellNeighbour : ushort
  {
    Right,
    RightUp,
    Up,
    UpLeft,
    Left,
    LeftDown,
    Down,
    DownRight
  }

  public interface IGrid2
  {
    int Columns { get; }
    int Rows { get; }
    int TotalCells { get; }

    GridCellID GetCellID(int columnIndex, int rowIndex);
    GridCellID GetCellIDByDelta(GridCellID cellID, int columnIndexDelta, int rowIndexDelta);

    GridCellID GetNeighbourCellID(GridCellID cellID, GridCellNeighbour neighbour);
    GridCellID GetCellIDByDirectedDelta(GridCellID cellID, GridCellNeighbour neighbour, int indexDelta);

    void GetCellDelta(GridCellID from, GridCellID to, out int columnIndexDelta, out int rowIndexDelta);
    int ColumnIndex(GridCellID cellID);
    int RowIndex(GridCellID cellID);
  }

  public interface IGrid2Property<T>
  {
    T this[GridCellID cellID] { get; set; }
    T GetValueForCell(GridCellID cellID);
    void SetValueForCell(GridCellID cellID, T value);
  }
}

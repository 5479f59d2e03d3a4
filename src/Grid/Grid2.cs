/*
 * Defines the rectangular grid used by the grid algorithms: the neighbour directions, the IGrid2
 * contract, and Grid2, a value type that maps column and row indices to cell IDs and back. Every
 * neighbour or offset lookup goes through GetCellIDByDelta, which checks that the source cell lies
 * in the grid and that the target stays inside it. Coordinates are read back through
 * GridCellCoordinates using the column count.
 */
using Carbon.Core.Assertion;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Numerics.Q64;
using Log = Carbon.Core.Utility.Logging.Log;

namespace Carbon.Core.Grid
{
  /// <summary>
  /// Values run counter-clockwise from Right, in the same order as Grid2's delta table, which is
  /// indexed by this value. The compass names are aliases, not extra directions.
  /// </summary>
  public enum GridCellNeighbour : ushort
  {
    Right,
    RightUp,
    Up,
    UpLeft,
    Left,
    LeftDown,
    Down,
    DownRight,

    East = Right,
    NorthEast = RightUp,
    North = Up,
    NorthWest = UpLeft,
    West = Left,
    SouthWest = LeftDown,
    South = Down,
    SouthEast = DownRight
  }

  /// <summary>
  /// How a Grid2 treats its edges: a bounded grid has no cells past its first and last column and row.
  /// </summary>
  public enum Grid2Topology : byte
  {
    Bounded
  }

  public interface IGrid2
  {
    int Columns { get; }
    int Rows { get; }
    int TotalCells { get; }

    GridCellID GetCellID(int columnIndex, int rowIndex);
    GridCellID GetCellID(int cellIndex);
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

  /// <summary>
  /// A grid of Columns by Rows cells, numbered row-major from column 0 of row 0. Lookups off the grid
  /// give GridCellID.None. Cell centres sit TileSize apart in whole numbers.
  /// </summary>
  public struct Grid2 : IGrid2
  {
    private const int kTileSize = 2;

    /// <summary>
    /// The row index grows with Up: Up is (0, 1) and Down is (0, -1).
    /// </summary>
    private static readonly IntVector2[] sNeighbourDeltas =
    {
      new IntVector2(1, 0), new IntVector2(1, 1), new IntVector2(0, 1), new IntVector2(-1, 1),
      new IntVector2(-1, 0), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1)
    };

    private readonly ushort mColumns;
    private readonly ushort mRows;
    private readonly Grid2Topology mTopology;

    public Grid2(ushort columns, ushort rows, Grid2Topology topology)
    {
      mColumns = columns;
      mRows = rows;
      mTopology = topology;
    }

    public int Columns => mColumns;
    public int Rows => mRows;
    /// <summary>
    /// A grid with zero columns or zero rows has no cells, so every index fails ContainsCell.
    /// </summary>
    public int TotalCells => mColumns * mRows;
    public int ColumnCount => mColumns;
    public int RowCount => mRows;
    public int TileSize => kTileSize;
    public Grid2Topology Topology => mTopology;

    public GridCellID GetCellID(int columnIndex, int rowIndex)
    {
      if (columnIndex < 0 || rowIndex < 0 || columnIndex >= mColumns || rowIndex >= mRows)
        return GridCellID.None;

      return new GridCellID(columnIndex, rowIndex, mColumns);
    }

    /// <summary>
    /// Builds the ID through GridCellID.MakeCellIDFromIndex after casting the index to uint; this
    /// method itself does no bounds check.
    /// </summary>
    public GridCellID GetCellID(int cellIndex) => GridCellID.MakeCellIDFromIndex((uint)cellIndex, this);

    public GridCellID GetCellID(GridCellIterator iterator) => GetCellID(iterator.position.x, iterator.position.y);

    public GridCellID GetCellIDByDelta(GridCellID cellID, int columnIndexDelta, int rowIndexDelta)
    {
      // A source outside the grid gives None before any arithmetic, so a None input never turns
      // into a real cell.
      if (!ContainsCell(cellID))
        return GridCellID.None;

      return GetCellID(ColumnIndex(cellID) + columnIndexDelta, RowIndex(cellID) + rowIndexDelta);
    }

    public GridCellID GetNeighbourCellID(GridCellID cellID, GridCellNeighbour neighbour) =>
      GetCellIDByDirectedDelta(cellID, neighbour, 1);

    public GridCellID GetCellIDByDirectedDelta(GridCellID cellID, GridCellNeighbour neighbour, int indexDelta)
    {
      // The unit delta is scaled, so indexDelta 3 with UpLeft gives (-3, 3), and a negative
      // indexDelta walks the opposite way.
      var delta = NeighbourDelta(neighbour) * indexDelta;
      return GetCellIDByDelta(cellID, delta.x, delta.y);
    }

    public void GetCellDelta(GridCellID from, GridCellID to, out int columnIndexDelta, out int rowIndexDelta)
    {
      // Signed difference, to minus from: going from column 2 to column 5 gives +3.
      columnIndexDelta = ColumnIndex(to) - ColumnIndex(from);
      rowIndexDelta = RowIndex(to) - RowIndex(from);
    }

    public int ColumnIndex(GridCellID cellID) => GridCellCoordinates.ColumnIndex(cellID, mColumns);

    public int RowIndex(GridCellID cellID) => GridCellCoordinates.RowIndex(cellID, mColumns);

    public bool ContainsCell(GridCellID cellID) => cellID.IsValid && cellID.CellIndex < TotalCells;

    /// <summary>
    /// Does not call ContainsCell, so the caller must pass a cell of this grid.
    /// </summary>
    public bool CellOnAnyBoundary(GridCellID cellID)
    {
      int column = ColumnIndex(cellID);
      int row = RowIndex(cellID);
      return column == 0 || row == 0 || column == mColumns - 1 || row == mRows - 1;
    }

    /// <summary>
    /// Indexes the delta table by the enum value, so only the eight base values fall in range.
    /// </summary>
    internal static IntVector2 NeighbourDelta(GridCellNeighbour neighbour) => sNeighbourDeltas[(int)neighbour];

    /// <summary>
    /// With kTileSize 2, the centre on each axis is 2 times the index plus 1: column 3, row 1 gives
    /// (7, 3).
    /// </summary>
    public IntVector2 GetCellCenterFromCellID(GridCellID cellID) =>
      new IntVector2(ColumnIndex(cellID) * kTileSize + kTileSize / 2, RowIndex(cellID) * kTileSize + kTileSize / 2);
  }
}

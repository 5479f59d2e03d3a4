/*
 * Lays a Grid2 out in the plane: square cells of side CellSize, with the min corner of cell (0,0)
 * at Position. Cells are turned into rects and centres here, and points into cells.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid
{
    public struct GridRect
    {
        public readonly Vector2 Position;
        public readonly Real CellSize;
        public readonly Grid2 Grid;

        public GridRect(Vector2 position, Real cellSize, Grid2 grid)
        {
            Position = position;
            CellSize = cellSize;
            Grid = grid;
        }

        public int ColumnCount => Grid.ColumnCount;

        public int RowCount => Grid.RowCount;

        public static implicit operator Grid2(GridRect gridRect) => gridRect.Grid;

        public Rect CellRect(GridCellID cell) => BoundsOfCell(Grid.ColumnIndex(cell), Grid.RowIndex(cell), 0);

        /// <summary>
        /// The rect of the cell at column and row, grown by margin cells on every side.
        /// </summary>
        public Rect BoundsOfCell(int column, int row, int margin)
        {
            var corner = new Vector2(Position.X + CellSize * Real.FromInt(column - margin), Position.Y + CellSize * Real.FromInt(row - margin));
            var size = CellSize * Real.FromInt(1 + 2 * margin);
            return new Rect(corner: corner, width: size, height: size);
        }

        public Vector2 CenterOfCell(int column, int row) =>
            new Vector2(Position.X + CellSize * (Real.FromInt(column) + Real.Half), Position.Y + CellSize * (Real.FromInt(row) + Real.Half));

        /// <summary>
        /// The cell that holds the point, or the nearest edge cell for a point outside the grid.
        /// </summary>
        public GridCellID PointToCellClamp(Vector2 point)
        {
            int column = System.Math.Clamp(Real.IntValue((point.X - Position.X) / CellSize), 0, ColumnCount - 1);
            int row = System.Math.Clamp(Real.IntValue((point.Y - Position.Y) / CellSize), 0, RowCount - 1);
            return Grid.GetCellID(column, row);
        }

        public bool DoesOverlap(Circle circle) =>
            new Rect(corner: Position, width: CellSize * Real.FromInt(ColumnCount), height: CellSize * Real.FromInt(RowCount)).OverlapsCircle(circle);

        public override string ToString() => $"{ColumnCount}x{RowCount} cells of size {CellSize} from {Position}";
    }
}

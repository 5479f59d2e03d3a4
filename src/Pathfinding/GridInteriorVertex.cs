/*
 * A grid vertex named by the column and row of the cell it belongs to.
 */
namespace Carbon.Core.Pathfinding
{
    public struct GridInteriorVertex
    {
        public readonly int Column;
        public readonly int Row;

        public GridInteriorVertex(int column, int row)
        {
            Column = column;
            Row = row;
        }
    }
}

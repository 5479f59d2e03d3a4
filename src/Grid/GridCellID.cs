/*
 * Packs a cell's column and row into one uint ID that can serve as a lookup key, with the value
 * held by None kept for no cell. IDs are row-major and start one past None: with 4 columns and
 * None at 0, column 2 of row 1 becomes 0 + 1 + 1 * 4 + 2 = 7. GridCellCoordinates turns that back
 * into 6 % 4 = 2 and 6 / 4 = 1. Bad coordinates log an error and give None, and an out-of-range
 * index gives None without logging.
 */
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Logging;
using System;

namespace Carbon.Core.Grid
{
    // Wraps uint - something that can be used as a key e.g. in a LookupTable
    public struct GridCellID : IEquatable<GridCellID>
    {
        public static GridCellID None = new GridCellID(0u);
        public readonly uint IndexID;

        /// <summary>
        /// The grid supplies only its column count; the constructor below decides which coordinates
        /// are rejected.
        /// </summary>
        public static GridCellID MakeCellForGrid<TGrid2>(int columnIndex, int rowIndex, TGrid2 grid) where TGrid2 : IGrid2
        {
            return new GridCellID(columnIndex, rowIndex, grid.Columns);
        }

        public static GridCellID MakeCellIDFromIndex<TGrid2>(uint index, TGrid2 grid) where TGrid2 : IGrid2
        {
            // An index of cellCount or more lies outside the grid and maps to None; in a 3 by 2
            // grid, indices 0 to 5 are accepted and index 6 gives None.
            var cellCount = grid.Columns * grid.Rows;
            if (index >= cellCount)
                return GridCellID.None;

            return new GridCellID(index + 1); // GridCellID.None = index 0, & no error-checking for GridCellID.None 
        }

        public GridCellID(int columnIndex, int rowIndex, int numColumns)
        {
            // A negative coordinate, or a column at or past numColumns, is rejected; no row count
            // is passed in, so the row is checked only against zero.
            if (rowIndex < 0 || columnIndex < 0 || columnIndex >= numColumns)
            {
                this.IndexID = GridCellID.None.IndexID;

                // Log Error.
                string errorText = string.Format("Cell ({0},{1}) is invalid", columnIndex, rowIndex);
                Log.Error(errorText);
                return;
            }

            this.IndexID = GridCellID.None.IndexID + 1 + ((uint)rowIndex * (uint)numColumns) + (uint)columnIndex;
        }

        private GridCellID(uint indexID)
        {
            this.IndexID = indexID;
        }

        public bool IsValid => this != GridCellID.None;

        /// <summary>
        /// The 0-based row-major index of the cell in its grid; None gives IndexUtils.kInvalidIndex.
        /// </summary>
        public int CellIndex => IsValid ? (int)(IndexID - GridCellID.None.IndexID - 1) : IndexUtils.kInvalidIndex;

        public static bool operator ==(GridCellID one, GridCellID other)
        {
            return one.Equals(other);
        }

        public static bool operator !=(GridCellID one, GridCellID other)
        {
            return !one.Equals(other);
        }

        /// <summary>
        /// Marking these overloads obsolete as errors turns any comparison of a GridCellID with
        /// null or with a nullable GridCellID into a compile error, instead of a result that can
        /// never change.
        /// </summary>
        [Obsolete("The result of the expression is always 'false' since a value of type 'GridCellID' is never equal to 'null'", true)]
        public static bool operator ==(GridCellID one, GridCellID? other)
        {
            return one.Equals(other);
        }

        [Obsolete("The result of the expression is always 'true' since a value of type 'GridCellID' is never equal to 'null'", true)]
        public static bool operator !=(GridCellID one, GridCellID? other)
        {
            return !one.Equals(other);
        }

        [Obsolete("The result of the expression is always 'false' since a value of type 'GridCellID' is never equal to 'null'", true)]
        public static bool operator ==(GridCellID? one, GridCellID other)
        {
            return one.Equals(other);
        }

        [Obsolete("The result of the expression is always 'true' since a value of type 'GridCellID' is never equal to 'null'", true)]
        public static bool operator !=(GridCellID? one, GridCellID other)
        {
            return !one.Equals(other);
        }

        public bool Equals(GridCellID other)
        {
            return this.IndexID == other.IndexID;
        }

        public override bool Equals(object other)
        {
            return other is GridCellID && this.Equals((GridCellID)other);
        }

        private static bool WithinLimits(int index, int limit)
        {
            return (index < limit && index >= 0);
        }

        public override int GetHashCode()
        {
            return this.IndexID.GetHashCode();
        }

        /// <summary>
        /// One bit per neighbour, shifted by its GridCellNeighbour value. A diagonal contact mask
        /// holds the neighbours that the corner triangle at that corner touches: the two beside
        /// the corner and the one across it.
        /// </summary>
        public static class NeighbourShift
        {
            [Flags]
            public enum Mask : uint
            {
                Right = 1u << (int)GridCellNeighbour.Right,
                RightUp = 1u << (int)GridCellNeighbour.RightUp,
                Up = 1u << (int)GridCellNeighbour.Up,
                UpLeft = 1u << (int)GridCellNeighbour.UpLeft,
                Left = 1u << (int)GridCellNeighbour.Left,
                LeftDown = 1u << (int)GridCellNeighbour.LeftDown,
                Down = 1u << (int)GridCellNeighbour.Down,
                DownRight = 1u << (int)GridCellNeighbour.DownRight
            }

            [Flags]
            public enum DiagonalContactMask : uint
            {
                OpenMinMin = (uint)(Mask.Left | Mask.LeftDown | Mask.Down),
                OpenMaxMin = (uint)(Mask.Right | Mask.DownRight | Mask.Down),
                OpenMaxMax = (uint)(Mask.Right | Mask.RightUp | Mask.Up),
                OpenMinMax = (uint)(Mask.Left | Mask.UpLeft | Mask.Up),
                BlockedMinMin = OpenMinMin,
                BlockedMaxMin = OpenMaxMin,
                BlockedMaxMax = OpenMaxMax,
                BlockedMinMax = OpenMinMax,
                AllDiagonalContacts = OpenMinMin | OpenMaxMin | OpenMaxMax | OpenMinMax
            }
        }
    }

    public static class IndexUtils
    {
        public const int kInvalidIndex = -1;
    }
}

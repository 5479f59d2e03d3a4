// MapHelper, moved here from TriangleBoolPatch.cs, which stays out of the build.
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Math = Carbon.Core.Numerics.Q64.Math;

namespace Carbon.Core.Map
{
    public static class MapHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetBilinearInterpolationParameters(Vector2 mapPos, Real cellSize, int gridColumns, int gridRows, out int anchorCellX, out int anchorCellY, out Real localU, out Real localV)
        {
            mapPos /= cellSize;

            // Calculate cell indices
            int cellX = (int)Math.Floor(mapPos.X); // X component corresponds to columns
            int cellY = (int)Math.Floor(mapPos.Y); // Y component corresponds to rows

            // Wrap cell indices if they go out of bounds (horizontally and vertically)
            anchorCellX = ((cellX % (gridColumns)) + (gridColumns)) % (gridColumns) - 1;
            anchorCellY = ((cellY % (gridRows)) + (gridRows)) % (gridRows) - 1;

            // Calculate the local UV coordinates within the cell
            localU = mapPos.X - Real.FromInt(cellX); // U component is along the X-axis (columns)
            localV = 1-(mapPos.Y - Real.FromInt(cellY)); // V component is along the Y-axis (rows)
        }
    }
}

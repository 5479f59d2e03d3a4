/*
 * Converts a cell modification into the triangle shape the pathfinding uses. Each of the four
 * corner modifications maps to the open-corner triangle of the same corner name, so
 * BlockMinCorner becomes MinCornerOpen. BlockFullCell becomes AllBlocked, Neutral becomes
 * AllOpen, and any other value throws.
 */
namespace Carbon.Core.Pathfinding
{

    public static class GridCellModificationExtensions
    {
        public static GridCellTriangle ToGridCellTriangle(this GridCellModification modification) =>
            modification switch
            {
                GridCellModification.BlockMinCorner => GridCellTriangle.MinCornerOpen,
                GridCellModification.BlockMaxMinCorner => GridCellTriangle.MaxMinCornerOpen,
                GridCellModification.BlockMaxCorner => GridCellTriangle.MaxCornerOpen,
                GridCellModification.BlockMinMaxCorner => GridCellTriangle.MinMaxCornerOpen,

                GridCellModification.BlockFullCell => GridCellTriangle.AllBlocked,
                GridCellModification.Neutral => GridCellTriangle.AllOpen,
                _ => throw new System.Exception()
            };
    }

}

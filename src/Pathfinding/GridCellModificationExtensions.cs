/*
 * Converts a cell modification into the triangle shape the pathfinding uses. Each of the four
 * corner modifications maps to the open-corner triangle of the same corner name, so
 * MinCornerBlocked becomes MinCornerOpen. FullyBlocked becomes AllBlocked, FullyOpen becomes
 * AllOpen, and any other value throws.
 */
namespace Carbon.Core.Pathfinding
{

    public static class GridCellModificationExtensions
    {
        public static GridCellTriangle ToGridCellTriangle(this GridCellModification modification) =>
            modification switch
            {
                GridCellModification.MinCornerBlocked => GridCellTriangle.MinCornerOpen,
                GridCellModification.MaxMinCornerBlocked => GridCellTriangle.MaxMinCornerOpen,
                GridCellModification.MaxCornerBlocked => GridCellTriangle.MaxCornerOpen,
                GridCellModification.MinMaxCornerBlocked => GridCellTriangle.MinMaxCornerOpen,

                GridCellModification.FullyBlocked => GridCellTriangle.AllBlocked,
                GridCellModification.FullyOpen => GridCellTriangle.AllOpen,
                _ => throw new System.Exception()
            };
    }

}

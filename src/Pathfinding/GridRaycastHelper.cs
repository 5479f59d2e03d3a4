using System.Runtime.CompilerServices;
using Carbon.Core.Algorithms;
using Carbon.Core.Grid;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
	public static class GridRaycastHelper
	{
        /// <summary>
        /// Determines whether a ray that connects solid cells of intersection size 0 is blocked
        /// going towards the destination without checking for size of any obstacle.
        ///
        /// What this means is that an agent's orthogonal size is always assumed to be zero.
        /// </summary>
        /// <param name="from">Source point where the ray from and where we should begin checking for</param>
        /// <param name="to">Target point to determine if within or blocked by an obstacle</param>
        /// <param name="blockingCell">Closest blocking cell to the source</param>
        /// <returns>True if the node is blocked, otherwise false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RaycastWithThinLine(Vector2 from, Vector2 to,
            GridRect gridRect, GridConnectivity gridConnectivity, out GridCellID blockingCell) {
            var blocked = false;
            blockingCell = GridCellID.Invalid;
            var segment = new Segment2(from, to);
            var rayIterator = new SegmentCellIterator(segment, gridRect);
            while (rayIterator.MoveNext()) {
                if (gridConnectivity.RaycastBlockedAtCellHelper(gridRect, rayIterator, segment)) {
                    blocked = true;
                    blockingCell = rayIterator.Cell;
                    break;
                }
            }
            return blocked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GridCellID FindLastValidCellAlongLine<TPredicate>(Vector2 source, Vector2 destination, GridRect gridRect, GridConnectivity gridConnectivity,
            TPredicate validCellPredicate) where TPredicate : IPredicate<GridCellID> {
            var result = GridCellID.Invalid;
            var segment = new Segment2(source, destination);
            var rayCellEnumerator = new SegmentCellIterator(segment, gridRect);
            while (rayCellEnumerator.MoveNext()) {
                if (!validCellPredicate.Include(rayCellEnumerator.Cell) ||
                   gridConnectivity.RaycastBlockedAtCellHelper(gridRect, rayCellEnumerator, segment)) {
                    break;
                }
                result = rayCellEnumerator.Cell;
            }
            return result;
        }
    }
}

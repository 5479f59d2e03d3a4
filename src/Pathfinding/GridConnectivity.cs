/*
 * The blocked-cell data of a grid: one GridCellTriangle per cell, AllOpen where none was set. The
 * fill rules and the grid layer read cells through it.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
	public partial class GridConnectivity : IGrid2Property<GridCellTriangle>
	{
		/// <summary>
		/// Sparse storage whose default is AllOpen, so a cell that was never set reads as fully
		/// open rather than blocked; every read and write in this class goes through it.
		/// </summary>
		private Grid2SparseProperty<GridCellTriangle> mConnectivityInfo = new Grid2SparseProperty<GridCellTriangle>(GridCellTriangle.AllOpen);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GridCellTriangle GetTriangle(GridCellID cell) {
			return GetValueForCell(cell);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsFullyBlocked(GridCellID cell) {
			// Only the AllBlocked triangle counts here, so a partly blocked cell is neither fully
			// blocked nor, by IsFullyConnected, fully connected.
			return GetValueForCell(cell).TriangleID == GridCellTriangle.GridTriangleID.AllBlocked;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsFullyConnected(GridCellID cell) {
			return GetValueForCell(cell).TriangleID == GridCellTriangle.GridTriangleID.AllOpen;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool CellBlocksCircle(GridCellID cell, GridRect owningGridRect, Circle circle) {
			// The cell's own triangle does the geometry test; it receives the cell and its owning
			// rect along with the circle.
			return GetValueForCell(cell).CircleBlocked(cell, owningGridRect, circle);
		}

		#region Grid2Property Implementation
		/// <summary>
		/// Indexer form of GetValueForCell and SetValueForCell, as required by IGrid2Property.
		/// </summary>
		public GridCellTriangle this[GridCellID cellID] {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return GetValueForCell(cellID); }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { SetValueForCell(cellID, value); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GridCellTriangle GetValueForCell(GridCellID cellID) {
			return mConnectivityInfo.GetValueForCell(cellID);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetValueForCell(GridCellID cellID, GridCellTriangle value) {
			mConnectivityInfo.SetValueForCell(cellID, value);
		}
		#endregion
    }
}

/*
 * Grid layer that records, per cell, which Entity<TEntity> occupies it, through a sparse property
 * whose default value marks an unoccupied cell, so only occupied cells take storage.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Core.Grid
{
	public sealed class EntityOccupancyGridLayer< TEntity > : IGridLayer
		where TEntity : EntityType
	{
		private Grid2SparseProperty< Entity< TEntity > > mGrid2EntityOccupants = new Grid2SparseProperty< Entity< TEntity > >( default );

		public Grid2SparseProperty< Entity< TEntity > > Grid2EntityOccupants
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return mGrid2EntityOccupants; }
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			private set { mGrid2EntityOccupants = value; }
		}
	}
}

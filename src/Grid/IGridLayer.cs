/*
 * Marks a class that holds per-cell data over a grid.
 */
namespace Carbon.Core.Grid
{
	public interface IGridLayer
	{
	}
}

/*
 * Flood-fills a 2D grid from one start cell with a stack-driven depth-first walk, and writes every
 * reached cell into the caller's scratch pad. FloodFill admits a cell only if it is a real cell of
 * the grid, has not been touched yet and passes the predicate. It then pops each admitted cell and
 * looks at its four or eight neighbours. GridTriangleFloodFill instead asks a fill rule for an
 * eight-bit contact mask per cell, and only steps into a neighbour whose mask points back toward
 * the cell it came from. Both keep all their state in the scratch pad, so it must be cleared
 * between runs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Assertion;
using Carbon.Core.Collections;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Algorithms
{
  public static partial class GridAlgorithms
  {
    public enum FloodFillMode
    {
      OrthogonalOnly,
      IncludeDiagonal
    }

    /// <summary>
    /// Holds all state of one FloodFill run. FloodFill neither clears nor checks it before
    /// starting, so anything left from an earlier run carries into the next one unless Clear is
    /// called.
    /// </summary>
    public sealed class FloodFillScratchPad
    {
      /// <summary>
      /// Cells are added here before the predicate runs, so a cell the predicate rejects is still
      /// recorded and is not offered to the predicate again while its Add here fails.
      /// </summary>
      public SELRENEXHashSet<GridCellID> TouchedCells;

      /// <summary>
      /// Output list, in the order cells were popped from the stack, which is depth-first visit
      /// order rather than discovery order.
      /// </summary>
      public Collection<GridCellID> FloodedCells;

      /// <summary>
      /// Cells that were accepted but not yet expanded; because this is a stack, the neighbour
      /// discovered last is expanded first.
      /// </summary>
      public Stack<GridCellID> DiscoveredCells;

      public void Clear()
      {
        TouchedCells.Clear();
        FloodedCells.Clear();
        DiscoveredCells.Clear();
      }

      public bool IsClear() => TouchedCells.IsEmpty() && FloodedCells.IsEmpty() && DiscoveredCells.Count == 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void FloodFill<TGrid, TPredicate>(
      GridCellID firstCell,
      TGrid grid,
      TPredicate fillPredicate,
      FloodFillScratchPad fillScratchPad,
      FloodFillMode mode = FloodFillMode.OrthogonalOnly)
      where TGrid : IGrid2
      where TPredicate : IPredicate<GridCellID>
    {
      // The start cell goes through the same checks as any neighbour, so an invalid start, or one
      // the predicate rejects, leaves FloodedCells unchanged.
      DiscoverIfNeeded(firstCell, grid, fillPredicate, fillScratchPad);
      while (fillScratchPad.DiscoveredCells.Count > 0)
      {
        GridCellID cellID = fillScratchPad.DiscoveredCells.Pop();
        fillScratchPad.FloodedCells.Add(cellID);
        if (mode == FloodFillMode.OrthogonalOnly)
        {
          // Down is pushed last, so it is popped next; from a centre cell whose four neighbours
          // all pass, the walk therefore continues downward first.
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.Up), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.Left), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.Right), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.Down), grid, fillPredicate, fillScratchPad);
        }
        else if (mode == FloodFillMode.IncludeDiagonal)
        {
          // When the grid returns an invalid ID for a neighbour off its edge, DiscoverIfNeeded
          // drops it, so corner and edge cells need no special handling here.
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.Up), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.UpLeft), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.Left), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.LeftDown), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.Right), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.RightUp), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.Down), grid, fillPredicate, fillScratchPad);
          DiscoverIfNeeded(grid.GetNeighbourCellID(cellID, GridCellNeighbour.DownRight), grid, fillPredicate, fillScratchPad);
        }
      }
    }

    /// <summary>
    /// Runs the cheap structural checks before the predicate: the cell must be valid, must equal
    /// the grid's own ID at its index, and its Add to TouchedCells must succeed. Only then is the
    /// predicate called, and a passing cell is pushed for expansion.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void DiscoverIfNeeded(
      GridCellID cell,
      IGrid2 grid,
      IPredicate<GridCellID> predicate,
      FloodFillScratchPad fillScratchPad)
    {
      // The bounds assertion is skipped for the invalid-index marker, which the next check rejects
      // anyway; like any Debug.Assert, it runs only in DEBUG builds.
      if (cell.CellIndex != IndexUtils.kInvalidIndex)
        Debug.Assert(cell.CellIndex < grid.TotalCells);
      // Comparing with grid.GetCellID(index) rejects an ID whose index is in range but that the
      // grid would build differently, so only the grid's own IDs enter the fill.
      if (!cell.IsValid || grid.GetCellID(cell.CellIndex) != cell)
        return;
      if (!fillScratchPad.TouchedCells.Add(cell))
        return;
      if (!predicate.Invoke(cell))
        return;
      fillScratchPad.DiscoveredCells.Push(cell);
    }

    public struct TriangleFloodFillIteration
    {
      /// <summary>
      /// 255 sets all eight low bits, one per neighbour direction; masking with it keeps a contact
      /// value within those bits.
      /// </summary>
      public const uint kAllDirectionsFlag = 255;
      public readonly GridCellID Cell;
      /// <summary>
      /// Bit i asks the loop to explore TriangleFloodFillNeighbourNeighbourOffsets[i].
      /// </summary>
      public readonly uint NeighboursToExplore;

      public TriangleFloodFillIteration(GridCellID cell, uint neighboursToExplore)
      {
        Cell = cell;
        NeighboursToExplore = neighboursToExplore;
      }
    }

    /// <summary>
    /// Unlike FloodFill, a cell is closed only when it is popped, not when it is pushed, so the
    /// same cell can be pushed several times. The first copy popped is expanded with its mask, and
    /// later copies are skipped along with their masks.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void GridTriangleFloodFill<TGrid, TGridFillRule>(GridCellID startingCell, TGrid grid, TGridFillRule fillRule, GridTriangleFloodFillScratchpad scratchpad)
      where TGrid : IGrid2
      where TGridFillRule : IGridFillRule
    {
      // Calls to AssertIsClear are compiled out in builds without DEBUG, because the method is
      // marked Conditional.
      scratchpad.AssertIsClear();
      // Passing 255 as the direction lets any nonzero contact mask admit the start, and passing 0
      // as the reverse keeps its whole mask. A start with no contact bits, or one failing
      // CellFilter, floods nothing.
      if (!TryDiscover(startingCell, grid, scratchpad, fillRule, iterationDirectionOriginalGridCell: TriangleFloodFillIteration.kAllDirectionsFlag, iterationReversedDirectionOriginalGridCell: 0U, out uint neighboursToExplore))
        return;
      while (scratchpad.Iterator.Count != 0)
      {
        GridAlgorithms.TriangleFloodFillIteration floodFillStep = scratchpad.Iterator.Pop();
        if (!scratchpad.ClosedCells.Add(floodFillStep.Cell))
          continue;
        scratchpad.FloodedCells.Add(floodFillStep.Cell);
        // Each bit i is paired with bit (i+4) mod 8 as the way back: exploring offset 0 passes 16,
        // and exploring offset 4 passes 1. For example, a popped mask of 0b0000_0001 explores
        // offset 0. A neighbour with contact 0b0001_0011 has the 16 bit, so it is pushed with mask
        // 0b0000_0011, with the 16 bit removed so it does not turn straight back.
        if (((int) floodFillStep.NeighboursToExplore & 1) != 0)
          TryDiscover(GridAlgorithms.TriangleFloodFillNeighbourNeighbourOffsets[0].Process(floodFillStep.Cell, grid), grid, scratchpad, fillRule, 16U, 16U, out _);
        if (((int) floodFillStep.NeighboursToExplore & 2) != 0)
          TryDiscover(GridAlgorithms.TriangleFloodFillNeighbourNeighbourOffsets[1].Process(floodFillStep.Cell, grid), grid, scratchpad, fillRule, 32U, 32U, out _);
        if (((int) floodFillStep.NeighboursToExplore & 4) != 0)
          TryDiscover(GridAlgorithms.TriangleFloodFillNeighbourNeighbourOffsets[2].Process(floodFillStep.Cell, grid), grid, scratchpad, fillRule, 64U, 64U, out _);
        if (((int) floodFillStep.NeighboursToExplore & 8) != 0)
          TryDiscover(GridAlgorithms.TriangleFloodFillNeighbourNeighbourOffsets[3].Process(floodFillStep.Cell, grid), grid, scratchpad, fillRule, 128U, 128U, out _);
        if (((int) floodFillStep.NeighboursToExplore & 16) != 0)
          TryDiscover(GridAlgorithms.TriangleFloodFillNeighbourNeighbourOffsets[4].Process(floodFillStep.Cell, grid), grid, scratchpad, fillRule, 1U, 1U, out _);
        if (((int) floodFillStep.NeighboursToExplore & 32) != 0)
          TryDiscover(GridAlgorithms.TriangleFloodFillNeighbourNeighbourOffsets[5].Process(floodFillStep.Cell, grid), grid, scratchpad, fillRule, 2U, 2U, out _);
        if (((int) floodFillStep.NeighboursToExplore & 64) != 0)
          TryDiscover(GridAlgorithms.TriangleFloodFillNeighbourNeighbourOffsets[6].Process(floodFillStep.Cell, grid), grid, scratchpad, fillRule, 4U, 4U, out _);
        if (((int) floodFillStep.NeighboursToExplore & 128) != 0)
          TryDiscover(GridAlgorithms.TriangleFloodFillNeighbourNeighbourOffsets[7].Process(floodFillStep.Cell, grid), grid, scratchpad, fillRule, 8U, 8U, out _);
      }
    }

    /// <summary>
    /// Rejects a missing, already closed, out-of-range, non-matching or filtered cell. Otherwise it
    /// pushes the cell only if its contact mask shares a bit with the direction argument, and the
    /// pushed mask is the contact minus the reverse bits, kept within the low eight bits.
    /// </summary>
    private static bool TryDiscover<TGrid, TGridFillRule>(
      GridCellID? cell,
      TGrid grid,
      GridTriangleFloodFillScratchpad scratchpad,
      TGridFillRule fillRule,
      uint iterationDirectionOriginalGridCell,
      uint iterationReversedDirectionOriginalGridCell,
      out uint neighboursToExplore)
      where TGrid : IGrid2
      where TGridFillRule : IGridFillRule
    {
      neighboursToExplore = 0U;
      // The index bound is tested before GetCellID, so the grid lookup is never asked for an index
      // at or past TotalCells.
      if (!cell.HasValue
      || scratchpad.ClosedCells.Contains(cell.Value)
      || cell.Value.CellIndex >= grid.TotalCells
      || grid.GetCellID(cell.Value.CellIndex) != cell.Value
      || !fillRule.CellFilter(cell.Value))
      {
        return false;
      }

      // The fill rule's mask is read once and serves both the admission test and the mask that is
      // pushed.
      uint contact = fillRule.NeighbourContactFlag(cell.Value);
      bool contactWithOriginalGridCell = (contact & iterationDirectionOriginalGridCell) != 0U;
      if (contactWithOriginalGridCell)
      {
        scratchpad.Iterator.Push(new GridAlgorithms.TriangleFloodFillIteration(cell.Value, contact & ~iterationReversedDirectionOriginalGridCell & TriangleFloodFillIteration.kAllDirectionsFlag));
      }
      return contactWithOriginalGridCell;
    }
  }

  /// <summary>
  /// Reusable state for GridTriangleFloodFill: the work stack, the closed set and the output list.
  /// Call Clear between runs, because the fill asserts that all three are empty.
  /// </summary>
  public class GridTriangleFloodFillScratchpad
  {
    /// <summary>
    /// Entries may repeat a cell; the fill drops a repeat once ClosedCells already holds that cell.
    /// </summary>
    public readonly Stack<GridAlgorithms.TriangleFloodFillIteration> Iterator = new Stack<GridAlgorithms.TriangleFloodFillIteration>();

    public readonly SELRENEXHashSet<GridCellID> ClosedCells;

    public readonly Collection<GridCellID> FloodedCells;

    /// <summary>
    /// Sizes ClosedCells and FloodedCells up front, while the stack starts at its default capacity.
    /// </summary>
    public GridTriangleFloodFillScratchpad(uint expectedCapacity)
    {
      ClosedCells = new SELRENEXHashSet<GridCellID>((int)expectedCapacity);
      FloodedCells = new Collection<GridCellID>((int)expectedCapacity);
    }

    public void Clear()
    {
      Iterator.Clear();
      ClosedCells.Clear();
      FloodedCells.Clear();
    }

    /// <summary>
    /// Conditional("DEBUG") removes every call to this method, including the one at the start of
    /// the fill, from builds without DEBUG defined.
    /// </summary>
    [Conditional("DEBUG")]
    public void AssertIsClear()
    {
      if (Iterator.Count > 0 || !ClosedCells.IsEmpty() || !FloodedCells.IsEmpty())
        Asserts.Fail("Scratchpad must be cleared before starting new iteration of Grid Triangle Flood Fill Algorithm.");
    }
  }
}

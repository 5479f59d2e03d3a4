/*
 * Checks that a composite cell filter keeps a cell only when each filter in it keeps that cell,
 * using same-component and same-tier filters anchored at cell (0,0) of a one-row grid.
 */
using Carbon.Core.Grid;
using Xunit;

namespace Carbon.Core.Tests.Grid
{
    public class CellFilterTests
    {
        [Fact]
        public void CompositeFilterKeepsCellsThatEveryFilterKeeps()
        {
            var grid = new Grid2(3, 1, Grid2Topology.Bounded);
            var components = new Grid2SparseProperty<ushort>(0);
            var tiers = new Grid2SparseProperty<ushort>(0);
            components[grid.GetCellID(0, 0)] = 7;
            components[grid.GetCellID(1, 0)] = 7;
            // Only (1,0) gets tier 2, so it shares the component of (0,0) but not its default tier
            // of 0.
            tiers[grid.GetCellID(1, 0)] = 2;

            var sameComponent = new SameComponentCellFilter(grid.GetCellID(0, 0), components);
            var filter = CompositeCellFilter.Create(sameComponent, new SameTierHeightCellFilter(grid.GetCellID(0, 0), tiers));
            Assert.True(filter.Filter(grid.GetCellID(0, 0)));
            Assert.False(filter.Filter(grid.GetCellID(1, 0)));
            // (2,0) keeps the default component 0, which differs from 7.
            Assert.False(filter.Filter(grid.GetCellID(2, 0)));
            Assert.True(CompositeCellFilter.Create(sameComponent, sameComponent, new SameTierHeightCellFilter(2, tiers)).Filter(grid.GetCellID(1, 0)));
        }
    }
}

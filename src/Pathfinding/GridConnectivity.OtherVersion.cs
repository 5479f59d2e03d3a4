/*
 * Left out of the build: these members are written against another version of the grid (cells with
 * Orientation, Vertex and Grid, triangle IDs Solid, Open, NorthTriangle..., AABB, Ray2, and a
 * SegmentCellIterator with Cell and Intersection). Nothing in the build calls them.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
	public partial class GridConnectivity
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool CellBlocksPosition(GridCellID cell, GridRect owningGridRect, Vector2 position) {
			// The position is made relative to the cell's Vertex and rotated back by the cell's
			// Orientation, then used as an index into the cell's connectivity to pick the triangle
			// ID that contains it.
			var triangleID = this[cell][cell.Orientation.InverseRotate(position - cell.Vertex)];
			// A Solid triangle blocks wherever it is. An Open triangle blocks only when the
			// position lies outside owningGridRect, so positions beyond the rect count as blocked.
			// Every other triangle ID gives false here.
			return triangleID == GridCellTriangle.GridTriangleID.Solid ||
			       // occupant is too close to the boundary and this cell is a boundary
			       (triangleID == GridCellTriangle.GridTriangleID.Open && !owningGridRect.ContainsPosition(position));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool CellBlocksCircle(GridCellID cell, GridRect owningGridRect, Circle circle) {
			// The triangle is chosen by the circle's centre with the same local transform as
			// CellBlocksPosition, so only the part of the cell under the centre decides which
			// shape is tested.
			var triangleID = this[cell][cell.Orientation.InverseRotate(circle.Position - cell.Vertex)];
			if (triangleID == GridCellTriangle.GridTriangleID.Open) {
				// For an Open triangle a circle that is not fully inside owningGridRect blocks
				// outright; otherwise it is tested against the triangle spanned by the north-east
				// and south-east offsets and the vertex.
				return owningGridRect.ContainsCircle(circle) ? circle.IntersectsTriangle(
					cell.Orientation.OffsetNorthEast(cell.Vertex), 
					cell.Orientation.OffsetSouthEast(cell.Vertex), 
					cell.Vertex
				) : true;
			}
			// Each half-cell triangle ID maps to the triangle between two corner offsets and the
			// vertex, and each corner ID to IntersectsRoundedCorner with the named corner, two
			// side offsets and the centre offset. Solid uses the same triangle as EastTriangle.
			// IDs not listed fall to the default arm and never block.
			return triangleID switch {
				GridCellTriangle.GridTriangleID.Solid => circle.IntersectsTriangle(
                    cell.Orientation.OffsetNorthEast(cell.Vertex), 
                    cell.Orientation.OffsetSouthEast(cell.Vertex), 
                    cell.Vertex
				),
                GridCellTriangle.GridTriangleID.NorthTriangle => circle.IntersectsTriangle(
                    cell.Orientation.OffsetNorthWest(cell.Vertex),
                    cell.Orientation.OffsetNorthEast(cell.Vertex),
                    cell.Vertex
				),
                GridCellTriangle.GridTriangleID.EastTriangle => circle.IntersectsTriangle(
                    cell.Orientation.OffsetNorthEast(cell.Vertex),
                    cell.Orientation.OffsetSouthEast(cell.Vertex),
                    cell.Vertex
				),
                GridCellTriangle.GridTriangleID.SouthTriangle => circle.IntersectsTriangle(
                    cell.Orientation.OffsetSouthEast(cell.Vertex),
                    cell.Orientation.OffsetSouthWest(cell.Vertex),
                    cell.Vertex
				),
                GridCellTriangle.GridTriangleID.WestTriangle => circle.IntersectsTriangle(
                    cell.Orientation.OffsetSouthWest(cell.Vertex),
                    cell.Orientation.OffsetNorthWest(cell.Vertex),
                    cell.Vertex
				),
                GridCellTriangle.GridTriangleID.NorthEastCorner => circle.IntersectsRoundedCorner(
                    cell.Orientation.OffsetNorthEast(cell.Vertex),
					cell.Orientation.OffsetSouth(cell.Vertex),
					cell.Orientation.OffsetCenter(cell.Vertex),
					cell.Orientation.OffsetEast(cell.Vertex)
				),
                GridCellTriangle.GridTriangleID.SouthEastCorner => circle.IntersectsRoundedCorner(
                    cell.Orientation.OffsetSouthEast(cell.Vertex),
					cell.Orientation.OffsetWest(cell.Vertex),
					cell.Orientation.OffsetCenter(cell.Vertex),
					cell.Orientation.OffsetSouth(cell.Vertex)
				),
                GridCellTriangle.GridTriangleID.SouthWestCorner => circle.IntersectsRoundedCorner(
                    cell.Orientation.OffsetSouthWest(cell.Vertex),
					cell.Orientation.OffsetNorth(cell.Vertex),
					cell.Orientation.OffsetCenter(cell.Vertex),
					cell.Orientation.OffsetWest(cell.Vertex)
				),
                GridCellTriangle.GridTriangleID.NorthWestCorner => circle.IntersectsRoundedCorner(
                    cell.Orientation.OffsetNorthWest(cell.Vertex),
					cell.Orientation.OffsetEast(cell.Vertex),
					cell.Orientation.OffsetCenter(cell.Vertex),
					cell.Orientation.OffsetNorth(cell.Vertex)
				),
				_ => false
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        public bool RaycastBlockedAtCellHelper(GridRect owningGridRect, SegmentCellIterator rayIterator, Segment2 raycastSegment) {
	        // The cell's extents are taken as a box of side one centred on its Vertex, spanning
	        // Vertex − ½ to Vertex + ½ on both axes.
	        var halfSize = Real.Half;
	        var innerVertex = rayIterator.Cell.Vertex;
	        var innerCellExtents = new AABB(innerVertex - halfSize, innerVertex + halfSize);
	        bool isBlocked;
	        if (rayIterator.HasIntersection) {
		        var intersection = rayIterator.Intersection;
		        // With an intersection, the point is moved along the X basis line of the
		        // iterator's orientation. If that lands outside the cell box, a ray from the
		        // segment's arm is cast into the box and its nearest hit is used, so the position
		        // tested always comes from inside or on the box.
		        var nearestGridEdge = rayIterator.Orientation.Orientation.BasisX;
		        var exactInnerEdge = new Real(new SegmentShortestConnection2D(intersection,
                    intersection + nearestGridEdge.DirectionVector).Ignore());
		        var innerPoint = nearestGridEdge.At(exactInnerEdge);
		        if (innerPoint.X < innerCellExtents.Min.X || innerPoint.X > innerCellExtents.Max.X || innerPoint.Y < innerCellExtents.Min.Y || innerPoint.Y > innerCellExtents.Max.Y) {
			        innerPoint = new Ray2(new Vector2(raycastSegment.OuterSegment.Arm1), Orientation2.Go0 + Angle.Deg90).HitAABB(innerCellExtents).First.MinDistanceT.HitPoint;
		        }
		        isBlocked = CellBlocksPosition(rayIterator.Cell, owningGridRect, innerPoint);
	        }
	        else if (raycastSegment.Includes(innerCellExtents.Max)) {
		        isBlocked = CellBlocksPosition(rayIterator.Cell, owningGridRect, innerCellExtents.Max);
	        }
	        else if (raycastSegment.Includes(innerCellExtents.Min)) {
		        isBlocked = CellBlocksPosition(rayIterator.Cell, owningGridRect, innerCellExtents.Min);
	        } else {
		        isBlocked = CellBlocksCircle(rayIterator.Cell, owningGridRect,
			        new Circle(innerVertex, Real.One));
	        }
	        return isBlocked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint GetBlockedNeighbourContactFlagForCell(GridCellID cell) {
	        // Each of the eight neighbours owns one bit: NW 1, N 2, NE 4, W 8, E 16, SW 32, S 64,
	        // SE 128. Each bit is added at most once, so the flag stays in 0..255. Example: only N
	        // and E blocked gives 2 + 16 = 18.
	        var flag = 0u;
			var northwestID = cell.Orientation.OffsetNorthWest(cell.Vertex);
            var northID = cell.Orientation.OffsetNorth(cell.Vertex);
            var northeastID = cell.Orientation.OffsetNorthEast(cell.Vertex);
            var westID = cell.Orientation.OffsetWest(cell.Vertex);
            var eastID = cell.Orientation.OffsetEast(cell.Vertex);
            var southwestID = cell.Orientation.OffsetSouthWest(cell.Vertex);
            var southID = cell.Orientation.OffsetSouth(cell.Vertex);
            var southeastID = cell.Orientation.OffsetSouthEast(cell.Vertex);
            // Neighbours outside cell.Grid count as blocked, because CellIsBlockedBoundary returns
            // true for them, so cells on the grid edge always have the bits of their missing
            // neighbours set.
            if (CellIsBlockedBoundary(northwestID, cell.Grid)) {
	            flag += 1;
            }

            if (CellIsBlockedBoundary(northID, cell.Grid)) {
	            flag += 2;
            }

            if (CellIsBlockedBoundary(northeastID, cell.Grid)) {
	            flag += 4;
            }

            if (CellIsBlockedBoundary(westID, cell.Grid)) {
	            flag += 8;
            }

            if (CellIsBlockedBoundary(eastID, cell.Grid)) {
	            flag += 16;
            }

            if (CellIsBlockedBoundary(southwestID, cell.Grid)) {
	            flag += 32;
            }

            if (CellIsBlockedBoundary(southID, cell.Grid)) {
	            flag += 64;
            }

            if (CellIsBlockedBoundary(southeastID, cell.Grid)) {
	            flag += 128;
            }
			
            return flag;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public uint GetOpenNeighbourContactFlagForCell(GridCellID cell) {
	        // Same bit layout as GetBlockedNeighbourContactFlagForCell. Here a neighbour outside
	        // the grid adds nothing, since CellIsOpenBoundary returns false for it.
	        var flag = 0u;
			var northwestID = cell.Orientation.OffsetNorthWest(cell.Vertex);
            var northID = cell.Orientation.OffsetNorth(cell.Vertex);
            var northeastID = cell.Orientation.OffsetNorthEast(cell.Vertex);
            var westID = cell.Orientation.OffsetWest(cell.Vertex);
            var eastID = cell.Orientation.OffsetEast(cell.Vertex);
            var southwestID = cell.Orientation.OffsetSouthWest(cell.Vertex);
            var southID = cell.Orientation.OffsetSouth(cell.Vertex);
            var southeastID = cell.Orientation.OffsetSouthEast(cell.Vertex);
            if (CellIsOpenBoundary(northwestID, cell.Grid)) {
	            flag += 1;
            }

            if (CellIsOpenBoundary(northID, cell.Grid)) {
	            flag += 2;
            }

            if (CellIsOpenBoundary(northeastID, cell.Grid)) {
	            flag += 4;
            }

            if (CellIsOpenBoundary(westID, cell.Grid)) {
	            flag += 8;
            }

            if (CellIsOpenBoundary(eastID, cell.Grid)) {
	            flag += 16;
            }

            if (CellIsOpenBoundary(southwestID, cell.Grid)) {
	            flag += 32;
            }

            if (CellIsOpenBoundary(southID, cell.Grid)) {
	            flag += 64;
            }

            if (CellIsOpenBoundary(southeastID, cell.Grid)) {
	            flag += 128;
            }
			
            return flag;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool CellIsOpenBoundary(GridCellID cell, Grid2 grid) {
			// A cell outside the grid is never open, while CellIsBlockedBoundary treats the same
			// case as blocked; the two methods are deliberately asymmetric at the grid edge.
			if (!grid.ContainsCell(cell)) {
				return false;
			}

			var connectivity = this[cell];
			// Only a cell whose whole connectivity equals CompletelyOpen counts. A partly open
			// cell, with any solid triangle, gives false.
			return connectivity == GridCellTriangle.CompletelyOpen;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool CellIsBlockedBoundary(GridCellID cell, Grid2 grid) {
			if (!grid.ContainsCell(cell)) {
				return true;
			}

			var connectivity = this[cell];
			// Likewise only CompletelySolid counts as blocked, so mixed cells are neither open nor
			// blocked boundaries.
			return connectivity == GridCellTriangle.CompletelySolid;
		}
	}
}

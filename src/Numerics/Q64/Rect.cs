/*
 * Models an axis-aligned rectangle in fixed-point coordinates, stored as min and max corners. Both
 * constructors end in the two-corner one, which sorts the corners per axis, so mMin is never above
 * mMax on either axis. Extra corners, edges, size and centre are worked out from those two fields
 * on each access. The line and segment tests project the four corners onto a direction and take
 * the largest or smallest value. Normalize and TransformNormalized map points between world space
 * and the rectangle's unit square.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
	public struct Rect : IRect, System.IEquatable<Rect>
	{
		readonly Vector2 mMin;
		readonly Vector2 mMax;

		/// <summary>
		/// Spans (0,0) to (1,1), the square that Normalize maps into.
		/// </summary>
		public static Rect UnitRect = new Rect(corner: Vector2.Zero, width: Real.One, height: Real.One);

		public Vector2 MinCorner
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Vector2(
					   x: mMin.X
					 , y: mMin.Y
				);
			}
		}

		public Vector2 MaxCorner
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Vector2(
					   x: mMax.X
					 , y: mMax.Y
				);
			}
		}

		/// <summary>
		/// Min X with max Y; given the Bottom/Top naming below, this is the top-left corner, and
		/// MaxMinCorner is the bottom-right one.
		/// </summary>
		public Vector2 MinMaxCorner
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Vector2(
					   x: mMin.X
					 , y: mMax.Y
				);
			}
		}

		public Vector2 MaxMinCorner
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Vector2(
					   x: mMax.X
					 , y: mMin.Y
				);
			}
		}

		/// <summary>
		/// Real division floors, so an odd raw sum rounds the centre toward negative infinity by
		/// one epsilon.
		/// </summary>
		public Vector2 Center
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Vector2(
					   x: (mMin.X + mMax.X) / Real.Two
					 , y: (mMin.Y + mMax.Y) / Real.Two
				);
			}
		}

		/// <summary>
		/// The four boundaries chain head to tail, bottom, right, top, left, so each starts where
		/// the previous one ended; this goes counter-clockwise when y grows upward.
		/// </summary>
		public Segment2 BottomBoundary
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Segment2(
					   from: mMin
					 , to: new Vector2(
						 x: mMax.X
						, y: mMin.Y
					 )
				);
			}
		}

		public Segment2 RightBoundary
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Segment2(
					   from: new Vector2(
						 x: mMax.X
						, y: mMin.Y
					 )
					 , to: mMax
				);
			}
		}

		public Segment2 TopBoundary
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Segment2(
					   from: mMax
					 , to: new Vector2(
						 x: mMin.X
						, y: mMax.Y
					 )
				);
			}
		}

		public Segment2 LeftBoundary
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new Segment2(
					   from: new Vector2(
						 x: mMin.X
						, y: mMax.Y
					 )
					 , to: mMin
				);
			}
		}



		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rect(Vector2 corner1, Vector2 corner2)
		{
			mMin = new Vector2(
				   x: Math.Min(corner1.X, corner2.X)
				 , y: Math.Min(corner1.Y, corner2.Y)
			);
			mMax = new Vector2(
				   x: Math.Max(corner1.X, corner2.X)
				 , y: Math.Max(corner1.Y, corner2.Y)
			);
		}

		/// <summary>
		/// Adds width and height to the corner and then sorts, so a negative size just puts corner
		/// on the max side. For example, corner (2,2) with width -1 and height 3 gives min (1,2)
		/// and max (2,5).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rect(Vector2 corner, Real width, Real height)
			: this(corner, corner + new Vector2(width, height))
		{
		}



		public Real Width
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mMax.X - mMin.X;
			}
		}

		public Real Height
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mMax.Y - mMin.Y;
			}
		}

		public Real HalfWidth
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Width / Real.Two;
			}
		}

		public Real HalfHeight
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Height / Real.Two;
			}
		}

		public Vector2 Min
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mMin;
			}
		}

		public Vector2 Max
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mMax;
			}
		}

		public Real MinX
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mMin.X;
			}
		}

		public Real MinY
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mMin.Y;
			}
		}

		public Real MaxX
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mMax.X;
			}
		}

		public Real MaxY
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mMax.Y;
			}
		}

		public Real CenterX
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (mMin.X + mMax.X) / Real.Two;
			}
		}

		public Real CenterY
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (mMin.Y + mMax.Y) / Real.Two;
			}
		}

		public Real Area
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Width * Height;
			}
		}



		/// <summary>
		/// Edges count as inside here, while OverlapsRect uses strict comparisons.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Contains(Vector2 point)
		{
			return
					mMin.X <= point.X && point.X <= mMax.X
				 && mMin.Y <= point.Y && point.Y <= mMax.Y
			;
		}

		/// <summary>
		/// Clamps each axis on its own, and the ordered corners keep the clamp bounds from being
		/// reversed. A point already inside comes back unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Vector2 PointInsideClosestTo(Vector2 point)
		{
			return new Vector2(
				   x: Math.Clamp(point.X, mMin.X, mMax.X)
				 , y: Math.Clamp(point.Y, mMin.Y, mMax.Y)
			);
		}

		/// <summary>
		/// Because the comparisons are strict, rectangles that only share an edge or a corner do
		/// not overlap. For example, with (0,0)-(1,1) and (1,0)-(2,1), MaxX 1 &gt; MinX 1 is false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool OverlapsRect(Rect rect)
		{
			return
					MinX < rect.MaxX
				 && MaxX > rect.MinX
				 && MinY < rect.MaxY
				 && MaxY > rect.MinY
			;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool OverlapsCircle(Circle circle)
		{
			return Geometry.RectIntersectCircle(this, circle);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool OverlapsCircle(Circle circle, out Vector2 penetrationVector)
		{
			return Geometry.RectIntersectCircle(this, circle, out penetrationVector);
		}

		/// <summary>
		/// Projects everything onto the line's leftward normal, and the line crosses the rectangle
		/// when the corner projections fall on both sides of the point's projection. If the corners
		/// project to 0..2 and the point to 1, then f1 is 1 and f2 is -1, so this is true. A line
		/// touching one corner gives one zero difference and counts as crossing; a zero-size
		/// rectangle on the line gives two zeros and does not.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IntersectsLine(Vector2 pointInLine, Orientation2 lineDirection)
		{
			var lineNormal = lineDirection.LeftwardOrientation;
			var segment = MaxSupportValue(lineNormal);
			var opposingSegment = MinSupportValue(lineNormal);

			var f1 = segment - lineNormal.SupportValue(pointInLine);
			var f2 = opposingSegment - lineNormal.SupportValue(pointInLine);

			return f1.CompareTo(Real.Zero) != f2.CompareTo(Real.Zero);
		}

		/// <summary>
		/// First requires the segment's line to cross the rectangle. Each of the four
		/// IsInPositiveSubspaceOf checks then uses the rectangle's largest support value in that
		/// local direction, its far side, as the offset, and every one of them must be false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IntersectsSegment(Segment2 segment)
		{
			return
					IntersectsLine(segment.From, segment.Direction)
				 && !segment.IsInPositiveSubspaceOf(Orientation2.LocalForward, MaxSupportValue(Orientation2.LocalForward))
				 && !segment.IsInPositiveSubspaceOf(Orientation2.LocalBack, MaxSupportValue(Orientation2.LocalBack))
				 && !segment.IsInPositiveSubspaceOf(Orientation2.LocalLeft, MaxSupportValue(Orientation2.LocalLeft))
				 && !segment.IsInPositiveSubspaceOf(Orientation2.LocalRight, MaxSupportValue(Orientation2.LocalRight))
			;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real MaxSupportValue(Orientation2 supportDirection)
		{
			// Largest dot product of the four corners with the direction. For the unit rectangle
			// and direction (1,1), that is 2, reached at mMax.
			return Math.Max(Math.Max(mMin.Dot(supportDirection), mMax.Dot(supportDirection)), Math.Max(MinMaxCorner.Dot(supportDirection), MaxMinCorner.Dot(supportDirection)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Vector2 MaxSupportCorner(Orientation2 supportDirection)
		{
			var distMinMax = MinMaxCorner.Dot(supportDirection);
			var distMaxMin = MaxMinCorner.Dot(supportDirection);
			var distMin = mMin.Dot(supportDirection);
			var distMax = mMax.Dot(supportDirection);

			// Compares the diagonal pair (mMin, mMax) with the anti-diagonal pair. A tie between
			// the pairs goes to the anti-diagonal corners; a tie within a pair goes to mMax here
			// and to MinMaxCorner below.
			if (Math.Max(distMin, distMax) > Math.Max(distMinMax, distMaxMin))
				return distMax >= distMin ? mMax : mMin;

			return
			   distMinMax >= distMaxMin
			   ? MinMaxCorner
			   : MaxMinCorner
			;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Vector2 MinSupportCorner(Orientation2 supportDirection)
		{
			var distMinMax = MinMaxCorner.Dot(supportDirection);
			var distMaxMin = MaxMinCorner.Dot(supportDirection);
			var distMin = mMin.Dot(supportDirection);
			var distMax = mMax.Dot(supportDirection);

			// Mirrors MaxSupportCorner: a tie between the pairs goes to the anti-diagonal pair,
			// and a tie within a pair picks mMin or MinMaxCorner.
			if (Math.Min(distMin, distMax) < Math.Min(distMinMax, distMaxMin))
				return distMin <= distMax ? mMin : mMax;

			return
			   distMinMax <= distMaxMin
			   ? MinMaxCorner
			   : MaxMinCorner
			;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real MinSupportValue(Orientation2 supportDirection)
		{
			return Math.Min(Math.Min(mMin.Dot(supportDirection), mMax.Dot(supportDirection)), Math.Min(MinMaxCorner.Dot(supportDirection), MaxMinCorner.Dot(supportDirection)));
		}

		/// <summary>
		/// Maps mMin to (0,0) and mMax to (1,1); the rectangle (2,2)-(6,4) sends (4,3) to
		/// (0.5,0.5). A zero Width or Height takes Real's zero-divisor path and yields MaxValue,
		/// MinValue or NaN.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Vector2 Normalize(Vector2 point)
		{
			point = point - mMin;
			return new Vector2(
				 (point.X / Width)
				, (point.Y / Height)
			);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rect Normalize(Rect rect)
		{
			return new Rect(
				corner1: Normalize(rect.Min)
				, corner2: Normalize(rect.Max)
			);
		}

		/// <summary>
		/// Inverse of Normalize: on (2,2)-(6,4), the point (0.5,0.5) becomes 0.5*4+2 and 0.5*2+2,
		/// which is (4,3).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Vector2 TransformNormalized(Vector2 normalizedPoint)
		{
			return new Vector2(
				 (normalizedPoint.X * Width + mMin.X)
				, (normalizedPoint.Y * Height + mMin.Y)
			);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rect TransformNormalized(Rect normalizedRect)
		{
			return new Rect(
				corner1: TransformNormalized(normalizedRect.Min)
				, corner2: TransformNormalized(normalizedRect.Max)
			);
		}

		/// <summary>
		/// Clamps the other rectangle's corners into this one and lets the constructor reorder
		/// them. A rectangle wholly outside collapses onto the nearest edge or corner instead of
		/// becoming empty, so clipping (5,5)-(7,7) by the unit rectangle gives (1,1)-(1,1).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rect Clip(Rect rect)
		{
			return new Rect(
				corner1: PointInsideClosestTo(rect.Max)
				, corner2: PointInsideClosestTo(rect.Min)
			);
		}

		#region overrides

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(Rect other)
		{
			return mMin.Equals(other.mMin) && mMax.Equals(other.mMax);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object obj)
		{
			return (obj is Rect) && Equals(other: (Rect)obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			// unchecked lets the multiply by 397 wrap rather than throw in a checked build.
			unchecked
			{
				return (mMin.GetHashCode() * 397) ^ mMax.GetHashCode();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return $"{mMin}|{mMax}";
		}

		#endregion

		#region operators

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(Rect a, Rect b)
		{
			return a.mMin.X == b.mMin.X && a.mMin.Y == b.mMin.Y && a.mMax.X == b.mMax.X && a.mMax.Y == b.mMax.Y;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(Rect a, Rect b)
		{
			return a.mMin.X != b.mMin.X || a.mMin.Y != b.mMin.Y || a.mMax.X != b.mMax.X || a.mMax.Y != b.mMax.Y;
		}

		#endregion
	}
}

/*
 * Defines the contract for a debug renderer: an abstract DebugDraw that a backend subclasses, with
 * tick, partial-tick, present and clear hooks, plus a palette of RGBA float colours. Drawing goes
 * through DebugDrawContext objects returned by CreateScopedDrawContext for a chosen coordinate
 * space, opacity and lifetime. Each context carries vertex and colour lists and reports back to
 * its owner when disposed, so it belongs in a using block. A partial tick is bracketed the same
 * way: CreatePartialTickContext begins it, and disposing the returned object ends it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
	public class DebugDrawContext : IDisposable
	{
		protected const int kDefaultInitialVertexCapacity = 64;

		private DebugDraw.DrawCoordinates mCoordSpace;
		public DebugDraw.DrawCoordinates CoordSpace
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return mCoordSpace; }
			[MethodImpl( MethodImplOptions.NoInlining )]
			private set { mCoordSpace = value; }
		}

		private DebugDraw.DrawOpacity mOpacity;
		public DebugDraw.DrawOpacity Opacity
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return mOpacity; }
			[MethodImpl( MethodImplOptions.NoInlining )]
			private set { mOpacity = value; }
		}

		private DebugDraw mOwner;

		/// <summary>
		/// Vertices and Colors return the live lists held in the fields, so the caller and the
		/// owning DebugDraw see the same contents.
		/// </summary>
		private List<Vector3> mVerts;
		public List<Vector3> Vertices { [MethodImpl(MethodImplOptions.NoInlining)] get { return mVerts; } }
		private List<uint> mColors;
		public List<uint> Colors { [MethodImpl(MethodImplOptions.NoInlining)] get { return mColors; } }

		private int mThreadId;
		public int ThreadId
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return mThreadId; }
			[MethodImpl( MethodImplOptions.NoInlining )]
			private set { mThreadId = value; }
		}

		/// <summary>
		/// A public writable field, so it can still be changed after the context is created.
		/// </summary>
		public float SecondsToLive;

		/// <summary>
		/// A context is made for the calling thread with empty vertex and colour lists.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DebugDrawContext( DebugDraw owner, DebugDraw.DrawCoordinates coordSpace, DebugDraw.DrawOpacity opacity, float secondsToLive )
		{
			mOwner = owner;
			CoordSpace = coordSpace;
			Opacity = opacity;
			SecondsToLive = secondsToLive;
			mVerts = new List<Vector3>( kDefaultInitialVertexCapacity );
			mColors = new List<uint>( kDefaultInitialVertexCapacity );
			ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// The owner receives the context itself when the scope ends; each Dispose call
			// produces one InternalOnEndContextScope call, so disposing twice reaches the owner
			// twice.
			mOwner.InternalOnEndContextScope( this );
		}

		// line
		[MethodImpl( MethodImplOptions.NoInlining )]
		public void DrawLine( Vector3 v1, Vector3 v2, Real lineWidth, uint rgba )
		{
			AddLineQuad( v1, v2, lineWidth, rgba );
		}

		// rect
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DrawAxisAlignedRect( Rect rect, Real height, uint rgba_FillColor )
		{
			DrawFilledPolygon( new[] { VectorHelper.SimVector2ToSimVector3( rect.MinCorner, height ), VectorHelper.SimVector2ToSimVector3( rect.MaxMinCorner, height ),
				VectorHelper.SimVector2ToSimVector3( rect.MaxCorner, height ), VectorHelper.SimVector2ToSimVector3( rect.MinMaxCorner, height ) }, rgba_FillColor );
		}

		/// <summary>
		/// This overload adds a border colour and an outline width; the one above takes only the
		/// fill colour.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public void DrawAxisAlignedRect( Rect rect, Real height, uint rgba_FillColor, uint rgba_BorderColor, Real lineWidth )
		{
			DrawAxisAlignedRect( rect, height, rgba_FillColor );
			foreach ( Segment2 edge in new[] { rect.BottomBoundary, rect.RightBoundary, rect.TopBoundary, rect.LeftBoundary } )
			{
				AddLineQuad( VectorHelper.SimVector2ToSimVector3( edge.From, height ), VectorHelper.SimVector2ToSimVector3( edge.To, height ), lineWidth, rgba_BorderColor );
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DrawRect( Vector3 bottomMidpoint, Orientation2 direction2D, Real length, Real width, Real lineWidth, uint rgba )
		{
			// The rect runs length along direction2D from bottomMidpoint, width / 2 to either side.
			Vector3 forward = VectorHelper.SimVector2ToSimVector3( direction2D.Forward * length );
			Vector3 left = VectorHelper.SimVector2ToSimVector3( direction2D.Left * ( width / 2 ) );
			Vector3[] corners = { bottomMidpoint - left, bottomMidpoint - left + forward, bottomMidpoint + left + forward, bottomMidpoint + left };
			for ( int i = 0; i < corners.Length; i++ )
			{
				AddLineQuad( corners[i], corners[( i + 1 ) % corners.Length], lineWidth, rgba );
			}
		}

		// polygon
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DrawFilledPolygon( Vector3[] points, uint rgba )
		{
			// A fan from points[0]: points.Length - 2 triangles.
			for ( int i = 2; i < points.Length; i++ )
			{
				mVerts.AddRange( new[] { points[0], points[i - 1], points[i] } );
				mColors.AddRange( new[] { rgba, rgba, rgba } );
			}
		}

		// circle/ellipse
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DrawCircle( Vector3 center, Real radius, Real lineWidth, uint rgba, int numVertices = 16 )
		{
			Vector3 previous = center + VectorHelper.SimVector2ToSimVector3( new Vector2( radius, Real.Zero ) );
			for ( int i = 1; i <= numVertices; i++ )
			{
				Vector3 next = center + VectorHelper.SimVector2ToSimVector3( Orientation2.LocalForward.RotatedBy( Numerics.Q64.Math.TwoPI * i / numVertices ).Forward * radius );
				AddLineQuad( previous, next, lineWidth, rgba );
				previous = next;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DrawFilledCircle( Vector3 center, Real radius, uint rgba, int numVertices = 16 )
		{
			Vector3 previous = center + VectorHelper.SimVector2ToSimVector3( new Vector2( radius, Real.Zero ) );
			for ( int i = 1; i <= numVertices; i++ )
			{
				Vector3 next = center + VectorHelper.SimVector2ToSimVector3( Orientation2.LocalForward.RotatedBy( Numerics.Q64.Math.TwoPI * i / numVertices ).Forward * radius );
				DrawFilledPolygon( new[] { center, previous, next }, rgba );
				previous = next;
			}
		}

		// cone
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DrawCone( Vector3 apex, Orientation2 direction2D, Real radius, Real angleRadians, Real lineWidth, uint rgba, int numVertices = 16 )
		{
			// angleRadians is the whole opening, centred on direction2D: an edge from the apex, the
			// arc, and an edge back to the apex.
			Vector3 previous = apex;
			for ( int i = 0; i <= numVertices; i++ )
			{
				Vector3 next = apex + VectorHelper.SimVector2ToSimVector3( direction2D.RotatedBy( angleRadians * i / numVertices - angleRadians / 2 ).Forward * radius );
				AddLineQuad( previous, next, lineWidth, rgba );
				previous = next;
			}
			AddLineQuad( previous, apex, lineWidth, rgba );
		}

		/// <summary>
		/// Appends the line from v1 to v2 as a quad lineWidth wide in the ground plane: two
		/// triangles, one colour per vertex.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddLineQuad( Vector3 v1, Vector3 v2, Real lineWidth, uint rgba )
		{
			Vector3 side = VectorHelper.SimVector2ToSimVector3( Orientation2.FromDirection( VectorHelper.Flatten( v2 - v1 ) ).Left * ( lineWidth / 2 ) );
			mVerts.AddRange( new[] { v1 - side, v2 - side, v2 + side, v1 - side, v2 + side, v1 + side } );
			mColors.AddRange( new[] { rgba, rgba, rgba, rgba, rgba, rgba } );
		}
	}

	/// <summary>
	/// Returned by CreatePartialTickContext; its Dispose calls EndPartialTick on the DebugDraw
	/// stored in mDebugDraw.
	/// </summary>
	public class DebugDrawPartialTickContext : IDisposable
	{
		private DebugDraw mDebugDraw;

		[MethodImpl( MethodImplOptions.NoInlining )]
		public DebugDrawPartialTickContext( DebugDraw debugDraw )
		{
			mDebugDraw = debugDraw;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public void Dispose()
		{
			mDebugDraw.EndPartialTick();
		}
	}

	public abstract class DebugDraw
	{
		/// <summary>
		/// Chosen when a context is created and fixed for its lifetime, since CoordSpace has only a
		/// private setter.
		/// </summary>
		public enum DrawCoordinates
		{
			WorldSpace,
			ScreenSpace,
		}

		/// <summary>
		/// Also fixed per context, like the coordinate space, because Opacity has only a private
		/// setter.
		/// </summary>
		public enum DrawOpacity
		{
			Opaque,
			Transparent,
		}

		/// <summary>
		/// Colours are RGBA floats in the range 0 to 1; readonly fixes only the array reference, so
		/// writing an element changes that colour for every user.
		/// </summary>
		public static readonly float[] Black =        { 0.0f, 0.0f, 0.0f, 1.0f };
		public static readonly float[] White =        { 1.0f, 1.0f, 1.0f, 1.0f };

		public static readonly float[] DarkGrey =     { 0.1f, 0.1f, 0.1f, 1.0f };
		public static readonly float[] Grey =         { 0.2f, 0.2f, 0.2f, 1.0f };
		public static readonly float[] LightGrey =    { 0.3f, 0.3f, 0.3f, 1.0f };

		public static readonly float[] Red =          { 1.0f, 0.0f, 0.0f, 1.0f }; 
		public static readonly float[] Green =        { 0.0f, 1.0f, 0.0f, 1.0f }; 
		public static readonly float[] Blue =         { 0.0f, 0.0f, 1.0f, 1.0f }; 
		public static readonly float[] Cyan =         { 0.0f, 1.0f, 1.0f, 1.0f }; 
		public static readonly float[] Magenta =      { 1.0f, 0.0f, 1.0f, 1.0f }; 
		public static readonly float[] Yellow =       { 1.0f, 1.0f, 0.0f, 1.0f }; 
		public static readonly float[] Orange =       { 1.0f, 0.5f, 0.0f, 1.0f };

		/// <summary>
		/// The dark and light variants are byte values divided by 255, e.g. 50/255 ≈ 0.196 and
		/// 150/255 ≈ 0.588.
		/// </summary>
		public static readonly float[] DarkRed =      { 50.0f / 255.0f, 0.0f, 0.0f, 1.0f };
		public static readonly float[] DarkGreen =    { 0.0f, 50.0f / 255.0f, 0.0f, 1.0f };
		public static readonly float[] DarkBlue =     { 0.0f, 0.0f, 50.0f / 255.0f, 1.0f };
		public static readonly float[] DarkCyan =     { 0.0f, 50.0f / 255.0f, 50.0f / 255.0f, 1.0f };
		public static readonly float[] DarkMagenta =  { 50.0f / 255.0f, 0.0f, 50.0f / 255.0f, 1.0f };
		public static readonly float[] DarkYellow =   { 200.0f / 255.0f, 200.0f / 255.0f, 0.0f, 1.0f };
		public static readonly float[] DarkOrange =   { 40.0f / 255.0f, 20.0f / 255.0f, 0.0f, 1.0f };

		public static readonly float[] LightRed =     { 150.0f / 255.0f, 0.0f, 0.0f, 1.0f };
		public static readonly float[] LightGreen =   { 0.0f, 150.0f / 255.0f, 0.0f, 1.0f };
		public static readonly float[] LightBlue =    { 0.0f, 0.0f, 150.0f / 255.0f, 1.0f };
		public static readonly float[] LightCyan =    { 0.0f, 150.0f / 255.0f, 150.0f / 255.0f, 1.0f };
		public static readonly float[] LightMagenta = { 150.0f / 255.0f, 0.0f, 150.0f / 255.0f, 1.0f };
		public static readonly float[] LightYellow =  { 230.0f / 255.0f, 230.0f / 255.0f, 0.0f, 1.0f };
		public static readonly float[] LightOrange =  { 250.0f / 255.0f, 160.0f / 255.0f, 0.0f, 1.0f };

        /// <summary>
        /// The transparent set uses alpha 0.45 so it blends with what lies behind; every other
        /// colour has alpha 1.0.
        /// </summary>
        public static readonly float[] TransparentRed =     { 200.0f / 255.0f, 0.0f, 0.0f, 0.45f };
		public static readonly float[] TransparentCyan =    { 0.0f, 200.0f / 255.0f, 200.0f / 255.0f, 0.45f };
		public static readonly float[] TransparentYellow =  { 200.0f / 255.0f, 200.0f / 255.0f, 0.0f, 0.45f };
		public static readonly float[] TransparentOrange =  { 255.0f / 255.0f, 60.0f / 255.0f, 0.0f, 0.45f };

		/// <summary>
		/// Called by DebugDrawContext.Dispose with the context being closed; the implementation
		/// decides what happens to its vertices and colours.
		/// </summary>
		public abstract void InternalOnEndContextScope( DebugDrawContext context );

		/// <summary>
		/// These hooks are abstract and not called anywhere in this class, so their order is agreed
		/// between the caller and the subclass.
		/// </summary>
		public abstract void BeginTick();
		public abstract void EndTick();

		public abstract void Present();

		public abstract void BeginPartialTick();
		public abstract void EndPartialTick();

		public abstract void ClearStaged();

		/// <summary>
		/// BeginPartialTick runs before the context is returned, so the partial tick is already
		/// open when the caller receives it.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public DebugDrawPartialTickContext CreatePartialTickContext()
		{
			DebugDrawPartialTickContext ctx = new DebugDrawPartialTickContext( this );

			BeginPartialTick();

			return ctx;
		}

		/// <summary>
		/// secondsToLive defaults to 0 when the caller omits it.
		/// </summary>
		public abstract DebugDrawContext CreateScopedDrawContext( DebugDraw.DrawCoordinates drawSpace, DebugDraw.DrawOpacity opacity, float secondsToLive = 0.0f );
	}
}

/*
 * Tracks which obstacles cast shadows as seen from a path's origin and from its destination.
 * VGAStarShadowTracker pairs two PointToPolysShadowTracker instances, sends each TrackShadow call
 * to one of them by the ShadowOriginPoint value, and resets both together. Each tracker records an
 * obstacle ID once, takes a DualPolygon from a pool, fills it from that obstacle's convex polygon
 * and the tracker's origin point, and stores it keyed by ID. Reset hands every stored polygon back
 * to the pool, so later searches reuse them.
 */
using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;


namespace Carbon.Core.Pathfinding
{
    public sealed class VGAStarShadowTracker
    {
        PointToPolysShadowTracker mShadowsFromOrigin;
        PointToPolysShadowTracker mShadowsFromDestination;

        public Vector2 Origin
        {
            get => mShadowsFromOrigin.ShadowOriginPoint;

            set => mShadowsFromOrigin.ShadowOriginPoint = value;
        }

        public bool IsReset() =>
            mShadowsFromOrigin.IsReset() && mShadowsFromDestination.IsReset();

        public void Reset()
        {
            mShadowsFromOrigin.Reset();
            mShadowsFromDestination.Reset();
        }

        public Vector2 Destination
        {
            // Only this class can read the destination point; other code may set it but not read
            // it.
            private get => mShadowsFromDestination.ShadowOriginPoint;

            set => mShadowsFromDestination.ShadowOriginPoint = value;
        }

        public enum ShadowOriginPoint
        {
            PathOrigin,
            PathDestination,
        }

        public void TrackShadow(ShadowOriginPoint shadowOriginPoint, ushort obstacleID)
        {
            GetShadowTracker(shadowOriginPoint).TrackShadow(obstacleID);
        }

        /// <summary>
        /// Any value outside the two enum members throws.
        /// </summary>
        private PointToPolysShadowTracker GetShadowTracker(ShadowOriginPoint shadowOriginPoint) =>
            shadowOriginPoint switch
            {
                ShadowOriginPoint.PathOrigin => mShadowsFromOrigin,
                ShadowOriginPoint.PathDestination => mShadowsFromDestination,
                _ => throw new System.Exception()
            };

        public bool IsPositionObscuredFromOrigin(Vector2 position) =>
            mShadowsFromOrigin.IsPositionObscured(position);

        public bool IsPositionObscuredFromDestination(Vector2 position) =>
            mShadowsFromDestination.IsPositionObscured(position);
    }


    public sealed class PointToPolysShadowTracker
    {
        // Target point to cast a shadow from.
        public Vector2 ShadowOriginPoint;

        /// <summary>
        /// IDs already handled since the last Reset. TrackShadow does its work only when Add
        /// reports a new ID, so repeated calls for one obstacle cost one set lookup.
        /// </summary>
        private SELRENEXHashSet<ushort> mCheckedObstacles;
        private Dictionary<ushort, DualPolygon> mShadows;
        private GridGeneratedObstacleConvexHulls mConvexHulls;
        /// <summary>
        /// Spare DualPolygons, taken from and returned to the end of the list so that no elements
        /// shift.
        /// </summary>
        private readonly Collection<DualPolygon> mShadowRegionPool;

        private static readonly int kMinObstaclesExpected;

        /// <summary>
        /// Refills only an empty pool, adding kMinObstaclesExpected (16) polygons built from an
        /// empty convex polygon; a pool that still holds items is left as it is.
        /// </summary>
        private void GrowShadowPool()
        {
            if (mShadowRegionPool.Count == 0)
            {
                var count = kMinObstaclesExpected;
                for (var i = 0; i < count; ++i)
                    mShadowRegionPool.Add(ComputeShadow(ConvexPolygon.UnmanagedConstructor(0)));
            }
        }

        private void GrowShadowPool(int count)
        {
            for (var i = 0; i < count; ++i)
                mShadowRegionPool.Add(ComputeShadow(ConvexPolygon.UnmanagedConstructor(0)));
        }

        private DualPolygon PopShadow()
        {
            if (mShadowRegionPool.Count == 0)
                GrowShadowPool();

            var popShadow = mShadowRegionPool[mShadowRegionPool.Count - 1];
            mShadowRegionPool.RemoveAt(mShadowRegionPool.Count - 1);
            return popShadow;
        }

        public bool IsReset() =>
            mCheckedObstacles.Count == 0 && mShadows.Count == 0;

        /// <summary>
        /// Shadows go back to the pool before the dictionary is cleared, because clearing first
        /// would drop the only references to them; afterwards IsReset returns true.
        /// </summary>
        public void Reset()
        {
            foreach (DualPolygon obstacleShadow in mShadows.Values)
                mShadowRegionPool.Add(obstacleShadow);

            mCheckedObstacles.Clear();
            mShadows.Clear();
        }

        /// <summary>
        /// Returns true at the first tracked shadow that contains the position;
        /// when none contains it, the result is false.
        /// </summary>
        public bool IsPositionObscured(Vector2 position)
        {
            foreach (var obstacleShadow in mShadows.Values)
                if (obstacleShadow.Contains(position))
                    return true;
            return false;
        }

        public void TrackShadow(ushort obstacleID)
        {
            if (mCheckedObstacles.Add(obstacleID))
            {
                var shadow = PopShadow() ;

                // obstacleID indexes ConvexPolygons directly, so it must be a valid index there.
                shadow.ManagedPolygon0.ReadFrom(mConvexHulls.ConvexPolygons[obstacleID], ShadowOriginPoint);
                shadow.ManagedPolygon1.ReadFrom(mConvexHulls.ConvexPolygons[obstacleID], ShadowOriginPoint);

                mShadows[obstacleID] = shadow;
            }
        }

        private DualPolygon ComputeShadow(ConvexPolygon shadowCastingPolygon)
        {
            var shadowDualPolygon = DualPolygon.Factory(shadowCastingPolygon);

            return shadowDualPolygon;
        }

        static PointToPolysShadowTracker()
        {
            kMinObstaclesExpected = 16;
        }
    }
}

// Left out of the build: Cone2, moved here verbatim from Cones.cs. Nothing calls it, and it rests on another
// version of the fixed-point API (WithinEpsilon0, Rect.CreateUninitialized, Vector2.RightDir, Orient*).
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// A circular sector: an apex, a radius and an angular arc given as an InfiniteCone2. Every
    /// field is readonly, so a value never changes after construction, but default(Cone2) skips the
    /// constructor and has a zero Radius.
    /// </summary>
    public struct Cone2
    {
        public readonly Real Radius;

        public readonly Vector2 Apex;
        
        public readonly InfiniteCone2 Arc;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cone2(Real radius, Vector2 vertex, InfiniteCone2 arc)
        {
            // The check goes through WithinEpsilon0, so a radius that is only close to zero also
            // throws, not just an exact zero; a negative radius is not caught by this test.
            if (radius.WithinEpsilon0(Real.Zero))
                throw new Exception("Cone2: expected radius > 0");

            Radius = radius;
            Apex = vertex;
            Arc = arc;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(Vector2 point)
        {
            // Radius > 0 rejects default-initialised values that never ran the constructor. The
            // point is shifted by Apex so the arc sees it in apex-relative coordinates, and every
            // region other than ExteriorRegion.None counts as contained.
            return this.Radius > 0 && this.Arc.GetRegionForPoint(point - Apex) != 
                InfiniteCone2.ExteriorRegion.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real MaxSupport(Orientation2 direction)
        {
            // Radius is returned only when the direction has a strictly positive cosine against
            // both exterior normals, that is, it lies less than a right angle from each of them; a
            // direction exactly perpendicular to either normal gives zero.
            return direction.CosAlphaMinusBeta(Arc.RightExteriorNormal) > Real.Zero &&
                   direction.CosAlphaMinusBeta(Arc.LeftExteriorNormal)  > Real.Zero ?
                   Radius : Real.Zero;
        }    

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real MinSupport(Orientation2 direction)
        {
            // The same pair of tests as MaxSupport, but with the normals as receivers and an
            // inclusive comparison, so a cosine of exactly zero still counts as a match and yields
            // Radius.
            bool rightDirMatch= Arc.RightExteriorNormal.CosAlphaMinusBeta(direction) >= Real.Zero,
                 leftDirMatch = Arc.LeftExteriorNormal.CosAlphaMinusBeta(direction) >= Real.Zero;

            return rightDirMatch && leftDirMatch ? Radius : Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rect GetBoundingRect()
        {
            // An arc with a zero exterior normal has no usable side to test, and the method
            // returns Rect.Zero before building anything.
            if (Arc.RightExteriorNormal.IsZero || Arc.LeftExteriorNormal.IsZero)
                return Rect.Zero;

            var circle = new Circle(Apex, Radius);
            // Projecting Apex plus Radius along an axis onto a circle centred at Apex gives the
            // circle's extreme point in that direction, here the rightmost one; the same is done
            // below for left, up and down.
            var extremeBoundaryPoint = circle.ProjectToCircle(Apex + 
                Vector2.RightDir * Radius);

            var boundingRect = Rect.CreateUninitialized(); 
            
            // For each axis point the rectangle is pushed out to it when either exterior normal
            // lies between the two named orientations; the two normals are tested separately, so
            // one match is enough.
            if (Arc.RightExteriorNormal.IsBetweenLeftAndRight(Orientation2.Down, 
                Orientation2.Right))
                boundingRect.OrientN(extremeBoundaryPoint);
            
            if (Arc.LeftExteriorNormal.IsBetweenLeftAndRight(Orientation2.Down, 
                Orientation2.Right))
                boundingRect.OrientN(extremeBoundaryPoint);
            
            extremeBoundaryPoint = circle.ProjectToCircle(Apex + 
                Vector2.LeftDir * Radius);

            if (Arc.RightExteriorNormal.IsBetweenLeftAndRight(Orientation2.Down, 
                Orientation2.Left))
                boundingRect.OrientW(extremeBoundaryPoint);
            
            if (Arc.LeftExteriorNormal.IsBetweenLeftAndRight(Orientation2.Down, 
                Orientation2.Left))
                boundingRect.OrientW(extremeBoundaryPoint);
            
            extremeBoundaryPoint = circle.ProjectToCircle(Apex +
                Vector2.UpDir * Radius);

            if (Arc.RightExteriorNormal.IsBetweenLeftAndRight(Orientation2.Left, 
                Orientation2.Up))
                boundingRect.OrientS(extremeBoundaryPoint);
            
            if (Arc.LeftExteriorNormal.IsBetweenLeftAndRight(Orientation2.Left, 
                Orientation2.Up))
                boundingRect.OrientS(extremeBoundaryPoint);
            
            extremeBoundaryPoint = circle.ProjectToCircle(Apex +
                Vector2.DownDir * Radius);

            if (Arc.RightExteriorNormal.IsBetweenLeftAndRight(Orientation2.Right, 
                Orientation2.Down))
                boundingRect.OrientS(extremeBoundaryPoint);
            
            if (Arc.LeftExteriorNormal.IsBetweenLeftAndRight(Orientation2.Right,
                Orientation2.Down))
                boundingRect.OrientS(extremeBoundaryPoint);

            // Any rectangle whose area falls below this threshold is reported as Rect.Zero, so
            // callers see a single value for degenerate bounds.
            if (boundingRect.Surface.Area < 1.0e-6f)
                return Rect.Zero;
            
            return boundingRect;
        }        
    }
}

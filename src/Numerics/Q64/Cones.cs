using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Core.Numerics.Q64
{
    public sealed class DualPolygon
    {
        private readonly Collection<Semiplane> 
            mSemiplanes = new Collection<Semiplane>(2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddSemiplane(Semiplane semiplane)
        {
            mSemiplanes.Add(semiplane);
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mSemiplanes.Count;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            mSemiplanes.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(Vector2 point)
        {
            return mSemiplanes.IndexOf(s => s.ContainsPoint(point)) < 0;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FullyContains(ConvexPolygon polygon)
        {
            var points = polygon.Points;

            int i = 0, count = mSemiplanes.Count;
            
            do
            {
                if(points.IndexOf(p => mSemiplanes[i].ContainsPoint(p)) >= 0)
                    continue;
            
                return false;
            
            } while(++i < count);
            
            return true;
        }
    }

    public struct Cone2
    {
        public readonly Real Radius;

        public readonly Vector2 Apex;
        
        public readonly InfiniteCone2 Arc;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cone2(Real radius, Vector2 vertex, InfiniteCone2 arc)
        {
            if (radius.WithinEpsilon0(Real.Zero))
                throw new Exception("Cone2: expected radius > 0");

            Radius = radius;
            Apex = vertex;
            Arc = arc;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(Vector2 point)
        {
            return this.Radius > 0 && this.Arc.GetRegionForPoint(point - Apex) != 
                InfiniteCone2.ExteriorRegion.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real MaxSupport(Orientation2 direction)
        {
            return direction.CosAlphaMinusBeta(Arc.RightExteriorNormal) > Real.Zero &&
                   direction.CosAlphaMinusBeta(Arc.LeftExteriorNormal)  > Real.Zero ?
                   Radius : Real.Zero;
        }    

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real MinSupport(Orientation2 direction)
        {
            bool rightDirMatch= Arc.RightExteriorNormal.CosAlphaMinusBeta(direction) >= Real.Zero,
                 leftDirMatch = Arc.LeftExteriorNormal.CosAlphaMinusBeta(direction) >= Real.Zero;

            return rightDirMatch && leftDirMatch ? Radius : Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rect GetBoundingRect()
        {
            if (Arc.RightExteriorNormal.IsZero || Arc.LeftExteriorNormal.IsZero)
                return Rect.Zero;

            var circle = new Circle(Apex, Radius);
            var extremeBoundaryPoint = circle.ProjectToCircle(Apex + 
                Vector2.RightDir * Radius);

            var boundingRect = Rect.CreateUninitialized(); 
            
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

            if (boundingRect.Surface.Area < 1.0e-6f)
                return Rect.Zero;
            
            return boundingRect;
        }        
    }

    public struct InfiniteCone2 : System.IEquatable<InfiniteCone2>
    {
        public enum ExteriorRegion
        {
            None =  0,
            Right = 1,
            Both =  2,
            Left =  3
        }

        public readonly Orientation2 RightExteriorNormal, 
            LeftExteriorNormal;
        
        public bool IsValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return !RightExteriorNormal.IsZero;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfiniteCone2(Orientation2 exteriorNormal1, Orientation2 exteriorNormal2)
        {
            if (exteriorNormal1.IsZero || exteriorNormal2.IsZero || 
                exteriorNormal1 == exteriorNormal2)
            {
                RightExteriorNormal = Orientation2.Zero;
                LeftExteriorNormal = Orientation2.Zero;

                return;
            }

            System.Diagnostics.Debug.Assert(exteriorNormal1.IsNormalized);
            System.Diagnostics.Debug.Assert(exteriorNormal2.IsNormalized);

            if (exteriorNormal1.CosAlphaMinusBeta(exteriorNormal2) > Real.Zero)
            {
                RightExteriorNormal = exteriorNormal1;
                LeftExteriorNormal  = exteriorNormal2;

                return;
            }

            RightExteriorNormal = exteriorNormal2;
            LeftExteriorNormal  = exteriorNormal1;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfiniteCone2 GetPolarCone()
        {
            return RightExteriorNormal.IsZero ||
                   LeftExteriorNormal.IsZero  ? default : new InfiniteCone2
            (
                RightExteriorNormal.GetCounterClockwiseNormal(),
                LeftExteriorNormal.GetClockwiseNormal()
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExteriorRegion GetRegionForPoint(Vector2 point)
        {
            var dot1 = point.Dot(RightExteriorNormal);

            return point.Dot(LeftExteriorNormal) > 0 ? ( dot1 > 0 ? ExteriorRegion.None :
                   ExteriorRegion.Right ) : ( dot1 > 0 ? ExteriorRegion.Left :
                   ExteriorRegion.Both );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(InfiniteCone2 a, InfiniteCone2 b)
        {
            return a.RightExteriorNormal == b.RightExteriorNormal &&
                   a.LeftExteriorNormal == b.LeftExteriorNormal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(InfiniteCone2 a, InfiniteCone2 b)
        {
            return !(a == b);
        }

        #region Null Operator Overloads

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'false' since a value of this type is never equal to 'null'", 
            true)]
        public static bool operator ==(InfiniteCone2 a, InfiniteCone2? b)
        {
            return a.RightExteriorNormal == b.Value.RightExteriorNormal && 
                   a.LeftExteriorNormal  == b.Value.LeftExteriorNormal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'true' since a value of this type is never equal to 'null'", 
            true)]
        public static bool operator !=(InfiniteCone2 a, InfiniteCone2? b)
        {
            return !(a == b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'false' since a value of this type is never equal to 'null'", 
            true)]
        public static bool operator ==(InfiniteCone2? a, InfiniteCone2 b)
        {
            return b == a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("The result of the expression is always 'true' since a value of this type is never equal to 'null'", 
            true)]
        public static bool operator !=(InfiniteCone2? a, InfiniteCone2 b)
        {
            return !(a == b);
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(InfiniteCone2 other)
        {
            return RightExteriorNormal == other.RightExteriorNormal && 
                   LeftExteriorNormal == other.LeftExteriorNormal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is InfiniteCone2 o && this.Equals(o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            unchecked
            {
                return (RightExteriorNormal.GetHashCode() * 397) ^ LeftExteriorNormal.GetHashCode();
            }
        }
    }
}

/*
 * Provides two planar constructs over Q64 reals. DualPolygon is an intersection of semiplanes: a
 * point is inside only if no semiplane rejects it, and a polygon is fully inside only if no
 * semiplane rejects any of its points. InfiniteCone2 is an immutable pair of exterior normals,
 * sorted into right and left at construction. It classifies points into exterior regions and
 * derives its polar cone. Invalid input produces the default cone.
 */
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
            // IndexOf searches for the first semiplane that does not contain the point, so a
            // negative result means none rejected it.
            return mSemiplanes.IndexOf(s => !s.ContainsPoint(point)) < 0;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FullyContains(ConvexPolygon polygon)
        {
            var points = polygon.Points;

            int i = 0, count = mSemiplanes.Count;
            
            // The do-while runs its body before testing the count, and continue jumps to the ++i <
            // count test, so each semiplane is checked in turn. The first semiplane that rejects
            // any polygon point returns false at once.
            do
            {
                if(points.IndexOf(p => !mSemiplanes[i].ContainsPoint(p)) < 0)
                    continue;
            
                return false;
            
            } while(++i < count);
            
            return true;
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
                return RightExteriorNormal.IsValid;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfiniteCone2(Orientation2 exteriorNormal1, Orientation2 exteriorNormal2)
        {
            // Two equal normals, or either normal invalid, leave both fields at their default.
            if (!exteriorNormal1.IsValid || !exteriorNormal2.IsValid || 
                exteriorNormal1 == exteriorNormal2)
            {
                RightExteriorNormal = default;
                LeftExteriorNormal = default;

                return;
            }

            System.Diagnostics.Debug.Assert(exteriorNormal1.IsValid);
            System.Diagnostics.Debug.Assert(exteriorNormal2.IsValid);

            // A positive dot product of the two forward vectors keeps the argument order.
            // Otherwise the second normal becomes the right one, so the same pair can be stored
            // either way depending on this test.
            if (exteriorNormal1.Forward.Dot(exteriorNormal2.Forward) > Real.Zero)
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
            // Returns the default cone when either normal is invalid. Otherwise
            // RightExteriorNormal's LeftwardOrientation and LeftExteriorNormal's
            // RightwardOrientation go through the constructor, which validates and reorders them
            // again.
            return !RightExteriorNormal.IsValid ||
                   !LeftExteriorNormal.IsValid  ? default : new InfiniteCone2
            (
                RightExteriorNormal.LeftwardOrientation,
                LeftExteriorNormal.RightwardOrientation
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExteriorRegion GetRegionForPoint(Vector2 point)
        {
            var dot1 = point.Dot(RightExteriorNormal);

            // Both dot products positive gives None, only the left one positive gives Right, only
            // the right one positive gives Left, and neither gives Both. A zero dot counts as not
            // positive.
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

        /// <summary>
        /// The obsolete attribute with error set makes any comparison of a cone with a nullable
        /// cone fail to compile, so these bodies never run.
        /// </summary>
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
                // Multiplying by 397 before the xor makes the pair (a, b) usually hash differently
                // from (b, a); unchecked lets the product wrap instead of throwing.
                return (RightExteriorNormal.GetHashCode() * 397) ^ LeftExteriorNormal.GetHashCode();
            }
        }
    }
}

// Circle: the members of the Circle in Types.cs that compile, moved here; the rest stays in Types.cs,
// which rests on another version of the fixed-point API and is left out of the build.
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public partial struct Circle : IEquatable<Circle>
    {
        public readonly Vector2 Center;
        public readonly Real Radius;
        public Real Diameter { [MethodImpl(MethodImplOptions.NoInlining)] get { return Radius * Real.Two; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Circle(Vector2 center, Real radius)
        {
            this.Center = center;
            this.Radius = radius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // The pattern match turns down null and any boxed value that is not a Circle before
            // the typed comparison runs.
            return obj is Circle circle && this.Equals(circle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Circle other)
        {
            // Centres are compared with the vector's == operator, but radii only need to be equal
            // within Math.Approximately's tolerance.
            return 
                this.Center == other.Center && 
                Math.Approximately(Radius, other.Radius);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // The centre hash is multiplied by 397 and XORed with the radius hash; unchecked lets
            // the multiplication wrap rather than throw in a checked build.
            unchecked
            {
                return (this.Center.GetHashCode() * 397) ^ this.Radius.GetHashCode();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() { return $"(x:{Center.x}, y:{Center.y}), R: {Radius}"; }

        public Rect BoundingRect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The box is a square with the diameter as its side and its min corner at the
                // centre minus the radius on each axis, e.g. centre (5, 5) and radius 2 give
                // corner (3, 3) with width and height 4.
                var width = Radius * Real.Two;

                return new Rect(
                    corner: new Vector2(
                    x: (Center.x - Radius),
                    y: (Center.y - Radius)),
                    width: width,
                    height: width); 
            }
        }
    }
}

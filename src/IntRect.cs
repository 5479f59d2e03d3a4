/*
 * Represents an integer rectangle as a position and a size. Properties read or write those two
 * fields to expose the edges, and methods cover containment, intersection, union, expansion and
 * conversion to a scaled Rect. Max values are derived as pos + size and are not stored, so writing
 * them changes only size.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    public struct IntRect : IEquatable<IntRect>
    {
        public static readonly IntRect Zero = new IntRect(0, 0, 0, 0);

        public IntVector2 pos;
        public IntVector2 size;
        
        /// <summary>
        /// Setting x or minX moves the whole rectangle because size stays fixed. Setting maxX or
        /// max moves only the far edge by changing size.
        /// </summary>
        public int x
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => pos.x;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => pos.x = value;
        }
        public int y
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => pos.y;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => pos.y = value;
        }

        public int width
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => size.x;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => size.x = value;
        }
        public int height
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => size.y;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => size.y = value;
        }
        
        public IntVector2 min
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => pos;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => pos = value;
        }
        /// <summary>
        /// Writing max keeps pos and sets size = value - pos, e.g. pos (2, 3) with max (5, 7) gives
        /// size (3, 4).
        /// </summary>
        public IntVector2 max
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => pos + size;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => size = value - pos;
        }
        
        public int minX
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => x;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => x = value;
        }
        public int minY
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => y;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => y = value;
        }
        public int maxX
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => x + width;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => width = value - x;
        }
        public int maxY
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => y + height;
            [MethodImpl(MethodImplOptions.AggressiveInlining)] set => height = value - y;
        }

        public IntRect(int x, int y, int width, int height)
        {
            this.pos = new IntVector2(x, y);
            this.size = new IntVector2(width, height);
        }
        public IntRect(IntVector2 pos, IntVector2 size)
        {
            this.pos = pos;
            this.size = size;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        bool IEquatable<IntRect>.Equals(IntRect other) => this == other;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) => obj is IntRect other && this == other;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() => HashCode.Combine(pos.GetHashCode(), size.GetHashCode());

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(IntVector2 p) => Contains(p.x, p.y);
        /// <summary>
        /// Both edges are inclusive, so IntRect(0, 0, 2, 2) accepts x and y from 0 through 2, three
        /// values each. A zero-size rect still contains its own corner.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(int x, int y)
        {
            return (x >= minX && x <= maxX && y >= minY && y <= maxY);
        }

        /// <summary>
        /// Passes the scaled (x, y) and (x + width, y + height) points, e.g. (1, 2, 3, 4) scaled by
        /// 2 gives (2, 4) and (8, 12).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Rect Scale(Real multiplier)
        {
            return new Rect(new Vector2(x * multiplier, y * multiplier),
                            new Vector2((x + width) * multiplier, (y + height) * multiplier));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(IntRect a, IntRect b) => a.pos == b.pos && a.size == b.size;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(IntRect a, IntRect b) => a.pos != b.pos || a.size != b.size;

        /// <summary>
        /// Takes the larger min and the smaller max on each axis. Rects that only touch give a
        /// zero-width or zero-height result, e.g. (0, 0, 2, 2) and (2, 0, 2, 2) give (2, 0, 0, 2).
        /// No overlap returns Zero, which equals a zero-size overlap at the origin.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntRect Intersect(IntRect a, IntRect b)
        {
            var left = (a.x > b.x) ? a.x : b.x;
            var right = (a.max.x < b.max.x) ? a.max.x : b.max.x;

            // The y range is computed only once the x ranges are known to overlap.
            if (left <= right)
            {
                var top = (a.y > b.y) ? a.y : b.y;
                var bottom = (a.max.y < b.max.y) ? a.max.y : b.max.y;

                if (top <= bottom) return new IntRect(left, top, right - left, bottom - top);
            }

            return Zero;
        }
        /// <summary>
        /// Smallest rect covering both, from the lesser mins and greater maxes, e.g. (0, 0, 1, 1)
        /// and (3, 3, 1, 1) give (0, 0, 4, 4).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntRect Union(IntRect a, IntRect b)
        {
            var x = a.x < b.x ? a.x : b.x;
            var y = a.y < b.y ? a.y : b.y;
            
            return new IntRect(x, y,
                               (a.max.x > b.max.x ? a.max.x : b.max.x) - x,
                               (a.max.y > b.max.y ? a.max.y : b.max.y) - y);
        }
        
        /// <summary>
        /// Grows each side by amount, e.g. (1, 1, 2, 2) by (1, 1) gives (0, 0, 4, 4); a negative
        /// amount shrinks it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntRect Expand(IntRect rect, IntVector2 amount) => new IntRect(rect.pos - amount,
                                                                                     rect.size + amount * 2);
    }
}

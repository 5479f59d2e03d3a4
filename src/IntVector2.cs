/*
 * Defines an integer 2D vector with component-wise arithmetic, equality and min/max. It also
 * offers two wrapper views, OpAll and OpAny, whose comparison operators test both components and
 * join the results with AND or OR. The wrappers copy the vector when the property is read, so
 * later changes to the vector do not reach them.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public struct IntVector2 : System.IEquatable<IntVector2>
    {
        public static readonly IntVector2 Zero = new IntVector2(0);
        public static readonly IntVector2 One = new IntVector2(1);

        public int x;
        public int y;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntVector2(int xAndY) { this.x = xAndY; this.y = xAndY; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntVector2(int x, int y) { this.x = x; this.y = y; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        bool System.IEquatable<IntVector2>.Equals(IntVector2 other) => this == other;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) => obj is IntVector2 other && this == other;
        /// <summary>
        /// XOR of the components, so (1, 2) and (2, 1) both hash to 3 and any (n, n) hashes to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() => x ^ y;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntVector2 operator +(IntVector2 a, IntVector2 b) => new IntVector2(a.x + b.x, a.y + b.y);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntVector2 operator -(IntVector2 a, IntVector2 b) => new IntVector2(a.x - b.x, a.y - b.y);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntVector2 operator -(IntVector2 a) => new IntVector2(-a.x, -a.y);
        /// <summary>
        /// The scalar goes only on the right: v * 2 compiles but 2 * v does not.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntVector2 operator *(IntVector2 a, int b) => new IntVector2(a.x * b, a.y * b);
        /// <summary>
        /// Integer division truncates toward zero per component, e.g. (-3, 5) / 2 gives (-1, 2);
        /// dividing by 0 throws DivideByZeroException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntVector2 operator /(IntVector2 a, int b) => new IntVector2(a.x / b, a.y / b);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(IntVector2 a, IntVector2 b) => a.x == b.x && a.y == b.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(IntVector2 a, IntVector2 b) => a.x != b.x || a.y != b.y;

        /// <summary>
        /// Lets callers write v.OpAll &lt; bound to require both components below the bound's.
        /// </summary>
        public OpAllIntVector2 OpAll
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new OpAllIntVector2 { data = this };
        }
        
        public OpAnyIntVector2 OpAny
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new OpAnyIntVector2 { data = this };
        }

        /// <summary>
        /// Component-wise, so the result can mix inputs, e.g. Min((1, 5), (3, 2)) gives (1, 2).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntVector2 Min(IntVector2 a, IntVector2 b) => new IntVector2(a.x < b.x ? a.x : b.x,
                                                                                           a.y < b.y ? a.y : b.y);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntVector2 Max(IntVector2 a, IntVector2 b) => new IntVector2(a.x > b.x ? a.x : b.x,
                                                                                           a.y > b.y ? a.y : b.y);
    }

    /// <summary>
    /// Each comparison holds if either component satisfies it, e.g. (1, 5) &lt; (3, 3) is true
    /// because 1 &lt; 3.
    /// </summary>
    public struct OpAnyIntVector2 : System.IEquatable<IntVector2>
    {
        public IntVector2 data;

        /// <summary>
        /// Interface Equals against a plain vector uses the same any-component rule.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        bool System.IEquatable<IntVector2>.Equals(IntVector2 other) => this == other;
        /// <summary>
        /// Matches only another OpAnyIntVector2 and compares its data under the any-component rule,
        /// so wrappers of (1, 5) and (1, 9) are Equals.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) => obj is OpAnyIntVector2 other && this == other.data;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() => data.GetHashCode();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <=(OpAnyIntVector2 a, IntVector2 b) => a.data.x <= b.x || a.data.y <= b.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >=(OpAnyIntVector2 a, IntVector2 b) => a.data.x >= b.x || a.data.y >= b.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(OpAnyIntVector2 a, IntVector2 b) => a.data.x > b.x || a.data.y > b.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(OpAnyIntVector2 a, IntVector2 b) => a.data.x < b.x || a.data.y < b.y;
        /// <summary>
        /// Not the negation of !=. For (1, 5) against (1, 3), == is true because x matches, and !=
        /// is true because y differs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(OpAnyIntVector2 a, IntVector2 b) => a.data.x == b.x || a.data.y == b.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(OpAnyIntVector2 a, IntVector2 b) => a.data.x != b.x || a.data.y != b.y;
    }

    /// <summary>
    /// Each comparison holds only if both components satisfy it, e.g. (1, 5) &lt; (3, 3) is false
    /// because 5 is not below 3.
    /// </summary>
    public struct OpAllIntVector2 : System.IEquatable<IntVector2>
    {
        public IntVector2 data;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        bool System.IEquatable<IntVector2>.Equals(IntVector2 other) => this == other;
        /// <summary>
        /// Compares another wrapper's data under the all-component rule, which reduces to plain
        /// vector equality.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) => obj is OpAllIntVector2 other && this == other.data;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() => data.GetHashCode();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <=(OpAllIntVector2 a, IntVector2 b) => a.data.x <= b.x && a.data.y <= b.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >=(OpAllIntVector2 a, IntVector2 b) => a.data.x >= b.x && a.data.y >= b.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(OpAllIntVector2 a, IntVector2 b) => a.data.x > b.x && a.data.y > b.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(OpAllIntVector2 a, IntVector2 b) => a.data.x < b.x && a.data.y < b.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(OpAllIntVector2 a, IntVector2 b) => a.data.x == b.x && a.data.y == b.y;
        /// <summary>
        /// Written with OR, so it is the exact negation of this type's == and gives the same answer
        /// as OpAny's !=.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(OpAllIntVector2 a, IntVector2 b) => a.data.x != b.x || a.data.y != b.y;
    }
}

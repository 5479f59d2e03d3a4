/*
 * Stores a directed integer segment as start and end points, with equality, hashing and
 * quarter-turn rotation about the origin. Segments with swapped endpoints compare unequal unless
 * both points are the same.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public struct IntLineSegment2 : IEquatable<IntLineSegment2>
    {
        public static readonly IntLineSegment2 Zero = new IntLineSegment2(IntVector2.Zero, IntVector2.Zero);
        
        public IntVector2 start;
        public IntVector2 end;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntLineSegment2(IntVector2 segmentStart, IntVector2 segmentEnd)
        {
            this.start = segmentStart;
            this.end = segmentEnd;
        }

        /// <summary>
        /// True when start equals end, as in Zero.
        /// </summary>
        public bool IsDegenerate
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (start == end);
        }

        /// <summary>
        /// Implemented explicitly, so calling Equals(segment) directly resolves to the object
        /// overload and boxes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        bool IEquatable<IntLineSegment2>.Equals(IntLineSegment2 other) => this == other;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) => obj is IntLineSegment2 other && other == this;
        /// <summary>
        /// Mixes both endpoint hashes, each of which is x ^ y.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() => HashCode.Combine(start.GetHashCode(), end.GetHashCode());

        /// <summary>
        /// Maps each point (x, y) to (-y, x), e.g. (1, 0) to (0, 1). Rotate90CCW maps (x, y) to (y,
        /// -x), so applying one then the other gives back the original.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntLineSegment2 Rotate90CW()
        {
            return new IntLineSegment2(new IntVector2(-start.y, start.x), new IntVector2(-end.y, end.x));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntLineSegment2 Rotate90CCW()
        {
            return new IntLineSegment2(new IntVector2(start.y, -start.x), new IntVector2(end.y, -end.x));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(IntLineSegment2 a, IntLineSegment2 b) => a.start == b.start && a.end == b.end;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(IntLineSegment2 a, IntLineSegment2 b) => a.start != b.start || a.end != b.end;
    }
}

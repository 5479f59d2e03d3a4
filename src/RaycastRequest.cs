/*
 * Holds a ray's start and end points. RequestSegment builds a new Segment2 from them on each read,
 * and the Segment2 constructor copies that segment's From and To.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    public struct RaycastRequest
    {
        public Vector2 From;
        public Vector2 To;

        public Segment2 RequestSegment
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new Segment2(From, To);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RaycastRequest(Vector2 from, Vector2 to)
        {
            this.From = from;
            this.To = to;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RaycastRequest(Segment2 segment)
        {
            this.From = segment.From;
            this.To = segment.To;
        }
    }
}

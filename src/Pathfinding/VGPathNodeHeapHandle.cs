/*
 * Heap entry for a path node that remembers the node's RunningCost at the moment the handle is
 * made. Ordering uses the node's current TotalCost and, on a tie, the remembered running cost, so
 * between equal totals the handle made with the lower running cost sorts first.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public struct VGPathNodeHeapHandle : IComparable<VGPathNodeHeapHandle>, IEquatable<VGPathNodeHeapHandle>
    {
        public readonly VGPathNode Node;
        public readonly Real InsertedWithCost;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VGPathNodeHeapHandle(VGPathNode node)
        {
            Node = node;
            InsertedWithCost = node.RunningCost;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(VGPathNodeHeapHandle other)
        {
            // TotalCost is read from the node at compare time, so it must not change while the
            // entry sits in the heap.
            int result = Node.TotalCost.CompareTo(other.Node.TotalCost);
            if (result == 0)
                result = InsertedWithCost.CompareTo(other.InsertedWithCost);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(VGPathNodeHeapHandle other)
        {
            return ReferenceEquals(Node, other.Node) && InsertedWithCost == other.InsertedWithCost;
        }
    }
}

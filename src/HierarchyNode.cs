using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>A record placed in a hierarchy, with its name, index, number of descendants (Next), parent index and nesting depth.</summary>
    public struct HierarchyNode<TRecord>
    {
        public readonly TRecord Record;
        public readonly string Name;
        public readonly int Index;
        public readonly int Next;
        public readonly int Parent;
        public readonly int Depth;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HierarchyNode(string name, int index, int next, int parent, int depth, TRecord @record)
        {
            Record = @record;
            Name = name;
            Index = index;
            Next = next;
            Parent = parent;
            Depth = depth;
        }
    }
}

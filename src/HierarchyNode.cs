using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>A record placed in a hierarchy, with its name and nesting depth.</summary>
    public struct HierarchyNode<TRecord>
    {
        public readonly TRecord Record;
        public readonly string Name;
        public readonly int Depth;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HierarchyNode(TRecord @record, string name, int depth)
        {
            Record = @record;
            Name = name;
            Depth = depth;
        }
    }
}

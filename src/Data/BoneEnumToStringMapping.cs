/*
 * Pairs a BindableBones value with an array of bone name strings, and both can be freely set.
 * BoneNames is tagged AssetTransformLookup, and its setter keeps the caller's array reference, so
 * later edits to that array show through.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Data
{
    public class BoneEnumToStringMapping
    {
        private BindableBones mBoneRef;
        private string[] mBoneNames;

        public BindableBones BoneRef
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mBoneRef;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mBoneRef = value;
        }
        
        [AssetTransformLookup]
        public string[] BoneNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mBoneNames;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mBoneNames = value;
        }
    }
}

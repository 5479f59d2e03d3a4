/*
 * Ties a BindableSkeletons value to an array of BoneEnumToStringMapping entries, and the array is
 * tagged AssetTransformLookup. Both properties only read and write their fields, and the array is
 * held by reference, so changes the caller makes to it stay visible here.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Data
{
    public class Skeleton
    {
        private BindableSkeletons mBinding;
        private BoneEnumToStringMapping[] mBones;

        public BindableSkeletons Binding
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mBinding; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mBinding = value; }
        }

        [AssetTransformLookup]
        public BoneEnumToStringMapping[] Bones
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mBones; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mBones = value; }
        }
    }
}

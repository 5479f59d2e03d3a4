using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

using Carbon.Core.Collections;

namespace Carbon.Core
{
    /// <summary>
    ///     An instance of DiscreteDataSpool serves to efficiently spool preallocated regions of memory.
    ///     The SpoolRegion method returns a RegionDescriptor providing you with the target buffer, as well
    ///     as the index and start offset of the returned region.
    ///
    ///     When you have finished using the spooled region, you can then surrender it in a manner
    ///     which is guaranteed not to require dynamic memory allocations by calling UnspoolRegion
    ///     with the region you've finished writing to.
    ///
    ///     Unspooling regions is only valid so long as those regions are unspooled in the order in which 
    ///     they were spooled.
    /// </summary>
    public sealed class DiscreteDataSpool
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DiscreteDataSpool(int capacity)
        {
            mBytes   = new byte[capacity];
            mBacklog = new SortedCollection<ulong, RegionDescriptor>();
        }

        #region Overrides

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SpoolRegion(int regionSize, out RegionDescriptor region)
        {
            int next = mOffset + regionSize;
            if (next > mBytes.Length)
            {
                region = null;
                return false;
            }

            region = new RegionDescriptor()
            {
                mIndex  = mHeadIndex++,

                Buffer  = mBytes,
                Offset  = mOffset,
                Size    = regionSize,
            };

            mOffset = next;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnspoolRegion(RegionDescriptor region)
        {
            if (mOffset != region.Offset + region.Size || mHeadIndex != (region.mIndex + 1))
            {
                if (region.mIndex > mHeadIndex || !mBacklog.TryAdd(region.mIndex, region))
                {
                    throw new InvalidOperationException("Only unspools buffers in the order they were spooled.");
                }

                // Its space is freed once the regions spooled after it are unspooled.
                return;
            }

            mOffset = region.Offset;
            mHeadIndex--;
            while (mHeadIndex > 0 && mBacklog.TryGetValue(mHeadIndex - 1, out region))
            {
                mBacklog.Remove(mHeadIndex - 1);
                mOffset = region.Offset;
                mHeadIndex--;
            }
        }

        #endregion

        #region Region Descriptor

        public class RegionDescriptor
        {
            internal ulong       mIndex;

            private byte[]       mBuffer;
            private int          mOffset;
            private int          mSize;

            #region Properties

            public byte[]       Buffer          { [MethodImpl(MethodImplOptions.NoInlining)] get { return mBuffer; } [MethodImpl(MethodImplOptions.NoInlining)] internal set { mBuffer = value; } }
            public int          Offset          { [MethodImpl(MethodImplOptions.NoInlining)] get { return mOffset; } [MethodImpl(MethodImplOptions.NoInlining)] internal set { mOffset = value; } }
            public int          Size            { [MethodImpl(MethodImplOptions.NoInlining)] get { return mSize; } [MethodImpl(MethodImplOptions.NoInlining)] internal set { mSize = value; } }

            #endregion
        }

        #endregion

        #region Member Data

        private readonly byte[]                                         mBytes;
        private readonly Queue<RegionDescriptor>                        mSpool;
        private readonly SortedCollection<ulong,RegionDescriptor>       mBacklog;

        private ulong                                                   mHeadIndex;
        private int                                                     mOffset;

        #endregion
    }
}

using System.Runtime.CompilerServices;
using System.Threading;

namespace Carbon.Core
{
    /// <summary>
    /// Holds two object slots. A writer fills the write slot through Set or GetWriteRef, and Swap
    /// exchanges the slots under a writer lock. Readers bracketed by Acquire and Release therefore
    /// see a read slot that does not change under them. Both slots start out null.
    /// </summary>
    public sealed class DoubleBuffered<T>
    {
        #region Globals

        /// <summary>
        /// A value of -1 makes the lock calls wait without a time limit.
        /// </summary>
        private const int           kRWLockTimeout = -1;
        private const int           kReadSlot = 0;
        private const int           kWriteSlot = 1;

        private object[]            mSlots = { null, null };
        private ReaderWriterLock    mLock = new ReaderWriterLock();

        #endregion

        #region Member Interface

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetWriteRef()
        {
            return (T)mSlots[kWriteSlot];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Set(T obj)
        {
            mSlots[kWriteSlot] = obj;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Acquire()
        {
            // The reader lock stays held after this returns. Each Acquire needs a matching Release
            // on the same thread, or Swap waits forever.
            mLock.AcquireReaderLock(kRWLockTimeout);
            return (T)mSlots[kReadSlot];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            mLock.ReleaseReaderLock();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Swap()
        {
            mLock.AcquireWriterLock(kRWLockTimeout);

            var obj                     = mSlots[kReadSlot];
            mSlots[kReadSlot]           = mSlots[kWriteSlot];
            mSlots[kWriteSlot]          = obj;

            mLock.ReleaseWriterLock();
        }

        #endregion
    }
}

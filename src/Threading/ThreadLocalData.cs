/*
 * Keeps one value per managed thread in two parallel fixed-size arrays: mThreadIDs records which
 * thread owns each slot and mThreadData holds that slot's value. Reads and writes locate the
 * caller's slot with FindThreadIndex. The first write from a thread claims the first free slot
 * under a lock on mThreadIDs, and once every slot is taken any further new thread gets an
 * exception. No member here gives a slot back; ClearLocalValue only resets the value, so the
 * thread keeps its slot.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Carbon.Core.Threading
{
    /// <summary>
    /// Helper class to allocate thread-local data. Since 'ThreadStatic' and 'ThreadLocal' are
    /// extremely slow, data is stored in a fixed amount of thread-local slots.
    ///
    /// A fast lookup is done first, attempting to find the stored existing thread value
    /// by linearly searching the optimistic set of slots (currently one)
    ///
    /// When that initial search fails, a slower check is done, iterating over all
    /// thread IDs to see if it exists. 
    ///
    /// When that first slow search fails, an expanding slot search is made to find
    /// a valid slot.
    ///
    /// If no valid slot is found, an exception is thrown. </summary>
    public sealed class ThreadLocalData<TData>
    {
        private const int kDefaultMaxThreads      = 2;
        private const bool kDefaultTrackAllValues = false;

        /// <summary>
        /// A slot whose ID equals this value is free and can be claimed by the Value setter.
        /// </summary>
        private const int kInvalidThreadID        = -1;
        /// <summary>
        /// Returned by FindThreadIndex when the calling thread owns no slot.
        /// </summary>
        private const int kInvalidSlotID          = -1;
        
        private readonly int mNumSupportedThreads;
        private readonly int[] mThreadIDs;
        private readonly TDataContext[] mThreadData;

        private readonly bool mTrackAllValues;

        /// <summary>
        /// Thrown by the Value getter when the calling thread has never assigned a value; it
        /// carries that thread's ID.
        /// </summary>
        public sealed class UninitializedValueException : Exception
        {
            /// <summary>
            /// Managed thread ID that tried to read an uninitialized value.
            /// </summary>
            public int ManagedThreadID { get; set; }
        }

        /// <summary>
        /// Per-slot record whose OwnerThreadID mirrors the ID stored in mThreadIDs at the same
        /// index.
        /// </summary>
        private class TDataContext
        {
            public int OwnerThreadID;
            public TData Value;
        }


        public ThreadLocalData(int maxThreads = kDefaultMaxThreads, bool trackAllValues = kDefaultTrackAllValues)
        {
            mNumSupportedThreads = maxThreads;
            mTrackAllValues = trackAllValues;
            mThreadIDs = new int[maxThreads];
            mThreadData = new TDataContext[maxThreads];
            for (int i = 0; i < maxThreads; ++i)
            {
                mThreadIDs[i] = kInvalidThreadID;
                mThreadData[i] = new TDataContext { OwnerThreadID = kInvalidThreadID };
            }
        }

        public delegate void ValueCreatedHandler();
        
        /// <summary>
        /// Stays true once the calling thread has claimed a slot, even after ClearLocalValue has
        /// reset its value to default.
        /// </summary>
        public bool IsValueCreated
        {
            get
            {
                int index = FindThreadIndex(Thread.CurrentThread.ManagedThreadId);
                return (index != kInvalidSlotID);
            }
        }

        public event ValueCreatedHandler OnValueCreated;

        /// <summary>Value of the thread local storage for the current thread.</summary>
        public TData Value
        {
            // No lock is taken here: only the calling thread ever writes its own ID into a slot,
            // so finding that ID means this thread claimed the slot earlier.
            get
            {
                int currentThreadID = Thread.CurrentThread.ManagedThreadId;
                int slotId = FindThreadIndex(currentThreadID);
                if (slotId == kInvalidSlotID)
                {
                    var exception = new UninitializedValueException();
                    exception.ManagedThreadID = currentThreadID;
                    throw exception;                    
                }
                return mThreadData[slotId].Value;
            }
            set
            {
                // The event fires on every assignment, including overwrites of an existing value,
                // and it fires before any slot is claimed.
                if ( this.OnValueCreated != null )
                {
                    this.OnValueCreated();
                }
                
                int currentThreadID = Thread.CurrentThread.ManagedThreadId;
                int currentThreadIndex = FindThreadIndex(currentThreadID);

                // assign thread ID if unassigned
                if (currentThreadIndex == kInvalidSlotID)
                {
                    // The scan for a free slot and the write of the ID happen under one lock, so
                    // two new threads cannot claim the same slot.
                    lock (mThreadIDs)
                    {
                        for (int i = 0; i < mNumSupportedThreads; ++i)
                        {
                            if (mThreadIDs[i] == kInvalidThreadID)
                            {
                                mThreadIDs[i] = currentThreadID;
                                currentThreadIndex = i;
                                break;
                            }
                        }

                        // Example: with two slots that are both owned, a third thread finds no
                        // free entry and gets this exception, and its value is not stored.
                        if (currentThreadIndex == kInvalidSlotID)
                        {
                            throw new InvalidOperationException(String.Format("Exceeded maximum number of thread data slots ({0}).", mNumSupportedThreads));
                        }

                        mThreadData[currentThreadIndex].OwnerThreadID = currentThreadID;
                    }
                }

                // This is written outside the lock because only the owning thread writes the value
                // of its own slot.
                mThreadData[currentThreadIndex].Value = value;
            }
        }
        
        /// <summary>
        /// Returns a new list holding the value of every claimed slot in slot order, including
        /// defaults left by ClearLocalValue; later changes to the slots don't alter the returned
        /// list.
        /// </summary>
        public IList<TData> Values
        {
            get
            {
                List<TData> values = new List<TData>();
                lock (mThreadIDs)
                {
                    for (int i = 0; i < mNumSupportedThreads; ++i)
                    {
                        if (mThreadIDs[i] != kInvalidThreadID)
                        {
                            values.Add(mThreadData[i].Value);
                        }
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Assigns the value of the thread local data slot to 'null'
        /// </summary>
        public void ClearLocalValue()
        {
            lock (mThreadIDs)
            {
                // Does nothing for a thread that has never set a value.
                int currentThreadIndex = FindThreadIndex(Thread.CurrentThread.ManagedThreadId);
                if (currentThreadIndex == kInvalidSlotID)
                    return;
                
                mThreadData[currentThreadIndex].Value = default(TData);
            }
            
        }

        
        /// <summary>
        /// Find the thread local slot for the given managed thread ID and return
        /// the index to it (used by the mThreadIDs and mThreadData arrays)
        /// </summary>
        private int FindThreadIndex(int currentThreadID)
        {
            // There is no guarantee that Thread's ManagedThreadId is non-zero, so
            // fail loudly if it is.
            if (currentThreadID == 0)
                throw new Exception("Unexpected assumptions about ManagedThreadID.");
            
            // Fast check: Optimistic checking

            if (mThreadIDs[0] == currentThreadID)
                return 0;

            // Medium check: Iterate over all possible thread data

            for (int i = 0; i < mNumSupportedThreads; ++i)
            {
                if (mThreadIDs[i] == currentThreadID)
                    return i;
            }
            
            // The setter treats this result as the signal to claim a new slot for the thread.
            return kInvalidSlotID;
        }
    }
}

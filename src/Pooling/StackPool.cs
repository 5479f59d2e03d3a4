using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using System;
using Carbon.Core.Debugging;

namespace Carbon.Core.Pooling
{
    /// <summary>
    /// Manually expanded and contracted pool implemented via a stack. This is a good
    /// implementation choice if your client code uses pooled objects in scoped contexts, e.g.
    /// single frame calls and the such. It can also be used when the client doesn't know when/same
    /// frame the object will be returned to the server but you preallocate enough objects to satisfy
    /// the largest number of handles a client will ever take. Those objects are then passed off
    /// throughout the system and assigned as state to other objects, with the expectation that
    /// after a fixed amount of time, by the time the pool runs out of objects the earliest objects
    /// have been returned to the pool to be reused. This is very much the best way in-game to do
    /// events, working with buffers (e.g. a pool of large byte buffers);
    /// </summary>
    /// <remarks>
    /// When a client uses the more complex object lifetime logic possible with
    /// a <see cref="StackPool{T}"/> please log
    /// acquisition context per use to provide useful diagnostics in the event the pool empties out.
    /// </remarks>
    public class StackPool<T> : IMeasureablePool, IObjectPool<T>, IObjectPool where T : class
    {
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mName;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mName = value;
        }

        public int PoolSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mStackPool.Count;
        }

        public delegate T ObjectBuilder();

        protected readonly object mLock = new object();
        private readonly ObjectBuilder mObjectBuilder;
        internal Stack<T> mStackPool;
        private int mHighWaterMarkGrowth;
        private int mTotalManagedObjects;
        private string mName;
        private readonly Action<T> mReleaseAction;

        /// <summary> An empty pool; Initialize sizes and fills it. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StackPool()
            : this(0, 0, null, null)
        {
        }

        /// <summary> An empty pool with room for capacity objects that the caller pushes itself; it does not grow. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StackPool(int capacity)
            : this(0, 0, null, null)
        {
            mStackPool = new Stack<T>(capacity);
        }

        /// <summary> A pool filled with poolSize objects that grows by highWaterMarkGrowth when it runs dry. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StackPool(int poolSize, int highWaterMarkGrowth)
            : this(poolSize, highWaterMarkGrowth, null, null)
        {
        }

        /// <summary> An empty pool that grows by highWaterMarkGrowth and runs releaseAction on each released object. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StackPool(int highWaterMarkGrowth, Action<T> releaseAction)
            : this(0, highWaterMarkGrowth, null, releaseAction)
        {
        }

        /// <summary> A pool filled with poolSize objects made by objectBuilder (by default the parameterless constructor of T). </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StackPool(int poolSize, int highWaterMarkGrowth, ObjectBuilder objectBuilder, Action<T> releaseAction)
        {
            mName = typeof(T).Name;
            mObjectBuilder = objectBuilder ?? Activator.CreateInstance<T>;
            mReleaseAction = releaseAction;
            Initialize(poolSize, highWaterMarkGrowth);
        }

        /// <summary> Total number of objects the pool manages, reserved or not. </summary>
        public int Capacity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mTotalManagedObjects;
        }

        /// <summary> Adds numToAdd new objects to the pool. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Grow(int numToAdd)
        {
            lock (mLock)
            {
                mTotalManagedObjects += numToAdd;
                ExpandPool(numToAdd);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Get() => Reserve();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GiveBack(T released) => Release(released);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(int poolSize, int highWaterMarkGrowth, bool registerPoolMetrics = true)
        {
            mStackPool = new Stack<T>(poolSize);
            mHighWaterMarkGrowth = highWaterMarkGrowth;
            mTotalManagedObjects = poolSize;
            ExpandPool(poolSize);
        }

        /// Remove all objects from the pool and shut it down.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Shutdown()
        {
            if (mStackPool.Count != mTotalManagedObjects)
            {
                Debug.LogWarning(
                    string.Format(
                        "Pool {0} is shutting down with {1} of {2} objects unreturned.", Name,
                        mTotalManagedObjects - mStackPool.Count, mTotalManagedObjects));
            }

            mStackPool.Clear();
            mStackPool = null;
            mTotalManagedObjects = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AllPooledObjectReturned()
        {
            return mStackPool.Count == mTotalManagedObjects;
        }

        ///<summary> Adds more objects to the pool. Note expects that no one is double dipping on allocation in to two pools. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExpandPool(int numToAdd)
        {
            for (int i = 0; i < numToAdd; i++)
            {
                T newObj = mObjectBuilder();
                mStackPool.Push(newObj);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Reserve()
        {
            return Reserve(false);
        }

        /// <summary> Reserves an object, growing the pool by the high water mark growth when it is empty. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Reserve(bool suppressWarnings)
        {
            T result;
            lock (mLock)
            {
                if (mStackPool.Count == 0)
                {
                    int oldTotal = mTotalManagedObjects;
                    mTotalManagedObjects += mHighWaterMarkGrowth;
                    ExpandPool(mHighWaterMarkGrowth);
                    if (!suppressWarnings)
                    {
                        // This means the pool has grown. Monitor value and bump up a level if in a memory constrained environment (tools, etc.).
                        Debug.LogWarning(string.Format(
                                             "Expanded {0} pool from {1} to {2} total instances. Please monitor usage and increase base pool size to reduce \"high traffic\" resizes or manage with a function pointer size checker that is not a pool manager branching the release level on an env variable externally (which discloses complexity to utility clients).",
                                             Name, oldTotal, mTotalManagedObjects));
                    }
                }

                result = mStackPool.Pop();
                OnReserved(result);
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnReserved(T reserved)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnReleased(T released)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        object IObjectPool.Reserve()
        {
            return Reserve(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryReserve(out T reserved)
        {
            reserved = null;
            if (mStackPool == null || mStackPool.Count <= 0)
            {
                return false;
            }

            lock (mLock)
            {
                if (mStackPool.Count <= 0)
                {
                    Debug.LogWarning(string.Format("Expanding {0} pool", GetType().Name));
                    mStackPool.Push(mObjectBuilder());
                    mTotalManagedObjects++;
                }

                reserved = mStackPool.Pop();
                OnReserved(reserved);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release(T released)
        {
            mReleaseAction?.Invoke(released);
            OnReleased(released);
            lock (mLock)
            {
                mStackPool.Push(released);
            }
        }

        // Releases a whole range of reserved objects under a single lock.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseRange(global::Carbon.Core.Collections.Collection<object> reservedRange)
        {
            lock (mLock)
            {
                foreach (var released in reservedRange)
                {
                    mReleaseAction?.Invoke((T)released);
                    OnReleased((T)released);
                    mStackPool.Push((T)released);
                }
            }
        }

        /// <see cref="IObjectPool.Release"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IObjectPool.Release(object released)
        {
            Release((T)released);
        }
    }
}

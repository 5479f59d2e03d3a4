using System.Runtime.CompilerServices;

namespace Carbon.Core.Pooling
{
    /// <summary>
    /// Generic base class for objects that need efficient statically shared pools. Do not
    /// use for any object types than can efficiently be managed by runtime pools.
    /// </summary>
    public abstract class StaticallyPooledObjectBase<T> where T : StaticallyPooledObjectBase<T>
    {
        private static global::Carbon.Core.Pooling.StackPool<T> sPool;

        protected abstract void OnReturnToPool();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool(int poolCapacity, int poolGrowthAmount)
        {
            if (sPool != null)
            {
                return;
            }

            sPool = new StackPool<T>();
            sPool.Initialize(poolCapacity, poolGrowthAmount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            sPool.Shutdown();
            sPool = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static T ReserveFromPool()
        {
            return sPool.Reserve();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            OnReturnToPool();
            sPool.Release((T)this);
        }
    }
}

/*
 * Keeps one object pool per type and sizes those pools from per-type configurations.
 * Configurations are resolved to runtime types when the manager is built. SetUp then creates a
 * StackPool for each configured type with a nonzero size by calling the generic CreateAndAddPool
 * through reflection. ReserveObject and ReleaseObject route objects to the pool registered for
 * their exact type; with no pool, reserving constructs a fresh object and releasing logs a
 * warning. TearDown shuts every registered pool down.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Carbon.Core.Debugging;
using Carbon.Core.Services;
using TypePair = Carbon.Core.Collections.KeyValueTuple<System.Type, System.Type>;

namespace Carbon.Core.Pooling
{
    public sealed partial class PoolManager : IMeasureablePool, ISetUp
    {
        /// <summary>
        /// GetMethod by name finds the open generic CreateAndAddPool; SetUp closes it over each
        /// configured type with MakeGenericMethod.
        /// </summary>
        private static readonly MethodInfo sCreateAndAddPoolMethod =
            typeof(PoolManager).GetMethod(nameof(CreateAndAddPool));

        /// <summary> Contains all registered pools (both from defaults and configurations). </summary>
        private readonly Dictionary<Type, IObjectPool> mPools = new Dictionary<Type, IObjectPool>();

        /// <summary>
        /// Keyed by each configuration's resolved type, so two configurations for the same type
        /// leave only the last one read.
        /// </summary>
        private readonly Dictionary<Type, PoolConfiguration> mPoolConfigs = new Dictionary<Type, PoolConfiguration>();
        private readonly int mDefaultPoolSize;

        /// <summary> A manager whose pools hold PooledEventConstants.kDefaultPoolSize objects unless a configuration asks for more. </summary>
        public PoolManager(IEnumerable<PoolConfiguration> poolConfigs)
        {
            // This default is the floor for every pool this manager creates; a configuration can
            // only raise it.
            mDefaultPoolSize = PooledEventConstants.kDefaultPoolSize;
            foreach (var poolConfig in poolConfigs)
            {
                poolConfig.ResolveType();
                // A null ResolvedType used as a Dictionary key throws ArgumentNullException, so
                // every configuration must resolve to a type here.
                mPoolConfigs[poolConfig.ResolvedType] = poolConfig;
            }
        }

        public void AddPool<TObject>(StackPool<TObject> pool) where TObject : class
        {
            // Replaces any pool already registered for the type, so later registrations win.
            mPools[typeof(TObject)] = pool;
        }

        public StackPool<TObject> CreateAndAddPool<TObject>() where TObject : class, IReleasable, new()
        {
            var objType = typeof(TObject);
            // If there are any explicitly specified pool memory allocation overrides, retrieve them.
            int pooledCount = mDefaultPoolSize;
            PoolConfiguration poolConfig;
            if (mPoolConfigs.TryGetValue(objType, out poolConfig))
            {
                // A configured size only wins when it exceeds the default; smaller sizes are
                // ignored with no warning.
                if (poolConfig.PoolSize > pooledCount)
                {
                    Debug.LogWarning(objType.Name + " pool size overridden per config file");
                    pooledCount = poolConfig.PoolSize;
                }
            }

            // For example, a pool of 64 grows by 32 each time it runs dry, while a pool of 500
            // grows by the capped 100.
            int growthAmount = CalculatePoolGrowth(pooledCount);
            var pool = new StackPool<TObject>();
            // Passes false for registerPoolMetrics; the pool is filled with pooledCount objects
            // right away.
            pool.Initialize(pooledCount, growthAmount, false);
            AddPool<TObject>(pool);
            return pool;
        }

        /// Prepares <see cref="PooledTypeAttribute"/> pools according to specified <see cref="PoolConfiguration"/> ahead of time.
        public void SetUp()
        {
            var processedPooledTypes = new HashSet<TypePair>(50);
            foreach (var pair in mPoolConfigs)
            {
                var type = pair.Value.ResolvedType;

                // Zero size configurations create no pool.
                if (pair.Value.PoolSize == 0 || !processedPooledTypes.Add(new TypePair(type, pair.Key)))
                {
                    continue;
                }
                // MakeGenericMethod throws ArgumentException if the type breaks CreateAndAddPool's
                // constraints: it must be a class implementing IReleasable with a public
                // parameterless constructor.
                var genMethod = sCreateAndAddPoolMethod.MakeGenericMethod(type);
                genMethod.Invoke(this, null);
            }
        }

        /// <see cref="SetUp"/>
        public void TearDown()
        {
            foreach (var sub in mPools)
            {
                // The pools stay in mPools after shutdown; Shutdown nulls each pool's stack, so
                // reserving from them afterwards is not expected.
                sub.Value.Shutdown();
            }
        }

        public TObject ReserveObject<TObject>() where TObject : class, IReleasable, new()
        {
            IObjectPool objPool = GetPool(typeof(TObject));
            TObject resultObj;
            // Types with no pool are not pooled at all: each call constructs a new object.
            if (objPool == null)
            {
                resultObj = new TObject();
            }
            else
            {
                var queueingStackPool = objPool as StackPool<TObject>;
                // A typed StackPool is reserved directly; any other IObjectPool goes through its
                // untyped Reserve and a cast, which throws if the pool holds another type.
                resultObj = queueingStackPool == null ? (TObject)objPool.Reserve() : queueingStackPool.Reserve();
            }

            return resultObj;
        }

        /// <summary> Releases an object to the pool of its type. </summary>
        public void ReleaseObject(IReleasable obj)
        {
            if (obj == null)
            {
                return;
            }

            var objType = obj.GetType();
            IObjectPool objectPool;
            // The lookup uses the object's runtime type, so an object whose pool is registered
            // only under a base type is not returned to it.
            if (mPools.TryGetValue(objType, out objectPool))
            {
                objectPool.Release(obj);
            }
            else
            {
                Debug.LogWarning(
                    $"Released {objType.Name} outside the PoolController; adding it to its pool is ideal..");
            }
        }

        public PoolConfiguration GetPoolConfig<TObject>() where TObject : class, IReleasable, new()
        {
            Type cfgKey = GetPoolConfigTypeKey<TObject>();
            PoolConfiguration cfg;
            // The key may be a base type, so a configuration for a base class also applies to its
            // subclasses.
            return cfgKey != null && mPoolConfigs.TryGetValue(cfgKey, out cfg) ? cfg : null;
        }

        /// <summary> Finds the configuration key for the type, which is the type itself or one of its base types. </summary>
        private Type GetPoolConfigTypeKey<TObject>() where TObject : class, IReleasable, new()
        {
            var objType = typeof(TObject);
            while (objType != null)
            {
                if (mPoolConfigs.ContainsKey(objType))
                {
                    return objType;
                }

                // The walk ends after System.Object, whose BaseType is null, and then returns
                // null.
                objType = objType.BaseType;
            }

            return null;
        }

        /// <summary> Incresed by 50% or an absolute value each time we hit the high water mark. </summary>
        private static int CalculatePoolGrowth(int poolSize)
        {
            // Half the size, rounded down, then clamped to the range 10 to 100: a size of 8 gives
            // 4, which becomes 10.
            int growAmount = (int)Math.Floor(poolSize * 0.5f);
            growAmount = Math.Max(growAmount, 10);
            growAmount = Math.Min(growAmount, 100);
            return growAmount;
        }
        
        private IObjectPool GetPool(Type type)
        {
            IObjectPool pool;
            // Returns null when no pool exists, which ReserveObject treats as "construct without
            // pooling".
            return mPools.TryGetValue(type, out pool) ? pool : null;
        }
    }
}

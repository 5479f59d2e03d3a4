/*
 * Base for delegate wrappers that share one static StackPool of TDelegate. Initialize creates the
 * pool with 50 slots and a growth step of 10, and ShutdownPooledDelegate drops it.
 */
using System;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Delegates
{
	/// <summary>
	/// A base class that can be used to pool delegates to avoid extra GC from re-binding every frame
	/// </summary>
	public abstract class PooledDelegateBase<TDelegate> : IReleasable
		where TDelegate : class
	{
		private const int kPoolSize = 50;
		private const int kHighWatermarkGrowth = 10;
		
		/// <summary>
		/// This field is static inside a generic class, so each closed TDelegate type has its own
		/// pool. It is null before Initialize runs and again after shutdown.
		/// </summary>
		private static StackPool<TDelegate> sDelegatePool;
		
		protected abstract void OnPoolObjectReleased();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Initialize()
		{
			sDelegatePool = new StackPool<TDelegate>(kPoolSize, kHighWatermarkGrowth);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ShutdownPooledDelegate()
		{
			sDelegatePool = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected static TDelegate Reserve()
		{
			return sDelegatePool.Reserve();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Release()
		{
			OnPoolObjectReleased();
			sDelegatePool.Release(this as TDelegate);
		}
	}
}

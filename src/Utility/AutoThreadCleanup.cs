using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Carbon.Core.Utility
{
	/// <summary>
	/// For reasons that are still largely unexplained to me, .NET supplies no 'OnThreadExit' or similar 
	/// functionality. This can definitely be useful for clean-up tasks that need to happen when a thread exits. 
	/// 
	/// This class achieves such a hook by using thread-static storage pointing to an inner finalizer class.
	/// .NET's GC will automatically call Finalize on any objects when they are no longer in use by the application.
	/// This means that a thread-static instance of CleanupFinalizer will have its Finalize called when that thread 
	/// exits.
	/// </summary>
	public static class AutoThreadCleanup
	{
		/// <summary>
		/// Designates a method that should be called when the current thread finishes running.
		/// </summary>
		public delegate void ThreadCleanup();
		
		private class CleanupFinalizer
		{
			public ThreadCleanup OnFinalize;
			public HashSet<ThreadCleanup> CleanupSet;

			[MethodImpl(MethodImplOptions.NoInlining)]
			~CleanupFinalizer()
			{
				OnFinalize?.Invoke();
			}
		}

		private static LocalDataStoreSlot FinalizerSlot;

		/// <summary>
		/// Requests that the current thread call the provided Cleanup method when it exits.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AddCleanup(ThreadCleanup cleanup)
		{
			var finalizerStorage = (CleanupFinalizer)Thread.GetData(FinalizerSlot);

			if (finalizerStorage == null)
			{
				finalizerStorage = new CleanupFinalizer
				{
					OnFinalize = delegate
					{
						foreach (var innerCleanup in finalizerStorage.CleanupSet)
						{
							innerCleanup();
						}
					},
					
					CleanupSet = new HashSet<ThreadCleanup> {cleanup}
				};

				Thread.SetData(FinalizerSlot, finalizerStorage);
			}
			else
			{
				finalizerStorage.CleanupSet.Add(cleanup);
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RemoveCleanup(ThreadCleanup cleanup)
		{
			var finalizerStorage = (CleanupFinalizer) Thread.GetData(FinalizerSlot);

			finalizerStorage?.CleanupSet.Remove(cleanup);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static AutoThreadCleanup()
		{
			FinalizerSlot = Thread.AllocateDataSlot();
		}
	}
}

/*
 * Stack-backed pool that resets instances through ResetInstance both when they are reserved and
 * when they are released. Initialize creates the instances.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Core.Pooling
{
	public class ObjectPool<T> : StackPool<T> where T : class
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			CreateInstances();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnReserved(T reserved)
		{
			ResetInstance(reserved);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnReleased(T released)
		{
			ResetInstance(released);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ReleaseAll()
		{
			// Loops over a copy, so the loop is unaffected if ReleaseInstance changes
			// ReservedObjects.
			Stack<T> reservedCopy = new Stack<T>(ReservedObjects);

			foreach (T reservedObject in reservedCopy)
			{
				ReleaseInstance(reservedObject);
			}

			Collection<T> instancesToRecycle = GetInstancesForRecycling();

			// Queues recycling candidates from the last index down to the first.
			for (int i = instancesToRecycle.Count - 1; i >= 0; --i)
			{
				T recycledObject = instancesToRecycle[i];
				QueueObjectForRecycling(recycledObject);
			}
		}
	}
}

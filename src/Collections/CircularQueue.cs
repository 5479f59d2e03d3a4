/*
 * Keeps a list of items and a cursor that cycles through them, so a caller can step round-robin
 * over a set that is replaced wholesale from time to time. MakeEqual swaps in a new set, reports
 * whether it differs and keeps the cursor in range. Clear raises ObjectsRemoved with the items
 * before dropping them. Read Current only while the list is non-empty, since it indexes the list
 * directly.
 */
#define FEATURE_RELIABILITY_CONTRACTS
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;

namespace Carbon.Core.Collections;

public sealed class CircularQueue<T>
{
	private List<T> mInternalList;

	/// <summary>
	/// Scratch list that MakeEqual reuses to hold the previous contents; it is empty between calls.
	/// </summary>
	private List<T> mWorkingBuffer;

	private int mCurIndex;

	private Action<ICollection<T>> mObjectsAdded;

	private Action<ICollection<T>> mObjectsRemoved;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public CircularQueue()
	{
		mInternalList = new List<T>();
		mWorkingBuffer = new List<T>();
	}

	public int Count
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mInternalList.Count;
		}
	}

	public event Action<ICollection<T>> ObjectsRemoved
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		add
		{
			// Lock-free subscribe: the handler is combined onto the value last seen and stored
			// only if the field still holds that value, retrying when another thread changed it in
			// between.
			Action<ICollection<T>> action = this.mObjectsRemoved;
			Action<ICollection<T>> action2;
			do
			{
				action2 = action;
				Action<ICollection<T>> value2 = (Action<ICollection<T>>)Delegate.Combine(action2, value);
				action = Interlocked.CompareExchange(ref this.mObjectsRemoved, value2, action2);
			}
			while ((object)action != action2);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		remove
		{
			Action<ICollection<T>> action = this.mObjectsRemoved;
			Action<ICollection<T>> action2;
			do
			{
				action2 = action;
				Action<ICollection<T>> value2 = (Action<ICollection<T>>)Delegate.Remove(action2, value);
				action = Interlocked.CompareExchange(ref this.mObjectsRemoved, value2, action2);
			}
			while ((object)action != action2);
		}
	}

	public event Action<ICollection<T>> ObjectsAdded
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		add
		{
			Action<ICollection<T>> action = this.mObjectsAdded;
			Action<ICollection<T>> action2;
			do
			{
				action2 = action;
				Action<ICollection<T>> value2 = (Action<ICollection<T>>)Delegate.Combine(action2, value);
				action = Interlocked.CompareExchange(ref this.mObjectsAdded, value2, action2);
			}
			while ((object)action != action2);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		remove
		{
			Action<ICollection<T>> action = this.mObjectsAdded;
			Action<ICollection<T>> action2;
			do
			{
				action2 = action;
				Action<ICollection<T>> value2 = (Action<ICollection<T>>)Delegate.Remove(action2, value);
				action = Interlocked.CompareExchange(ref this.mObjectsAdded, value2, action2);
			}
			while ((object)action != action2);
		}
	}

	public T Current
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mInternalList[mCurIndex];
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool MoveNext()
	{
		if (mInternalList.Count == 0)
		{
			return false;
		}
		// Wraps from the last index back to 0, so with 3 items the cursor goes 0, 1, 2, 0. The
		// method returns false only for an empty list and leaves the cursor alone in that case.
		mCurIndex = (mCurIndex + 1) % mInternalList.Count;
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool MakeEqual(ICollection<T> otherCollection)
	{
		// The old contents go into the scratch buffer before the list is refilled, so the new
		// items can be compared with them position by position.
		mWorkingBuffer.AddRange(mInternalList);
		mInternalList.Clear();
		mInternalList.AddRange(otherCollection);
		// A count change is reported as changed at once. The cursor stays where it is while still
		// in range and is otherwise reset; with [a,b,c] and cursor 2, MakeEqual([a,b]) returns
		// true and moves the cursor to 0.
		if (mInternalList.Count != mWorkingBuffer.Count)
		{
			mWorkingBuffer.Clear();
			if (mCurIndex >= mInternalList.Count)
			{
				mCurIndex = 0;
			}
			return true;
		}
		bool changed = false;
		for (int i = 0; i < mInternalList.Count; i++)
		{
			// Order matters, so [a,b] against [b,a] counts as changed. object.Equals treats two
			// nulls as equal.
			if (!object.Equals(mInternalList[i], mWorkingBuffer[i]))
			{
				changed = true;
				break;
			}
		}
		mWorkingBuffer.Clear();
		if (mCurIndex >= mInternalList.Count)
		{
			mCurIndex = 0;
		}
		return changed;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Clear()
	{
		if (mInternalList.Count != 0)
		{
			// Handlers see the items still in the list, since clearing follows the call.
			if (this.mObjectsRemoved != null)
			{
				this.mObjectsRemoved(mInternalList);
			}
			mInternalList.Clear();
		}
	}
}

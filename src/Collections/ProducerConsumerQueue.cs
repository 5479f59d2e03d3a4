#define FEATURE_RELIABILITY_CONTRACTS
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;

namespace Carbon.Core.Collections;

public class ProducerConsumerQueue<T>
{
	private T[] mSlots;

	private int mReadIndex;

	private int mWriteIndex;

	public int Count
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mSlots.Length - 1 - Thread.VolatileRead(ref mReadIndex) + Thread.VolatileRead(ref mWriteIndex);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Enqueue(T value)
	{
		T obj = default(T);
		if (obj == null)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value", "You cannot enqueue null on ProducerConsumerQueue<T>!");
			}
		}
		else if (value.Equals(default(T)))
		{
			throw new ArgumentNullException("value", "You cannot enqueue the default value of T on ProducerConsumerQueue<T>!");
		}
		if (!CanWrite())
		{
			return false;
		}
		mSlots[mWriteIndex] = value;
		mWriteIndex = NormalizeIndex(mWriteIndex + 1);
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Dequeue(out T value)
	{
		if (!CanRead())
		{
			value = default(T);
			return false;
		}
		value = mSlots[mReadIndex];
		mSlots[mReadIndex] = default(T);
		mReadIndex = NormalizeIndex(mReadIndex + 1);
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Clear()
	{
		mReadIndex = default(T) == null ? mSlots.Length : 0;
		mWriteIndex = 0;
		Array.Clear(mSlots, 0, mSlots.Length);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool CanRead()
	{
		int num = mReadIndex - Thread.VolatileRead(ref mWriteIndex);
		if (num != 1)
		{
			return num > 1;
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool CanWrite()
	{
		int readIndex = mReadIndex;
		int num = mWriteIndex - readIndex;
		if (num != -1)
		{
			return num < -1;
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private int NormalizeIndex(int index)
	{
		if (index >= mSlots.Length)
		{
			return 0;
		}
		if (index < 0)
		{
			return mSlots.Length - 1;
		}
		return index;
	}
}

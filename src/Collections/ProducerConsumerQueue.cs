/*
 * Passes values from a producer thread to a consumer thread through a fixed ring, without locks.
 * Enqueue alone moves mWriteIndex and Dequeue alone moves mReadIndex. Each side publishes its own
 * index with Volatile.Write and reads the other side's with Volatile.Read. This keeps a slot from
 * being read before it is filled, or refilled before it is emptied.
 */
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

	private const int kDefaultCapacity = 32;

	/// <summary> A single-producer single-consumer ring of kDefaultCapacity values; one slot stays free to tell full from empty. </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public ProducerConsumerQueue()
	{
		// 33 slots hold at most 32 values.
		mSlots = new T[kDefaultCapacity + 1];
	}

	/// <summary> Adds value unless maxBacklog values are already waiting or the ring is full. </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool TryProduce(int maxBacklog, T value)
	{
		// maxBacklog 4 with 4 values waiting returns false without touching the ring; values above
		// 32 add nothing, since the ring itself is then the limit.
		return Count < maxBacklog && Enqueue(value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool TryConsume(out T value)
	{
		return Dequeue(out value);
	}

	public int Count
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// Adding the length keeps the difference non-negative: write 2 and read 30 give (2 -
			// 30 + 33) % 33 = 5.
			return (Volatile.Read(ref mWriteIndex) - Volatile.Read(ref mReadIndex) + mSlots.Length) % mSlots.Length;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Enqueue(T value)
	{
		if (value == null)
		{
			throw new ArgumentNullException("value", "You cannot enqueue null on ProducerConsumerQueue<T>!");
		}
		if (!CanWrite())
		{
			return false;
		}
		// The value is stored before the index is published, so the consumer never sees the new
		// index ahead of the value.
		mSlots[mWriteIndex] = value;
		Volatile.Write(ref mWriteIndex, NormalizeIndex(mWriteIndex + 1));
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
		// The slot is cleared before it is released, so the queue holds no reference to consumed
		// values.
		mSlots[mReadIndex] = default(T);
		Volatile.Write(ref mReadIndex, NormalizeIndex(mReadIndex + 1));
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Clear()
	{
		// Uses plain writes, outside the volatile hand-off, so nothing here coordinates with a
		// producer or consumer that is running.
		mReadIndex = 0;
		mWriteIndex = 0;
		Array.Clear(mSlots, 0, mSlots.Length);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool CanRead()
	{
		return mReadIndex != Volatile.Read(ref mWriteIndex);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool CanWrite()
	{
		// The ring is full when advancing the write index would land on the read index; equal
		// indices mean empty.
		return NormalizeIndex(mWriteIndex + 1) != Volatile.Read(ref mReadIndex);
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

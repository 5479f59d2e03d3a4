/*
 * A min-heap whose nodes have D children, stored level by level in a Collection. The root is at 0,
 * the children of p sit at p*D+1 through p*D+D, and the parent of i is at (i-1)/D. Insert appends
 * and sifts the item up; PopMin moves the last item to the root and sifts it down one swap at a
 * time. D defaults to 4 and can change only while the heap is empty, since every index depends on
 * it.
 */
#define FEATURE_RELIABILITY_CONTRACTS
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace Carbon.Core.Collections;

public class DAryHeap<T> where T : IComparable<T>
{
	private const int kDefaultChildrenPerParent = 4;

	private int mD;

	private Collection<T> mContents;

	private readonly IComparer<T> mComparer;

	/// <summary> A heap with four children per parent, sized for a full heap of levels levels below the root; a null comparer orders by T.CompareTo. </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public DAryHeap(IComparer<T> comparer, int levels)
	{
		mD = kDefaultChildrenPerParent;
		// Ordering comes only from mComparer; the smallest item by it sits at the root.
		mComparer = comparer ?? Comparer<T>.Default;
		// The capacity is 1 + 4 + ... + 4^levels, so levels 2 gives 1 + 4 + 16 = 21.
		int capacity = 1;
		for (int i = 0, levelSize = 1; i < levels; i++)
		{
			levelSize *= mD;
			capacity += levelSize;
		}
		mContents = new Collection<T>(capacity);
	}

	/// <summary>
	/// Conditional("DEBUG") removes calls to this method from other builds, so single inserts are
	/// checked only in debug. For value types it rejects the default value, such as 0 for int.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	[Conditional("DEBUG")]
	private static void AssertNotNullReferenceType(T item)
	{
		if (((object)default(T) == null) ? ((object)item == null) : item.Equals(default(T)))
		{
			throw new ArgumentException("item cannot be null nor the default value for DAryHeap<T>!");
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SetD(int childrenPerLevel)
	{
		if (!mContents.Empty)
		{
			throw new InvalidOperationException("You cannot change D while there are elements in the heap!");
		}
		if (childrenPerLevel < 2)
		{
			throw new ArgumentOutOfRangeException("D> 2 no point");
		}
		mD = childrenPerLevel;
	}

	public int Count
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mContents.Count;
		}
	}

	public bool Empty
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mContents.Empty;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Insert(T item)
	{
		AssertNotNullReferenceType(item);
		mContents.Add(item);
		if (mContents.Count != 1)
		{
			PercolateFrom(mContents.Count - 1);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Insert<TList>(TList collection) where TList : System.Collections.Generic.IList<T>
	{
		if (collection == null)
		{
			return;
		}
		for (int i = 0; i < collection.Count; i++)
		{
			T item = collection[i];
			// Unlike the single Insert, this check runs in every build, and it finishes before
			// anything is added, so a bad element leaves the heap unchanged.
			if (((object)default(T) == null) ? ((object)item == null) : item.Equals(default(T)))
			{
				throw new ArgumentException("You cannot have a null element in the DAryHeap!");
			}
		}
		mContents.AddRange(collection);
		// Sifts up every index from 1 in order, existing items included. Each step keeps the
		// prefix a heap, so the whole array is a heap afterwards.
		for (int i = 1; i < mContents.Count; i++)
		{
			PercolateFrom(i);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Clear()
	{
		mContents.Clear();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public T PopMin()
	{
		if (mContents.Count == 0)
		{
			throw new InvalidOperationException("No elements in heap!");
		}
		T result = mContents[0];
		if (mContents.Count == 1)
		{
			mContents.Clear();
			return result;
		}
		// The last item fills the root hole and is pushed down until no child is smaller than it.
		mContents[0] = mContents.Items[mContents.Count - 1];
		mContents.RemoveAt(mContents.Count - 1);
		int index = 0;
		int nextIndex;
		while ((nextIndex = FindAndSwapSmallestChildIndex(index)) != index)
		{
			index = nextIndex;
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public T PeekMin()
	{
		if (mContents.Count == 0)
		{
			throw new InvalidOperationException("No elements in heap!");
		}
		return mContents[0];
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void PercolateFrom(int index)
	{
		// Hole method: the item is held aside while larger parents move down into its slot, then
		// written once where it stops. With D at 4, index 5 checks parent 1 and then parent 0.
		T item = mContents[index];
		int parentIndex = ParentIndex(index);
		T parent = mContents[parentIndex];
		while (mComparer.Compare(parent, item) > 0)
		{
			mContents[index] = parent;
			// At the root there is no parent left, so the loop ends with the item placed at 0.
			if (parentIndex == 0)
			{
				index = parentIndex;
				break;
			}
			index = parentIndex;
			parentIndex = ParentIndex(index);
			parent = mContents[parentIndex];
		}
		mContents[index] = item;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private int FindAndSwapSmallestChildIndex(int parentIndex)
	{
		int firstChild = parentIndex * mD + 1;
		// The last child is clipped to the end of the array, so the final parent may have fewer
		// than D children.
		int lastChild = Math.Min(firstChild + mD - 1, mContents.Count - 1);
		if (firstChild >= mContents.Count)
		{
			return parentIndex;
		}
		int smallestChild = firstChild;
		// Strict less-than keeps the first of several equal children.
		for (int i = firstChild + 1; i <= lastChild; i++)
		{
			if (mComparer.Compare(mContents[i], mContents[smallestChild]) < 0)
			{
				smallestChild = i;
			}
		}
		T parent = mContents[parentIndex];
		T smallest = mContents[smallestChild];
		// An equal parent and child do not swap; returning parentIndex tells PopMin the sift is
		// done.
		if (mComparer.Compare(parent, smallest) > 0)
		{
			mContents[parentIndex] = smallest;
			mContents[smallestChild] = parent;
			return smallestChild;
		}
		return parentIndex;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private int ParentIndex(int index)
	{
		return (index - 1) / mD;
	}
}

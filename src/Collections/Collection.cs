/*
 * A growable list backed by an array plus a count. It offers List-like add, insert, remove, sort
 * and search, an allocation-free struct enumerator and an untyped IBBICollection view. Only the
 * first mSize slots hold items, and every removal clears the freed slots to default. Growth flows
 * through CapacityChangePolicy, which proposes a size, and EnsureCapacity, which rounds it to a
 * power of two and reallocates; a fixed-capacity instance throws instead of growing. Clear also
 * shrinks large arrays.
 */
#define FEATURE_RELIABILITY_CONTRACTS
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace Carbon.Core.Collections;

public class Collection<T> : System.Collections.Generic.IList<T>, System.Collections.Generic.ICollection<T>, System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable, IBBICollection
{
	/// <summary>
	/// Reads the collection's array and size live on every step, so items added mid-enumeration are
	/// visited and removals shift which item comes next.
	/// </summary>
	public struct Enumerator : System.Collections.Generic.IEnumerator<T>, IDisposable, System.Collections.IEnumerator
	{
		private readonly Collection<T> mCollection;

		private int mIndex;

		private T mCurrent;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Enumerator(Collection<T> collection)
		{
			this = default(Enumerator);
			mCollection = collection;
		}

		public T Current
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mCurrent;
			}
		}

		object IEnumerator.Current
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Current;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool MoveNext()
		{
			Collection<T> collection = mCollection;
			// The unsigned compare folds the negative check into one test; once the index is past
			// the end, MoveNextRare takes over.
			if ((uint)mIndex < (uint)collection.mSize)
			{
				mCurrent = collection.mItems[mIndex];
				mIndex++;
				return true;
			}
			return MoveNextRare();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool MoveNextRare()
		{
			// Parks the index one past the size, so later calls keep returning false while the
			// size stays the same; Current is cleared.
			mIndex = mCollection.mSize + 1;
			mCurrent = default(T);
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Reset()
		{
			mIndex = 0;
			mCurrent = default(T);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
		}
	}

	public class ComparisonComparer : IComparer<T>
	{
		private Comparison<T> Comparison;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Compare(T x, T y)
		{
			return Comparison(x, y);
		}
	}

	private const int kDefaultCapacity = 8;

	private T[] mItems;

	private int mSize;

	/// <summary>
	/// Set once at construction; when true, any growth request throws instead of reallocating.
	/// </summary>
	private readonly bool mFixedCapacity;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public Collection()
		: this(kDefaultCapacity)
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public Collection(int capacity, bool fixedCapacity = false)
	{
		// A zero or negative capacity shares the one empty array instead of allocating; AddRange
		// and EnsureCapacity recognise it and size the first real array.
		mItems = capacity > 0 ? new T[capacity] : EmptyArray<T>.Empty;
		mFixedCapacity = fixedCapacity;
	}

	/// <summary> The backing array; only the first Count entries are in use. </summary>
	public T[] InternalArray
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mItems;
		}
	}

	public bool Empty
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mSize == 0;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool IsEmpty()
	{
		return mSize == 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Append(T item)
	{
		Add(item);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Append(IEnumerable<T> items)
	{
		AddRange(items);
	}

	/// <summary> Adds room for amount more items. </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Grow(int amount)
	{
		// EnsureCapacity rounds up to a power of two, so length 8 with amount 3 asks for 11 and
		// gets 16.
		EnsureCapacity(mItems.Length + amount);
	}

	/// <summary> Removes the item at index, keeping the order of the rest (WeightedRandomShuffle's history is a queue). </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void RemoveAtFast(int index)
	{
		RemoveAt(index);
	}

	/// <summary> Removes item by moving the last item into its place; the order is not kept. </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool RemoveSwapOut(T item)
	{
		int index = IndexOf(item);
		if (index == -1)
		{
			return false;
		}
		// [a,b,c,d] with b removed becomes [a,d,c]; the old last slot is cleared so it holds no
		// stale reference.
		mSize--;
		mItems[index] = mItems[mSize];
		mItems[mSize] = default(T);
		return true;
	}

	public virtual T[] Items
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// The getter returns a fresh copy of the used items through the overridable Populate;
			// an empty collection returns the shared empty array.
			if (mSize == 0)
			{
				return EmptyArray<T>.Empty;
			}
			T[] array = new T[mSize];
			Populate(array);
			return array;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			if (value.Length != 0)
			{
				// The setter adopts the given array itself as storage and counts every slot as an
				// item; until a reallocation, writes through either reference show in both.
				mItems = value;
				mSize = value.Length;
			}
			else
			{
				mItems = EmptyArray<T>.Empty;
				mSize = 0;
			}
		}
	}

	/// <summary>
	/// Gives subclasses the live backing array, not a copy; only the first Count slots are items.
	/// </summary>
	protected T[] mInternalItems
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mItems;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void Populate(T[] array)
	{
		// Copies array.Length items from the front, so the array passed must not be longer than
		// Count.
		Array.Copy(mItems, 0, array, 0, array.Length);
	}

	public int Count
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mSize;
		}
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void Add(T item)
	{
		// Growth trace: a full array of 8 gets 16 from CapacityChangePolicy, and EnsureCapacity
		// keeps 16. The shared empty array also ends at 16, since the policy treats 0 as 8.
		if (mSize >= mItems.Length)
		{
			CapacityChangePolicy(mItems.Length, 1, out var newCapacity);
			EnsureCapacity(newCapacity);
		}
		mItems[mSize++] = item;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void AddRange(IEnumerable<T> items)
	{
		if (items == null)
		{
			return;
		}
		// Lists go to the ICollection overload, which sizes storage once; other sequences are
		// added one item at a time. A null sequence is ignored.
		IList<T> list = items as IList<T>;
		if (list != null)
		{
			AddRange(list);
			return;
		}
		foreach (T item in items)
		{
			Add(item);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void AddRange<TCollection>(TCollection items) where TCollection : System.Collections.Generic.ICollection<T>
	{
		int count = items.Count;
		if (count < 1)
		{
			return;
		}
		// Grows even when the new items would fill the array exactly: length 8 holding 5 items,
		// plus 3 more, grows to 16.
		if (count + mSize >= mItems.Length)
		{
			CapacityChangePolicy(mItems.Length, count, out var newCapacity);
			EnsureCapacity(newCapacity);
		}
		foreach (T item in items)
		{
			mItems[mSize++] = item;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void AddRange(Collection<T> items)
	{
		AddRange(items.mItems, items.mSize);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void AddRange(T[] items)
	{
		if (items == null)
		{
			throw new ArgumentNullException("items");
		}
		AddRange(items, items.Length);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void AddRange(T[] items, int length)
	{
		if (length == 0)
		{
			return;
		}
		// The first fill of unallocated storage sizes the array once, doubling up from 8 to cover
		// the request (5 items get 8 slots, 20 items get 32), then bulk copies.
		if (mInternalItems == EmptyArray<T>.Empty && !mFixedCapacity)
		{
			InitializeCapacity(length);
			Array.Copy(items, mItems, length);
			mSize = length;
			return;
		}
		int capacity = mItems.Length;
		if (length + mSize >= capacity)
		{
			CapacityChangePolicy(capacity, length, out var newCapacity);
			EnsureCapacity(newCapacity);
		}
		for (int i = 0; i < length; i++)
		{
			mItems[mSize++] = items[i];
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void AddRange(System.Collections.Generic.Stack<T> items)
	{
		// Pops every item, so the stack ends empty and the items arrive top first, the reverse of
		// push order.
		while (items.Count > 0)
		{
			Add(items.Pop());
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual bool Remove(T item)
	{
		// Removes only the first match, shifting later items left so the order is kept.
		int index = IndexOf(item);
		if (index != -1)
		{
			RemoveAt(index);
			return true;
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void Clear()
	{
		if (mSize <= 0)
		{
			return;
		}
		// Used slots are cleared so references are dropped; an empty collection returns early and
		// keeps its array.
		Array.Clear(mItems, 0, mSize);
		mSize = 0;
		if (mItems.Length > kDefaultCapacity)
		{
			int capacity = kDefaultCapacity;
			// Arrays longer than 8 shrink to the smallest value of 8 times a power of two that is
			// not below half the length; 64 becomes 32, and 16 and 12 both become 8.
			while (capacity < mItems.Length / 2)
			{
				capacity *= 2;
			}
			if (capacity < mItems.Length)
			{
				mItems = new T[capacity];
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual bool Contains(T item)
	{
		return IndexOf(item) != -1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CopyTo(T[] array, int arrayIndex)
	{
		// Copies Count items; Array.Copy throws if the target is too short from arrayIndex on.
		Array.Copy(mItems, 0, array, arrayIndex, mSize);
	}

	public virtual bool IsReadOnly
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return false;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public Enumerator GetEnumerator()
	{
		// Returning the struct lets foreach on a Collection avoid allocating; the interface
		// versions below box it.
		return new Enumerator(this);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
	{
		return GetEnumerator();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public T this[int index]
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// The check is against Count, not capacity, so slots past the last item cannot be
			// reached here; the uint cast also rejects negative indices.
			if ((uint)index >= (uint)mSize)
			{
				throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
			}
			return mItems[index];
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			if ((uint)index >= (uint)mSize)
			{
				throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
			}
			mItems[index] = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public int IndexOf(T item)
	{
		// Searches only the first Count slots with the default equality comparison; returns -1
		// when absent.
		return Array.IndexOf(mItems, item, 0, mSize);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public int IndexOf(Predicate<T> match)
	{
		return Array.FindIndex(mItems, 0, mSize, match);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void Insert(int index, T item)
	{
		// index may equal Count, which appends.
		if ((uint)index > (uint)mSize)
		{
			throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		if (mSize == mItems.Length)
		{
			CapacityChangePolicy(mItems.Length, 1, out var newCapacity);
			EnsureCapacity(newCapacity);
		}
		if (index < mSize)
		{
			// Shifts the tail right by one to open the slot; inserting x at 1 in [a,b,c] gives
			// [a,x,b,c].
			Array.Copy(mItems, index, mItems, index + 1, mSize - index);
		}
		mItems[index] = item;
		mSize++;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void InsertRange(int index, T[] items)
	{
		if (items == null)
		{
			throw new ArgumentNullException("items");
		}
		if ((uint)index > (uint)mSize)
		{
			throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		InsertRange(index, items, items.Length);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void InsertRange(int index, Collection<T> items)
	{
		if (items == null)
		{
			throw new ArgumentNullException("items");
		}
		if ((uint)index > (uint)mSize)
		{
			throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		InsertRange(index, items.mItems, items.mSize);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void InsertRange(int index, T[] items, int itemCount)
	{
		if ((uint)index > (uint)mSize)
		{
			throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		if (itemCount < 1)
		{
			return;
		}
		int capacity = mItems.Length;
		// Grows only when the free slots fall short of itemCount.
		if (capacity - mSize < itemCount)
		{
			CapacityChangePolicy(capacity, itemCount, out var newCapacity);
			EnsureCapacity(newCapacity);
		}
		if (index < mSize)
		{
			Array.Copy(mItems, index, mItems, index + itemCount, mSize - index);
		}
		// Inserting a collection into itself: after the tail shift, the source array is this one,
		// so the front part is copied first and then the shifted tail. [a,b,c] inserted at 1 gives
		// [a,a,b,c,b,c]. This copies Count items in total, which matches itemCount when the whole
		// collection is passed, as the Collection overload does.
		if (items == mItems)
		{
			Array.Copy(mItems, 0, mItems, index, index);
			Array.Copy(mItems, index + itemCount, mItems, index * 2, mSize - index);
		}
		else
		{
			for (int i = 0; i < itemCount; i++)
			{
				mItems[index++] = items[i];
			}
		}
		mSize += itemCount;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void InsertRange<TCollection>(int index, TCollection items) where TCollection : System.Collections.Generic.ICollection<T>
	{
		if ((uint)index > (uint)mSize)
		{
			throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		if (items == null)
		{
			throw new ArgumentNullException("items");
		}
		int capacity = mItems.Length;
		if (capacity - mSize < items.Count)
		{
			CapacityChangePolicy(capacity, items.Count, out var newCapacity);
			EnsureCapacity(newCapacity);
		}
		if (index < mSize)
		{
			Array.Copy(mItems, index, mItems, index + items.Count, mSize - index);
		}
		foreach (T item in items)
		{
			mItems[index++] = item;
		}
		mSize += items.Count;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void RemoveAt(int index)
	{
		if ((uint)index >= (uint)mSize)
		{
			throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		int lastIndex = mSize - 1;
		// Shifts later items left and clears the freed last slot.
		if (index < lastIndex)
		{
			Array.Copy(mItems, index + 1, mItems, index, lastIndex - index);
		}
		mSize = lastIndex;
		mItems[lastIndex] = default(T);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void RemoveRange(int index, int count)
	{
		// index must point at an existing item even when count is 0.
		if ((uint)index >= (uint)mSize)
		{
			throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		if (count == 0)
		{
			return;
		}
		if (count == 1)
		{
			int lastIndex = mSize - 1;
			if (index < lastIndex)
			{
				Array.Copy(mItems, index + 1, mItems, index, lastIndex - index);
			}
			mSize = lastIndex;
			mItems[lastIndex] = default(T);
		}
		else
		{
			// Moves the items after the removed block down and clears the vacated end; [a,b,c,d,e]
			// with index 1 and count 2 becomes [a,d,e].
			int tailCount = mSize - (index + count);
			if (tailCount != 0)
			{
				Array.Copy(mItems, index + count, mItems, index, tailCount);
			}
			mSize -= count;
			Array.Clear(mItems, mSize, count);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Sort()
	{
		if (mSize < 2)
		{
			return;
		}
		// More than 5 items go to Array.Sort, which does not keep equal items in order; up to 5
		// use the bubble pass below, which does.
		if (mSize > 5)
		{
			Array.Sort(mItems, 0, mSize);
			return;
		}
		// Each pass narrows the next bound to its last swap, and a pass whose last swap is at 0,
		// or that makes no swap, means the range is sorted. For [3,1,2] the first pass swaps at 0
		// and 1, and the next pass makes no swap.
		for (int i = mSize - 1; i > 0; i--)
		{
			int lastSwap = 0;
			for (int j = 0; j < i; j++)
			{
				if (Comparer<T>.Default.Compare(mItems[j], mItems[j + 1]) > 0)
				{
					T swap = mItems[j];
					mItems[j] = mItems[j + 1];
					mItems[j + 1] = swap;
					lastSwap = j;
				}
			}
			if (lastSwap == 0)
			{
				break;
			}
			i = lastSwap + 1;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Sort(int index, int count)
	{
		// index must name an existing item, and index plus count must stay within Count.
		if ((uint)index >= (uint)mSize)
		{
			throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException("count", count, "Count was out of range. Must be non-negative and less than the size of the collection.");
		}
		if (mSize - index < count)
		{
			throw new ArgumentException("count - (the size of the collection less the index of the item)");
		}
		if (count < 2)
		{
			return;
		}
		if (count > 5)
		{
			Array.Sort(mItems, index, count);
			return;
		}
		for (int end = index + count - 1; end > index; end--)
		{
			// lastSwap starts at index, so a pass that swaps nothing beyond the first pair ends
			// the sort.
			int lastSwap = index;
			for (int i = index; i < end; i++)
			{
				if (Comparer<T>.Default.Compare(mItems[i], mItems[i + 1]) > 0)
				{
					T swap = mItems[i];
					mItems[i] = mItems[i + 1];
					mItems[i + 1] = swap;
					lastSwap = i;
				}
			}
			if (lastSwap == index)
			{
				break;
			}
			end = lastSwap + 1;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Sort(System.Collections.Generic.IComparer<T> comparer, int index, int count)
	{
		if ((uint)index >= (uint)mSize)
		{
			throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException("count", count, "Count was out of range. Must be non-negative and less than the size of the collection.");
		}
		if (mSize - index < count)
		{
			throw new ArgumentException("count - (the size of the collection less the index of the item)");
		}
		if (count < 2)
		{
			return;
		}
		if (comparer == null)
		{
			// A null comparer falls back to the default comparer, with the same split at 5 items.
			if (count > 5)
			{
				Array.Sort(mItems, index, count);
				return;
			}
			for (int end = index + count - 1; end > index; end--)
			{
				int lastSwap = index;
				for (int i = index; i < end; i++)
				{
					if (Comparer<T>.Default.Compare(mItems[i], mItems[i + 1]) > 0)
					{
						T swap = mItems[i];
						mItems[i] = mItems[i + 1];
						mItems[i + 1] = swap;
						lastSwap = i;
					}
				}
				if (lastSwap == index)
				{
					break;
				}
				end = lastSwap + 1;
			}
		}
		else if (count > 5)
		{
			// Large ranges with a comparer go through the private static wrapper over Array.Sort.
			Sort(mItems, index, count, comparer);
		}
		else
		{
			for (int end = index + count - 1; end > index; end--)
			{
				int lastSwap = index;
				for (int j = index; j < end; j++)
				{
					if (comparer.Compare(mItems[j], mItems[j + 1]) > 0)
					{
						T swap = mItems[j];
						mItems[j] = mItems[j + 1];
						mItems[j + 1] = swap;
						lastSwap = j;
					}
				}
				if (lastSwap == index)
				{
					break;
				}
				end = lastSwap + 1;
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Sort(System.Collections.Generic.IComparer<T> comparer)
	{
		if (comparer == null)
		{
			Sort();
			return;
		}
		if (mSize < 2)
		{
			return;
		}
		if (mSize > 5)
		{
			Sort(mItems, 0, mSize, comparer);
			return;
		}
		for (int i = mSize - 1; i > 0; i--)
		{
			int lastSwap = 0;
			for (int j = 0; j < i; j++)
			{
				if (comparer.Compare(mItems[j], mItems[j + 1]) > 0)
				{
					T swap = mItems[j];
					mItems[j] = mItems[j + 1];
					mItems[j + 1] = swap;
					lastSwap = j;
				}
			}
			if (lastSwap == 0)
			{
				break;
			}
			i = lastSwap + 1;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void Sort(T[] array, int index, int length, System.Collections.Generic.IComparer<T> comparer)
	{
		Array.Sort(array, index, length, comparer);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public int BinarySearch(T item)
	{
		return BinarySearch(item, null);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public int BinarySearch(T item, System.Collections.Generic.IComparer<T> comparer)
	{
		// A null comparer means the default comparer. The items must already be sorted in that
		// same order; a miss returns the bitwise complement of the insertion point.
		return Array.BinarySearch(mItems, 0, mSize, item, comparer);
	}

	public int Capacity
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mItems.Length;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			if (value < mSize)
			{
				throw new ArgumentOutOfRangeException("Capacity cannot be less than the Count of the collection!");
			}
			// Asking for 0 gives 1. A size equal to the current length does nothing; otherwise the
			// used items move to a new array.
			int newCapacity = ((value > 0) ? value : 1);
			if (newCapacity != mItems.Length)
			{
				T[] array = new T[newCapacity];
				if (mSize > 0)
				{
					Array.Copy(mItems, array, mSize);
				}
				mItems = array;
			}
		}
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeCapacity(int requestedCapacity)
	{
		// A request of exactly 1 is honoured as is; larger requests double up from 8, so 20
		// becomes 32.
		if (requestedCapacity < 1)
		{
			throw new ArgumentOutOfRangeException("requestedCapacity", requestedCapacity, "The requested capacity for the collection was too small! It must be greater than 1!");
		}
		if (requestedCapacity == 1)
		{
			mItems = new T[1];
		}
		else
		{
			int capacity = kDefaultCapacity;
			while (requestedCapacity > capacity)
			{
				capacity *= 2;
			}
			mItems = new T[capacity];
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void EnsureCapacity(int requiredCapacity)
	{
		// Never shrinks. A fixed-capacity collection throws only when growth is actually needed.
		if (requiredCapacity > mItems.Length)
		{
			if (mFixedCapacity)
			{
				throw new InvalidOperationException("The collection has a fixed capacity and cannot grow!");
			}
			if (mItems.Length == 0)
			{
				InitializeCapacity(requiredCapacity);
				return;
			}
			// Rounds up to a power of two starting from 1, regardless of the current length:
			// length 8 needing 9 goes to 16, and needing 17 goes to 32.
			int capacity = 1;
			while (requiredCapacity > capacity)
			{
				capacity <<= 1;
			}
			Capacity = capacity;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void CapacityChangePolicy(int currentCapacity, int requiredCapacity, out int newCapacity)
	{
		// Doubles the current size, or adds the whole request when doubling is not enough; the
		// second argument is the number of items being added. 8 with 20 more gives 28, which
		// EnsureCapacity turns into 32.
		int capacity = currentCapacity;
		if (capacity == 0)
		{
			capacity = kDefaultCapacity;
		}
		if (capacity * 2 < capacity + requiredCapacity)
		{
			newCapacity = capacity + requiredCapacity;
		}
		else
		{
			newCapacity = capacity * 2;
		}
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	System.Collections.IEnumerator IBBICollection.GetEnumerator()
	{
		// Yields boxed items up to Count for callers that only know IBBICollection.
		for (int i = 0; i < mSize; i++)
		{
			yield return mItems[i];
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	void IBBICollection.AddObject(object o)
	{
		// The cast throws InvalidCastException for an object of another type.
		Add((T)o);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	object IBBICollection.GetItemAtIndex(int i)
	{
		// Reads the backing array directly, so only the array bounds are checked, not Count.
		return mItems[i];
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	void IBBICollection.SetItemAtIndex(object o, int i)
	{
		if (i < 0 || i >= Count)
		{
			throw new ArgumentException("[I]CollectionBase.SetItemAtIndex(): Invalid index!");
		}
		mItems[i] = (T)o;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	Type IBBICollection.GetElementType()
	{
		return typeof(T);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	void IBBICollection.RemoveItemAtIndex(int i)
	{
		if (i < 0 || i >= Count)
		{
			throw new ArgumentException("[I]CollectionBase.RemoveItemAtIndex(): Invalid index!");
		}
		RemoveAt(i);
	}
}

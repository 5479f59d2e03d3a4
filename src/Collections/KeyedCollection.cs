/*
 * Adds lookup by key on top of Collection. A subclass supplies GetKeyForItem, and every lookup
 * scans the items in order, comparing the wanted key to each item's key, so the first match wins
 * and duplicate keys are allowed. GetItemIndex is the shared search behind the indexer,
 * ContainsKey and Remove. How null keys are handled depends on whether TItem is in a fixed set of
 * primitive types, decided once in the static constructor.
 */
#define FEATURE_RELIABILITY_CONTRACTS
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace Carbon.Core.Collections;

public abstract class KeyedCollection<TKey, TItem> : Collection<TItem>, IBBIKeyedCollection
{
	private static readonly Type kKeyType;

	private static readonly Type kItemType;

	/// <summary>
	/// True only for the types listed in the static constructor; any other struct counts as false.
	/// </summary>
	private static readonly bool kItemTypeIsValueType;

	private readonly IEqualityComparer<TKey> mComparer;

	protected abstract TKey GetKeyForItem(TItem item);

	[MethodImpl(MethodImplOptions.NoInlining)]
	private TItem GetItem(TKey key)
	{
		int num = GetItemIndex(key);
		if (num != -1)
		{
			return mInternalItems[num];
		}
		return default(TItem);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private int GetItemIndex(TKey key)
	{
		// An empty collection returns -1 before the null check, so a null key never throws here.
		if (Count == 0)
		{
			return -1;
		}
		if (kItemTypeIsValueType)
		{
			// For the listed primitive item types a null key throws; for all other item types it
			// simply finds nothing.
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			if (mComparer != null)
			{
				TItem[] array = mInternalItems;
				for (int i = 0; i < Count; i++)
				{
					if (mComparer.Equals(key, GetKeyForItem(array[i])))
					{
						return i;
					}
				}
			}
			else
			{
				TItem[] array = mInternalItems;
				for (int i = 0; i < Count; i++)
				{
					if (key.Equals(GetKeyForItem(array[i])))
					{
						return i;
					}
				}
			}
		}
		else
		{
			if (key == null)
			{
				return -1;
			}
			// The comparer scan runs first; if it finds nothing, the Equals scan below runs as
			// well.
			if (mComparer != null)
			{
				TItem[] array = mInternalItems;
				for (int i = 0; i < Count; i++)
				{
					if (mComparer.Equals(key, GetKeyForItem(array[i])))
					{
						return i;
					}
				}
			}
			TItem[] array2 = mInternalItems;
			for (int i = 0; i < Count; i++)
			{
				if (key.Equals(GetKeyForItem(array2[i])))
				{
					return i;
				}
			}
		}
		return -1;
	}

	public TItem this[TKey key]
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// A missing key yields default(TItem) rather than throwing.
			return GetItem(key);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			// Replaces the item with that key in place. A missing key is silently ignored and
			// nothing is added, and the new item's own key is not checked.
			int itemIndex = GetItemIndex(key);
			if (itemIndex != -1)
			{
				mInternalItems[itemIndex] = value;
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public Type GetItemType()
	{
		return kItemType;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public Type GetKeyType()
	{
		return kKeyType;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool ContainsKey(TKey key)
	{
		return GetItemIndex(key) != -1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool TryGetValue(TKey key, out TItem value)
	{
		int itemIndex = GetItemIndex(key);
		if (itemIndex != -1)
		{
			value = mInternalItems[itemIndex];
			return true;
		}
		value = default(TItem);
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public int TryGetValue(TKey key, int startIndex, out TItem value)
	{
		// Returns the index of the first match at or after startIndex, so callers can step through
		// duplicate keys by passing the result plus one. A startIndex at or past Count gives -1
		// and default. When the range is not empty, a null key throws for every item type, unlike
		// in GetItemIndex.
		if (startIndex < 0)
		{
			throw new ArgumentOutOfRangeException("startIndex", startIndex, "Index was out of range. Must be non-negative and less than the size of the collection.");
		}
		if ((uint)startIndex < (uint)Count)
		{
			if (kItemTypeIsValueType)
			{
				if (key == null)
				{
					throw new ArgumentNullException("key");
				}
				if (mComparer != null)
				{
					for (int i = startIndex; i < Count; i++)
					{
						if (mComparer.Equals(key, GetKeyForItem(mInternalItems[i])))
						{
							value = mInternalItems[i];
							return i;
						}
					}
				}
				else
				{
					for (int i = startIndex; i < Count; i++)
					{
						if (key.Equals(GetKeyForItem(mInternalItems[i])))
						{
							value = mInternalItems[i];
							return i;
						}
					}
				}
			}
			else
			{
				if (key == null)
				{
					throw new ArgumentNullException("key");
				}
				if (mComparer != null)
				{
					for (int i = startIndex; i < Count; i++)
					{
						if (mComparer.Equals(key, GetKeyForItem(mInternalItems[i])))
						{
							value = mInternalItems[i];
							return i;
						}
					}
				}
				for (int i = startIndex; i < Count; i++)
				{
					if (key.Equals(GetKeyForItem(mInternalItems[i])))
					{
						value = mInternalItems[i];
						return i;
					}
				}
			}
		}
		value = default(TItem);
		return -1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public TItem TryGetValue(TKey key)
	{
		// Missing keys give default(TItem).
		TryGetValue(key, out var value);
		return value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Remove(TKey key)
	{
		int itemIndex = GetItemIndex(key);
		if (itemIndex != -1)
		{
			RemoveAt(itemIndex);
			return true;
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public sealed override void Insert(int index, TItem item)
	{
		throw new NotImplementedException("Cannot use Insert - it changes the index of other elements!");
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Clear()
	{
		base.Clear();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool Contains(TItem item)
	{
		// First looks for the item itself. Failing that, an item that enumerates
		// KeyValueTuple<TKey, TItem> matches when every key it yields is in this collection, so an
		// empty sequence matches.
		if (base.Contains(item))
		{
			return true;
		}
		if (item is System.Collections.Generic.IEnumerable<KeyValueTuple<TKey, TItem>>)
		{
			if (mComparer != null)
			{
				foreach (KeyValueTuple<TKey, TItem> item2 in item as System.Collections.Generic.IEnumerable<KeyValueTuple<TKey, TItem>>)
				{
					if (!ContainsKey(item2.Key))
					{
						return false;
					}
				}
				return true;
			}
			foreach (KeyValueTuple<TKey, TItem> item3 in item as System.Collections.Generic.IEnumerable<KeyValueTuple<TKey, TItem>>)
			{
				if (!ContainsKey(item3.Key))
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	static KeyedCollection()
	{
		kKeyType = typeof(TKey);
		kItemType = typeof(TItem);
		// Only these exact types set the flag; a type not named here, such as byte?, leaves it
		// false.
		if (kItemType == typeof(bool) || kItemType == typeof(bool?) || kItemType == typeof(char) || kItemType == typeof(int) || kItemType == typeof(int?) || kItemType == typeof(uint) || kItemType == typeof(uint?) || kItemType == typeof(sbyte) || kItemType == typeof(byte) || kItemType == typeof(short) || kItemType == typeof(ushort) || kItemType == typeof(long) || kItemType == typeof(ulong) || kItemType == typeof(ulong?) || kItemType == typeof(long?) || kItemType == typeof(float) || kItemType == typeof(float?) || kItemType == typeof(double) || kItemType == typeof(double?) || kItemType == typeof(decimal) || kItemType == typeof(decimal?))
		{
			kItemTypeIsValueType = true;
		}
	}
}

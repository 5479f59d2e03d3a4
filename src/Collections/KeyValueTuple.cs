/*
 * A mutable key and value pair with deconstruction, null-aware equality on both parts, and a hash
 * that mixes in the key only when the key type is a non-nullable value type.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace Carbon.Core.Collections;

public struct KeyValueTuple<TKey, TValue> : IEquatable<KeyValueTuple<TKey, TValue>>
{
	public TKey Key;

	public TValue Value;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Equals(KeyValueTuple<TKey, TValue> other)
	{
		// Two null keys count as equal; otherwise the other tuple's key Equals decides.
		if (other.Key == null ? Key != null : !other.Key.Equals(Key))
		{
			return false;
		}
		if (other.Value == null)
		{
			return Value == null;
		}
		return other.Value.Equals(Value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public KeyValueTuple(TKey key, TValue val)
	{
		this = default(KeyValueTuple<TKey, TValue>);
		Key = key;
		Value = val;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Deconstruct(out TKey key, out TValue value)
	{
		key = Key;
		value = Value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int GetHashCode()
	{
		int result;
		// The key enters the hash only when default(TKey) is not null, meaning a non-nullable
		// value type; for other key types only Value counts. Key hash 3 and value hash 1 give (3
		// << 5) ^ 1 = 97.
		if (default(TKey) != null)
		{
			result = Key.GetHashCode();
			if (Value != null)
			{
				result = (result << 5) ^ Value.GetHashCode();
			}
		}
		else
		{
			if (Value == null)
			{
				return 0;
			}
			result = (0 << 5) ^ Value.GetHashCode();
		}
		return result;
	}
}

/*
 * Packs 32 boolean flags into one uint inside a value type. The indexer reads and writes single
 * bits, and the & and | operators combine whole masks. Equality, hashing and ordering all work on
 * the raw mask, and ToString renders the flags lowest bit first.
 */
#define FEATURE_RELIABILITY_CONTRACTS
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Text;

namespace Carbon.Core.Collections;

public struct BoolArray32 : IEquatable<BoolArray32>, IComparable<BoolArray32>
{
	private const int kNumBits = 32;

	private uint mData;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public BoolArray32(uint flags)
	{
		mData = flags;
	}

	public ulong Flags
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return mData;
		}
	}

	public bool this[int index]
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// Only the low five bits of index count in the shift, because C# masks int shift
			// counts, so index 32 addresses bit 0 and index 33 addresses bit 1.
			uint mask = (uint)(1 << index);
			return (mData & mask) != 0;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			uint mask = (uint)(1 << index);
			// The bit is cleared first and then set only when value is true, so one path handles
			// both writes; mask 0b100 on data 0b110 with false gives 0b010.
			mData &= ~mask;
			if (value)
			{
				mData |= mask;
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Clear()
	{
		mData = 0u;
	}

	/// <summary>
	/// Writes bit 0 first, with '1' for a set bit and '.' for a clear one, always 32 characters;
	/// flags 5 render as "1.1" followed by 29 dots.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder(kNumBits);
		uint mask = 1u;
		for (int i = 0; i < kNumBits; i++)
		{
			stringBuilder.Append(((mData & mask) != 0) ? "1" : ".");
			mask <<= 1;
		}
		return stringBuilder.ToString();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int GetHashCode()
	{
		return (int)mData;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool Equals(object o)
	{
		return o is BoolArray32 && Equals((BoolArray32)o);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Equals(BoolArray32 obj)
	{
		return mData == obj.mData;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool operator ==(BoolArray32 a, BoolArray32 b)
	{
		return a.mData == b.mData;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool operator !=(BoolArray32 a, BoolArray32 b)
	{
		return a.mData != b.mData;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static BoolArray32 operator &(BoolArray32 a, BoolArray32 b)
	{
		BoolArray32 result = default(BoolArray32);
		result.mData = a.mData & b.mData;
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static BoolArray32 operator |(BoolArray32 a, BoolArray32 b)
	{
		BoolArray32 result = default(BoolArray32);
		result.mData = a.mData | b.mData;
		return result;
	}

	/// <summary>
	/// Compares other against this, so a larger mask orders before a smaller one; with this at 7
	/// and other at 2 the result is negative.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public int CompareTo(BoolArray32 other)
	{
		return other.mData.CompareTo(mData);
	}
}

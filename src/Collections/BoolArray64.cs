/*
 * Holds 64 boolean flags in one ulong, with single-bit access through the indexer and a static
 * all-of/none-of filter test. Equality, hashing and ordering work on the raw mask. The layout and
 * rules match BoolArray32, but there are no & or | operators.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Text;

namespace Carbon.Core.Collections;

public struct BoolArray64 : IEquatable<BoolArray64>, IComparable<BoolArray64>
{
	private const int kNumBits = 64;

	private ulong mData;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public BoolArray64(ulong flags)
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
			// 1L makes the shift 64-bit, so indices 0 to 63 each address their own bit; only the
			// low six bits of index count, so 64 wraps to bit 0.
			ulong mask = (ulong)(1L << index);
			return (mData & mask) != 0;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ulong mask = (ulong)(1L << index);
			mData &= ~mask;
			if (value)
			{
				mData |= mask;
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool Matches(BoolArray64 flags, BoolArray64 allOf, BoolArray64 noneOf)
	{
		// & binds tighter than ^, so this is (allOf & flags) ^ allOf, which is the required bits
		// that flags lacks; allOf 0b0110 with flags 0b0100 leaves 0b0010, and the match fails.
		ulong missingAllOf = allOf.mData & flags.mData ^ allOf.mData;
		ulong presentNoneOf = noneOf.mData & flags.mData;
		// flags passes only when it has every allOf bit and no noneOf bit; an empty allOf and an
		// empty noneOf match any flags.
		return missingAllOf == 0 && presentNoneOf == 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Clear()
	{
		mData = 0uL;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder(kNumBits);
		ulong mask = 1uL;
		for (int i = 0; i < kNumBits; i++)
		{
			stringBuilder.Append(((mData & mask) != 0L) ? "1" : ".");
			mask <<= 1;
		}
		return stringBuilder.ToString();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int GetHashCode()
	{
		return mData.GetHashCode();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool Equals(object o)
	{
		return o is BoolArray64 && Equals((BoolArray64)o);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Equals(BoolArray64 obj)
	{
		return mData == obj.mData;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool operator ==(BoolArray64 a, BoolArray64 b)
	{
		return a.mData == b.mData;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool operator !=(BoolArray64 a, BoolArray64 b)
	{
		return a.mData != b.mData;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public int CompareTo(BoolArray64 other)
	{
		// As in BoolArray32, other is compared against this, so larger masks sort first.
		return other.mData.CompareTo(mData);
	}
}

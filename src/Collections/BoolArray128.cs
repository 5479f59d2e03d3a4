// BoolArray128: 128 flags in two ulongs (A/LowFlags holds indices 0-63, B/HighFlags 64-127), the entity
// component mask; shaped like BoolArray64.
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections;

/// <summary>
/// A value type: assigning or passing it copies both words, so setting a flag on a copy leaves the
/// original unchanged.
/// </summary>
public struct BoolArray128
{
	public ulong A;

	public ulong B;

	/// <summary> A flag array with only the flag at index set. </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public BoolArray128(int index)
	{
		// Both words must be assigned before the indexer can use this, and zeroing them leaves
		// only the requested flag set.
		A = 0uL;
		B = 0uL;
		this[index] = true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public BoolArray128(ulong lowFlags, ulong highFlags)
	{
		A = lowFlags;
		B = highFlags;
	}

	public ulong LowFlags
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return A;
		}
	}

	public ulong HighFlags
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return B;
		}
	}

	public bool this[int index]
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// The shift uses only the low six bits of index. For index 70 the mask is 1 << 6 and B
			// is chosen, so bit 6 of B holds flag 70. An index past 127 wraps into B the same way.
			ulong mask = (ulong)(1L << index);
			return ((index < 64 ? A : B) & mask) != 0;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ulong mask = (ulong)(1L << index);
			if (index < 64)
			{
				A = value ? (A | mask) : (A & ~mask);
			}
			else
			{
				B = value ? (B | mask) : (B & ~mask);
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Clear()
	{
		A = 0uL;
		B = 0uL;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static BoolArray128 operator |(BoolArray128 a, BoolArray128 b)
	{
		return new BoolArray128(a.A | b.A, a.B | b.B);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static BoolArray128 operator &(BoolArray128 a, BoolArray128 b)
	{
		return new BoolArray128(a.A & b.A, a.B & b.B);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static BoolArray128 operator ~(BoolArray128 a)
	{
		// Inverts all 128 flags, so a & ~b clears in a every flag set in b.
		return new BoolArray128(~a.A, ~a.B);
	}
}

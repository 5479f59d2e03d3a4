/*
 * Packs one flag per bit, eight flags to a byte, in mData, with the indexer mapping a flag index
 * to a byte and a bit mask. The static Matches and MatchesAnyOf helpers test one flag set against
 * all-of, none-of and any-of masks byte by byte. They loop over the first array's byte count, so
 * the masks must be at least as long.
 */
using System.Runtime.CompilerServices;
using System;

namespace Carbon.Core.Collections
{
	public class BoolArray
	{
		/// <summary> An array of length flags, all clear. </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public BoolArray(int length)
		{
			Length = length;
			mData = new byte[(length + kBitsPerByte - 1) / kBitsPerByte];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CopyFrom(BoolArray other)
		{
			// Copies this array's byte count from other, so other must hold at least as many
			// bytes.
			Array.Copy(other.mData, 0, mData, 0, mData.Length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			int length = mData.Length;
			for (int i = 0; i < length; ++i)
			{
				mData[i] = 0;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsCleared()
		{
			int length = mData.Length;
			for (int i = 0; i < length; ++i)
			{
				if (mData[i] != 0)
				{
					return false;
				}
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool Matches(BoolArray flags, BoolArray allOf, BoolArray noneOf)
		{
			int length = flags.mData.Length;
			for (int i = 0; i < length; ++i)
			{
				byte flag = flags.mData[i];
				
				// ALL OF
				if (allOf.mData[i] != (allOf.mData[i] & flag))
				{
					// All-of fails when a bit set in allOf is clear in flags. For example, allOf
					// 0110 with flag 0101 gives 0100, which is not 0110.
					return false;
				}

				// NONE OF
				if (0 != (noneOf.mData[i] & flag))
				{
					// None-of fails as soon as any bit is shared.
					return false;
				}
			}

			return true;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool Matches(BoolArray flags, BoolArray allOf)
		{
			int length = flags.mData.Length;
			for (int i = 0; i < length; ++i)
			{
				byte flag = flags.mData[i];

				// ALL OF
				if (allOf.mData[i] != (allOf.mData[i] & flag))
				{
					return false;
				}
			}

			return true;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool MatchesAnyOf(BoolArray flags, BoolArray anyOf)
		{
			int length = flags.mData.Length;
			for (int i = 0; i < length; ++i)
			{
				byte flag = flags.mData[i];
				
				// ANY OF
				if (0 != (flag & anyOf.mData[i]))
				{
					// Returns at the first byte with a shared bit; an all-clear anyOf always
					// yields false.
					return true;
				}
			}

			return false;
		}

		public readonly int Length;
		public bool this[int index]
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				DebugHelper.AssertIsTrue(0 <= index);
				DebugHelper.AssertIsTrue(index < Length);
				// For example, index 13 gives byte 13 >> 3 = 1 and mask 1 << (13 & 7) = 32.
				int i8 = index >> kShift8;
				int mask8 = (1 << (index & kMask8));
				return (mData[i8] & mask8) == mask8;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				DebugHelper.AssertIsTrue(0 <= index);
				DebugHelper.AssertIsTrue(index < Length);
				int i8 = index >> kShift8;
				int mask8 = (1 << (index & kMask8));
				int value8 = mData[i8];
				int newValue8 = value ? (value8 | mask8) : (value8 & ~mask8);
				// The store is skipped when the bit already holds the requested value.
				if (value8 == newValue8)
				{
					// already in the requested state
					return;
				}
				mData[i8] = (byte)newValue8;
			}
		}

		private readonly byte[] mData;
		private const int kBitsPerByte = 8;
		private const int kShift8 = 3;
		private const int kMask8 = 7;
	}
}

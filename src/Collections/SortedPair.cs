/*
 * An unordered pair of values stored in canonical order, so (a, b) and (b, a) become the same
 * value. The constructor puts the smaller item by CompareTo in First. Equality, the operators and
 * ordering then compare field by field with CompareTo rather than Equals. The nullable operator
 * overloads exist only to turn comparisons against null into compile errors.
 */
#define FEATURE_RELIABILITY_CONTRACTS
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace Carbon.Core.Collections;

public struct SortedPair<T> : IComparable<SortedPair<T>>, IEquatable<SortedPair<T>> where T : IComparable<T>, IEquatable<T>
{
	public readonly T First;

	public readonly T Second;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public SortedPair(T a, T b)
	{
		this = default(SortedPair<T>);
		// Ties keep a in First. SortedPair(5, 3) holds First 3 and Second 5 and equals
		// SortedPair(3, 5).
		if (a.CompareTo(b) > 0)
		{
			First = b;
			Second = a;
		}
		else
		{
			First = a;
			Second = b;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Equals(SortedPair<T> other)
	{
		// Equality means both CompareTo results are 0, so items that compare as 0 but differ by
		// Equals still make equal pairs.
		int firstComparison = First.CompareTo(other.First);
		int secondComparison = Second.CompareTo(other.Second);
		return firstComparison == 0 && secondComparison == 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool Equals(object obj)
	{
		if (!(obj is SortedPair<T>))
		{
			return false;
		}
		return Equals((SortedPair<T>)obj);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool operator ==(SortedPair<T> a, SortedPair<T> b)
	{
		int firstComparison = a.First.CompareTo(b.First);
		int secondComparison = a.Second.CompareTo(b.Second);
		return firstComparison == 0 && secondComparison == 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool operator !=(SortedPair<T> a, SortedPair<T> b)
	{
		int firstComparison = a.First.CompareTo(b.First);
		int secondComparison = a.Second.CompareTo(b.Second);
		return firstComparison != 0 || secondComparison != 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override int GetHashCode()
	{
		// XOR ignores order, and the fields are already sorted; two items with the same hash code
		// give 0.
		return First.GetHashCode() ^ Second.GetHashCode();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public int CompareTo(SortedPair<T> other)
	{
		// Orders by First, then by Second, so (1, 9) sorts before (2, 3).
		int firstComparison = First.CompareTo(other.First);
		int secondComparison = Second.CompareTo(other.Second);
		return firstComparison != 0 ? firstComparison : secondComparison;
	}

	/// <summary>
	/// Obsolete with its error flag set to true makes any use, such as pair == null, fail to
	/// compile.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	[Obsolete("The result of the expression is always 'false' since a value of this type is never equal to 'null'", true)]
	public static bool operator ==(SortedPair<T> a, SortedPair<T>? b)
	{
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	[Obsolete("The result of the expression is always 'false' since a value of this type is never equal to 'null'", true)]
	public static bool operator !=(SortedPair<T> a, SortedPair<T>? b)
	{
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	[Obsolete("The result of the expression is always 'false' since a value of this type is never equal to 'null'", true)]
	public static bool operator ==(SortedPair<T>? a, SortedPair<T> b)
	{
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	[Obsolete("The result of the expression is always 'false' since a value of this type is never equal to 'null'", true)]
	public static bool operator !=(SortedPair<T>? a, SortedPair<T> b)
	{
		return false;
	}
}

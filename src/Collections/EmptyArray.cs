/*
 * Holds one zero-length array per element type, created once by the static constructor and shared
 * by all callers; Collection compares against this exact reference to spot unallocated storage.
 */
#define FEATURE_RELIABILITY_CONTRACTS
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace Carbon.Core.Collections;

public static class EmptyArray<T>
{
	public static readonly T[] Empty;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static EmptyArray()
	{
		Empty = new T[0];
	}
}

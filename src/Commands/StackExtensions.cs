/*
 * Bounds a Stack from below: SiftDownAndDequeue drops its bottom (oldest) entry.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Commands
{
	public static class StackExtensions
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static T SiftDownAndDequeue<T>(this Stack<T> stack)
		{
			T[] entries = stack.ToArray();
			stack.Clear();
			for (int i = entries.Length - 2; i >= 0; --i)
			{
				stack.Push(entries[i]);
			}
			return entries[entries.Length - 1];
		}
	}
}

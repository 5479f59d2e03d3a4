/*
 * Predicate that accepts every value, so FloodFill reaches every cell connected to the start.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Algorithms
{
  public struct TruePredicate<T> : IPredicate<T>
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Invoke(T t)
    {
      return true;
    }
  }
}

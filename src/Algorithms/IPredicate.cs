/*
 * Single-method test on a value, used by FloodFill to admit grid cells.
 */
namespace Carbon.Core.Algorithms
{
  public interface IPredicate<T>
  {
    bool Invoke(T t);
  }
}

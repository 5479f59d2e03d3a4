using Carbon.Core.Pooling;

namespace Carbon.Core.Delegates
{
  /// <summary>
  /// Just like IParameterizedActionDelegate, but also returns a boolean.
  /// </summary>
  public interface IParameterizedPredicateDelegate<T> : IReleasable
  {
    bool Execute(T parameter);
  }
}

using Carbon.Core.Pooling;

namespace Carbon.Core.Delegates
{
  /// <summary>
  /// Use this interface to store methods as GameObject components.
  ///
  /// For example:
  /// public class MouseOverDelegate : MonoBehaviour, IParameterizedActionDelegate<MouseEventArgs> { ... }
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public interface IParameterizedActionDelegate<T> : IReleasable
  {
    void Execute(T parameter);
  }
}

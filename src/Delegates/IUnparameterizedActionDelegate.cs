using Carbon.Core.Pooling;

namespace Carbon.Core.Delegates
{
  /// <summary>
  /// Use this interface to store methods as GameObject components.
  ///
  /// For example:
  /// public class IsSetDelegate : MonoBehaviour, IUnparameterizedActionDelegate<bool> { ... }
  /// </summary>
  public interface IUnparameterizedActionDelegate : IReleasable
  {
    void Execute();
  }
}

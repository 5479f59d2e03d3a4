using Carbon.Core.Collections;

namespace Carbon.Core.Pooling
{
  public interface IObjectPool
  {
    object Reserve();

    void Release(object released);

    void ReleaseRange(Collection<object> releasables);

    /// <summary>
    /// Temporary hack to avoid lifetime issues in the construction pooled grid query - should be removed with an alternative method of
    /// ensuring that the native calls do not dispose of the query prematurely.
    /// </summary>
    bool AllPooledObjectReturned();

    void Shutdown();
  }

  public interface IObjectPool<T>
  {
    T Reserve();

    void Release(T released);
  }
}

/*
 * An object that can be released through one parameterless call.
 */
namespace Carbon.Core.Pooling
{
  public interface IReleasable
  {
    void Release();
  }
}

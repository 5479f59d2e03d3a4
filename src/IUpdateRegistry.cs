/*
 * Lets objects with an Update method join or leave a registry, optionally under a context name,
 * and installs profiler callbacks for scope start and scope end.
 */
using Carbon.Core.Utility.Profiler;

namespace Carbon.Core
{
  public interface IUpdate
  {
    void Update();
  }

  public interface IUpdateRegistry
  {
    void Register(IUpdate updateable, string contextName = null);
    void Deregister(IUpdate updateable, string contextName = null);
    void SeProfilerCallback(
      ScopeBasedProfiler<UpdateRegistry.UpdateRegistryProfilerCategories>.OnProfilerScopeNotify scopeStart,
      ScopeBasedProfiler<UpdateRegistry.UpdateRegistryProfilerCategories>.OnProfilerScopeNotify scopeEnd);
  }
}

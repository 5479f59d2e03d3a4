
namespace Carbon.Core.Events
{
  /// <summary>
  /// 'External' event interface. This exists so we can define a buffer for arbitrary event data from external systems
  /// This is useful for things like allowing the EventBus to buffer InputEvents and defer broadcasting them
  /// (and thus executing any EventReceiver code). This bypasses the need for introducing the concept of InputInteractions
  /// to the EventBus
  /// </summary>
  public interface IExternalEvent
  {
    /// <summary>
    /// Clone a event. This is necessary because the event bus discards events on callstack-exit when
    /// it delivers them to local systems.
    /// </summary>
    EventBase Clone();
  }
}

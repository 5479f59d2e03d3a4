/*
 * Extends the event bus with buffered events, which are fetched as a list, dispatched to listeners
 * and handed back for release.
 */
using Carbon.Core.Assertion;
using Carbon.Core.Collections;

namespace Carbon.Core.Events
{
  public interface IAsynchronousEventSystem : IEventSystem, IEventBroadcaster, IEventReceiver
  {
    System.Collections.Generic.List<AsynchronousEvent> GetBufferedEvents();

    void ReleaseBufferedEvents(System.Collections.Generic.List<AsynchronousEvent> buffer);

    void DispatchEventsToListeners(System.Collections.Generic.List<AsynchronousEvent> events);
  }
}

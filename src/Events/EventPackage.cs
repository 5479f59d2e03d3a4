using System;

namespace Carbon.Core.Events
{
  /// <summary>
  /// The delegate for any event handling. This delegate extends the action
  /// delegate by AddHandler<TEvent> is handler restricted to the TEvent class
  /// of the event/
  /// </summary>
  public delegate void EventHandler<T>(T eventReceived) where T : EventBase;

  /// <summary>
  /// An event is the building block for communication. Events allow serializable
  /// and data-driven player input and events to be exposed through a common interface
  /// by representing each of these things as events.
  ///
  /// Events are posted and broadcast to the system using the EventBase. They can
  /// be consumed by systems using EventHandlers.
  /// </summary>
  public interface IEventReceiver
  {
    void AddHandler<T>(EventHandler<T> handler) where T : EventBase;

    void RemoveHandler<T>(EventHandler<T> handler) where T : EventBase;

    void RemoveAllHandlers();
  }

  public interface IComponentAttachedEvent<TEntity> where TEntity : Entities.EntityType
  {
    /// <summary>
    /// Which Entity the Component was attached to
    /// </summary>
    Entities.Entity<TEntity> AttachedToEntity { get; }
  }

  public interface IEventBroadcaster
  {
    void Post(EventBase evt);
  }

  /// <summary>
  /// An event bus: events posted to it reach the handlers added to it.
  /// </summary>
  public interface IEventSystem : IEventBroadcaster, IEventReceiver
  {
  }

  public interface IConsistencyCheckedEventSystem : IEventSystem, IEventBroadcaster, IEventReceiver
  {
    Checksum EventChecksum { get; }
  }

  /// <summary>
  /// In progress interface for generically dispatching an EventBase event
  /// </summary>
  public interface IEventDelegateRegistry
  {
    void Post(EventBase ev);
  }

}

using Carbon.Core.Assertion;
using Carbon.Core.Events;
using Carbon.Core.Utility.Logging;

namespace Carbon.Core.AppFlow
{
  /// <summary>
  /// An application component is anything that can be a 'child' 
  /// of the application layer.  This doesn't necessarily refer to
  /// the object system entity hierarchy.
  /// </summary>
  public interface IApplicationComponent
  {
    /// <summary>
    /// Gets the event reciever paired with the current component.
    /// </summary>
    IEventReceiver Outbox { get; }

    /// <summary>
    /// Allow unspecified components to receive events from this component.  All components
    /// owned by the layer are automatically connected to the layer via the Connect() call
    /// in the layer's Enter() method.
    /// <param name="component">Application component that you want to listen for outbox events from.</param>
    /// </summary>
    void Connect(IApplicationComponent component);
    void Disconnect(IApplicationComponent component);

    /// <summary>
    /// One pump cycle of the component, given by the message broker it is connected to.
    /// </summary>
    void Update();
  }
}

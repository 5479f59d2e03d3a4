namespace Carbon.Core.AppFlow
{
  /// <summary>
  /// An application state (and by extension an application components) 
  /// in HFSE is a conceptual application layer, activated at a specific 
  /// phase in the execution of the game (ApplicationPhase), which has 
  /// specific entry and exit conditions, that act differently if they are 
  /// to be the root of application flow or a substate.
  /// </summary>
  public interface IApplicationLayer
  {
    /// <summary>
    /// Gets the type of application phase the current application layer is bound to.
    /// </summary>
    ApplicationPhase Phase { get; }

    /// <summary>
    /// Gets the concrete type of the application layer. (e.g. 'typeof(FactoryObject)' or 'typeof(MyApplicationLayer)').
    /// </summary>
    System.Type ConcreteType { get; }
  }
}

using Carbon.Core.Assertion;
using Carbon.Core.Events;
using Carbon.Core.Utility.Logging;

namespace Carbon.Core.AppFlow
{
  /// <summary>
  /// Builder for an applayer - Used for now, while the application layers have unique signatures
  /// If we found a natural pattern later we can revisit, currently the simplest implementation.
  /// </summary>
  public delegate ApplicationLayerBase ApplicationLayerBuilder();

  /// <summary>
  /// Delegate for initializing and returning the ApplicationLayerState for an ApplicationLayer
  /// </summary>
  public delegate ApplicationLayerState ApplicationLayerStateBuilder();

  /// <summary>
  /// Application phases are instances of key application states.
  /// </summary>
  public enum ApplicationPhase
  {
    Invalid,
    AppCommon,
    Bootflow,
    Hub,
    Mode,
    Simulation,
  }

  public interface IApplicationLayerSystem : IApplicationComponent
  {
    ApplicationPhase CurrentPhase { get; }

    IApplicationLayer GetLayerForPhase(ApplicationPhase phase);

    TApplicationLayer GetLayerForPhaseTyped<TApplicationLayer>(ApplicationPhase phase) where TApplicationLayer : class, IApplicationLayer;
  }

  // Runtime variant flavors what type of runtime the game is being executed in
  public enum RuntimeVariant
  {
    Unknown,
    Game,
    Tool,
    SmokeTest,
    AssetValidator
  }

  /// <summary>
  /// The entry point layer of application flow, providing the top
  /// level state and services and the basis that all other
  /// application layers are built upon.
  /// </summary>
  public interface IAppCommonLayer : IApplicationLayer
  {
    Services.ServiceContext GlobalServices { get; }

    RuntimeVariant Runtime { get; }
  }

  /// <summary>
  /// Entry point with global scope above the bootflow layer. Will
  /// apply towards things of the hub and mode layer both. No simulation layer information is
  /// present at this level.
  /// </summary>
  public interface IHubLayer : IApplicationLayer
  {
    Services.ServiceContext HubServices { get; }
  }

  /// <summary>
  /// The mode layer is an entry point linking purely to GameModeConfigs and not otherwise a
  /// specific game mode. It is a layer that is scoped over the largest area of the state machine
  /// tree not to be actively replaced (unless the tree is shut down, In which case the mode layer
  /// will be destroyed).
  ///
  /// The mode layer can house non-gameplay UI, global non-gameplay, but persistent, data, and should
  /// serve as the "main menu" / root of the application not otherwise related to the SimLayer.
  /// </summary>
  public interface IModeLayer : IApplicationLayer
  {
    Name ModeVariant { get; }
    Name ModeSubVariant { get; }

    Services.ServiceContext ModeServices { get; }
  }

  /// <summary>
  /// Entry point with the simulation layer.
  /// </summary>
  public interface ISimulationLayer : IApplicationLayer
  {
    Services.ServiceContext SimServices { get; }
    Services.ServiceContext PresServices { get; }
  }
}

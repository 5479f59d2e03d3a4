using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

using Carbon.Core.Assertion;
using Carbon.Core.Events;
using Carbon.Core.StateMachine;
using Carbon.Core.Utility.Logging;

namespace Carbon.Core.AppFlow
{
    /// <summary>
    /// An application layer typically encompasses the time between two successive user inputs. Having a dedicated layer pattern allows us to
    /// perform a set-up step as we transition from one user input to another and have a matching tear-down step.
    /// </summary>
    public abstract partial class ApplicationLayerBase : IApplicationLayer
    {
        public delegate void LayerDependencyLostDelegate(ApplicationLayerBase layer);

        /// <summary>
        /// For cases where a layer is reliant on another layer's presence. For example, a network layer being active depends on the protocol layer
        /// being present. If a layer's dependency is lost it makes sense to bring the dependee back into a well-defined state.
        /// </summary>
        public event LayerDependencyLostDelegate OnDependencyLost;

        ApplicationLayerSystem mLayerSystem;
        IEventSystem mEventSystem;
        Stack<ApplicationLayerSetupTeardownPromise> mPromises;

        /// <summary>
        /// Number of promises, counted from the bottom of the stack, whose setup has been executed.
        /// </summary>
        int mSetupCount;
        ApplicationLayerStateMachine mStateMachine;

        /// <summary>
        /// Whether or not the layer and its internal state is active, i.e. whether the logic is being executed.
        /// </summary>
        bool mActive;

        /// <summary>
        /// Designated state to transition to after the base layer is activated.
        /// </summary>
        ApplicationLayerStateBuilder mActivationStateBuilder;

        const int kLayerEstimate = 5; // Start with 5 deep for initial Layer Advance

        /// <summary>
        /// What phase is this layer executing.
        /// </summary>
        public abstract ApplicationPhase Phase { get; }

        /// <summary>
        /// External-useful getter for logging.
        /// </summary>
        public abstract Type ConcreteType { get; }

        /// <summary>
        /// Factory method encapsulating logic to create initial data and the underlying state machine.
        /// </summary>
        protected abstract ApplicationLayerState CreateInitialState();

        /// <summary>
        /// Type of the currently active state in the internal state machine. Used in unit testing.
        /// </summary>
        public Type CurrentStateType { [MethodImpl(MethodImplOptions.NoInlining)] get => mStateMachine.CurrentState.GetType(); }

        public IEventReceiver Inbox { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mEventSystem; }

        public IEventBroadcaster Outbox { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mEventSystem; }

        #region - IApplicationLayer implementation -

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(ApplicationLayerSystem layerSystem, IEventSystem eventSystem)
        {
            this.mLayerSystem = layerSystem;
            this.mEventSystem = eventSystem;
            this.mPromises = new Stack<ApplicationLayerSetupTeardownPromise>(kLayerEstimate);

            this.OnSetup(layerSystem);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Teardown()
        {
            this.OnTeardown();

            this.mPromises.Clear();
            this.mSetupCount = 0;
            this.mEventSystem = null;
            this.mLayerSystem = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Activate()
        {
            Debug.Assert(!this.mActive);
            this.mActive = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deactivate()
        {
            Debug.Assert(this.mActive);
            this.mActive = false;
        }

        /// <summary>
        /// Applies the layer base's OnUpdate logic, then the state machine logic IF the layer is active.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            if (!this.mActive)
            {
                return;
            }

            this.OnUpdate();
        }

        /// <summary>
        /// Applies the layer base's interrupt logic, then the state machine interrupt logic IF the layer is active.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Interrupt()
        {
            if (!this.mActive)
            {
                return;
            }

            this.OnInterrupt();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryInitiateAdvanceToPhase(ApplicationPhase proposedPhase)
        {
            if (!this.CanAdvanceToPhase(proposedPhase))
            {
                return false;
            }

            var descriptor = new ApplicationLayerTransitionDescriptor();

            if (!this.mStateMachine.CurrentApplicationState.ReadyToTransitionLayer())
            {
                return false;
            }

            this.mStateMachine.CurrentApplicationState.PrepareTransitionToLayer(proposedPhase, out descriptor);

            var layerBuilder = descriptor.AdvancingLayerBuilder;
            var stateBuilder = descriptor.RetreatingStateBuilder;

            if (layerBuilder == null)
            {
                Debugging.Debug.NotImplemented("Transition from invalid state");
                return false;
            }

            this.mLayerSystem.Push(layerBuilder);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryInitiateRetreat()
        {
            var descriptor = new ApplicationLayerTransitionDescriptor();

            if (!this.mStateMachine.CurrentApplicationState.ReadyToTransitionLayer())
            {
                // For example we might not allow to exit everything until a task has been persisted
                return false;
            }

            this.mStateMachine.CurrentApplicationState.PrepareTransitionToLayer(ApplicationPhase.Unknown, out descriptor);

            var stateBuilder = descriptor.RetreatingStateBuilder;
            if (stateBuilder != null)
            {
                mActivationStateBuilder = stateBuilder;
            }
            
            this.mLayerSystem.Pop(1);

            return true;
        }
        #endregion

        #region - Calls of the layer system -

        /// <summary>
        /// Set up and not yet destroyed: the layer system may open it.
        /// </summary>
        public bool IsReady { [MethodImpl(MethodImplOptions.NoInlining)] get => mStateMachine != null; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool UnloadRequested() => mStateMachine.CurrentApplicationState.ReadyToTransitionLayer();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DestroyRequested() => true;

        /// <summary>
        /// A request for no phase retreats from this layer; any other phase is advanced to. False when the current state refuses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool BeginTransition((ApplicationPhase from, ApplicationPhase to) transition)
        {
            return transition.to == ApplicationPhase.None ? TryInitiateRetreat() : TryInitiateAdvanceToPhase(transition.to);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Uninitialize() => Teardown();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Destroy()
        {
            this.mActive = false;
            this.mStateMachine = null;
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushPromise(ApplicationLayerSetupTeardownPromise.SetupDelegate enterCb, ApplicationLayerSetupTeardownPromise.TeardownDelegate exitCb, object promiseArg = null)
        {
            this.mPromises.Push(new ApplicationLayerSetupTeardownPromise(enterCb, exitCb, promiseArg));
        }

        /// <summary>
        /// Iterates the outstanding Promises giving time to the layer to pop off Promise.Exit calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator IterateTeardownPromises()
        {
            for (;mPromises.Count > 0;)
            {
                mPromises.Pop().ExecTeardown();
                mSetupCount = Math.Min(mSetupCount, mPromises.Count);
                yield return null;
            }
        }

        protected ApplicationLayerSystem LayerSystem { [MethodImpl(MethodImplOptions.NoInlining)] get => mLayerSystem; }

        #region Layer Implementation Logic

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnSetup(ApplicationLayerSystem layerSystem)
        {
            var initialActiveState = CreateInitialState();
            mStateMachine = new ApplicationLayerStateMachine(this.mLayerSystem.SharedData);
            mStateMachine.StartFSM(initialActiveState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnTeardown()
        {
            mStateMachine.StopFSM();

            while (mPromises.Count > 0)
            {
                mPromises.Pop().ExecTeardown();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnUpdate()
        {
            if (mPromises != null && mSetupCount < mPromises.Count)
            {
                mPromises.ElementAt(mPromises.Count - 1 - mSetupCount).ExecSetup();
                mSetupCount++;
            }
            else
            {
                mStateMachine.Tick();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnInterrupt()
        {
            mStateMachine.Interrupt();
        }

        // Child layers may lose their reason for living while their parent is still running. Broadcast the signal, so
        // the child can decide what it wants to do.
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void NotifyLayerDependencyLost()
        {
            OnDependencyLost?.Invoke(this);
        }

        /// <summary>
        /// Determines whether a proposed application phase change is a valid one from the view of this layer
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool CanAdvanceToPhase(ApplicationPhase proposedPhase)
        {
            // Default implementation is permissive
            return true;
        }
        
        #endregion
    }

    /// <summary>
    /// A promise of two calls, one on entering a layer and one when exiting.
    /// This is a generic pattern which we use for example when transitioning between start-up and normal operation.
    /// Can be used on layer creation or at runtime to detect common transition prefix and suffix patterns at runtime.
    /// </summary>
    public sealed partial class ApplicationLayerSetupTeardownPromise
    {
        public delegate void SetupDelegate(object arg);

        public delegate void TeardownDelegate(object arg);

        readonly SetupDelegate OnSetup;
        readonly TeardownDelegate OnTeardown;
        readonly object mArg;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApplicationLayerSetupTeardownPromise(SetupDelegate onSetup, TeardownDelegate onTeardown, object arg)
        {
            OnSetup = onSetup;
            OnTeardown = onTeardown;
            mArg = arg;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExecSetup() => OnSetup(mArg);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExecTeardown() => OnTeardown(mArg);
    }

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
        None,
        Unknown,
        AppCommon,
        Bootflow,
        Hub,
        Mode,
        Simulation,
        Invalid,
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

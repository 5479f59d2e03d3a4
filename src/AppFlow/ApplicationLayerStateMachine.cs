namespace Carbon.Core.AppFlow
{
    using Carbon.Core.Services;
    using Carbon.Core.StateMachine;

    /// <summary>
    /// State machine that represents the main service layer of the application which can easily swap in and out different 'flows'.
    /// Also, manages the service layer and automatically uninitializes old services and initializes new ones upon state
    /// transitions.
    /// There really isn't much of a distinction between Application layer and Game layer, but it is useful to have two
    /// different state machines to switch between the APP and GAME. It makes it more clearer, and
    /// keeps the architecture clean.
    /// Application states are state specific to the Application layer. Maybe something like Platform dependent checks
    /// This state machine also will write additional services to your main ServiceContext container as it moves from
    /// state to state so your services can easily talk to each other.
    /// </summary>
    public class ApplicationLayerStateMachine : StateMachineBase<ApplicationLayerStateMachine, ApplicationLayerDataBase>
    {
        private readonly ServiceContext mAutoBinder;

        /// <inheritdoc />
        public ApplicationLayerStateMachine(ApplicationLayerDataBase data, ServiceContext autoBinder = null)
            : base(data, ConfigurationFlags.AllowsExternalTransitions | ConfigurationFlags.AllowsProtectedTransitions)
        {
            mAutoBinder = autoBinder;
        }

        /// <summary>
        /// Current application state
        /// </summary>
        public ApplicationLayerState CurrentApplicationState => CurrentState as ApplicationLayerState;

        /// <summary>
        /// Interrupt has occurred. This will immediately interrupt any current state transitions and the application layer.
        /// This is meant to be used for something like :
        /// App un-focus
        /// Memory warnings
        /// Corrupted Save warning
        /// etc.
        /// </summary>
        public void Interrupt()
        {
            if (CurrentApplicationState != null)
            {
                // the interrupt function will cancels the transition
                CurrentApplicationState.Interrupt();
            }

            ForceTransitionTo(GetInterruptState());
        }

        private static readonly ApplicationLayerState kInterruptState = new InterruptState();

        /// <summary>
        /// We only want to autobind/teardown when the layer is actually running. Otherwise
        /// there could be some interesting ordering issues
        /// </summary>
        protected override void OnStarting()
        {
            if (mAutoBinder != null)
            {
                OnPreStateTransition += BindNewState;
                OnPostStateTransition += UnbindOldState;
            }
        }

        protected override void OnStarted()
        {
            OnPreStateTransition += PreStateTransitionValidator;
        }

        protected override void OnStopping()
        {
            OnPreStateTransition -= PreStateTransitionValidator;
        }

        protected override void OnStopped()
        {
            if (mAutoBinder != null)
            {
                OnPreStateTransition -= BindNewState;
                OnPostStateTransition -= UnbindOldState;
            }
        }

        /// <summary>
        /// Get the state to use upon an interrupt event
        /// You can derive ApplicationLayer state machine and override this if you want custom logic here
        /// </summary>
        protected virtual ApplicationLayerState GetInterruptState()
        {
            return kInterruptState;
        }

        private void PreStateTransitionValidator(IState<ApplicationLayerDataBase> from, IState<ApplicationLayerDataBase> to)
        {
        }

        private void BindNewState(IState<ApplicationLayerDataBase> from, IState<ApplicationLayerDataBase> to)
        {
            if (!IsIdleState(to))
            {
                mAutoBinder.BindAndSetUp(to);
            }
        }

        private void UnbindOldState(IState<ApplicationLayerDataBase> from, IState<ApplicationLayerDataBase> to)
        {
            if (!IsIdleState(from))
            {
                mAutoBinder.TearDownAndUnbind(from);
            }
        }

        private class InterruptState : ApplicationLayerState
        {
            public InterruptState()
                : base(StateFlags.LayerRetreat)
            {
            }
        }
    }
}

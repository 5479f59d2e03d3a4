using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.StateMachine
{
    /// <summary> Actual FSM implementation (though it is organized around using function types). </summary>
    /// <remarks>
    /// Carbon FSM implements an irregular, single-threaded finite hierarchical FSM.
    /// 
    /// To define a new state machine a client will derive a new class from <see cref="StateMachineBase{TStateMachine,TCommonData}"/>, 
    /// passing itself as the type argument of the base class. TCommonData defines a struct or object type that defines common data 
    /// as input into a state machine. Such data should only be used for inputs and written to by exterior services so behavior is 
    /// always explicit to a developer.
    /// 
    /// Player input, AI behaviors, and cutscene control usually have highly opinionated "directed graph"-like flows where certain 
    /// transitions are only permitted under certain circumstances. Inversely, state machines that are not irregular (semi-lattice, 
    /// lattice, etc.) can allow any transition at any time. In an FSM not requiring predictability, OnStarting, OnStarted, 
    /// OnStopping, and OnStopped might still be implemented, and client classes written in whatever manner convenient.
    /// 
    /// Constructed FSMs are single-threaded only because a game session is a single process that is inherently 
    /// single-threaded. Relegating states a single execution context (i.e. thread) inherently makes them logically consistent, making 
    /// it unnecessary to guard against race conditions during state transitions.
    /// 
    /// On the calling class side roughly every frame or tick the client invokes <see cref="StateMachineBase{TStateMachine,TCommonData}.Tick"/>.
    /// During that method call the currently known <see cref="StateMachineBase{TStateMachine,TCommonData}.CurrentState"/> is 
    /// notified it should execute any functions it wishes to within the execution context.
    /// 
    /// The FSM also notifies states when they are being transitioned into or out of to facilitate setting up or tearing down resources 
    /// related to that state. Monolithic enter/exit state logic is strongly discouraged because it is difficult to follow and browse 
    /// the flow of states of a lattice. In place of a single enter/exit function state code should implement functions that are invoked 
    /// in response to events some other subsystem passes along from the main thread and/or calling class that owns the FSM instance.
    /// 
    /// A pending transition of <see cref="StateMachineBase{TStateMachine,TCommonData}.CurrentState"/> is executed at most once per
    /// <see cref="Tick"/>, before the current state's Tick call.
    /// Multiple transitions per tick should be avoided when possible; as a tick's time interval in video game time is expected to be
    /// small.
    /// </remarks>
    public abstract partial class StateMachineBase<TStateMachine, TCommonData> : IStateMachine where TStateMachine : StateMachineBase<TStateMachine, TCommonData>
    {
        public delegate void StateTransitionDelegate(IState<TCommonData> from, IState<TCommonData> to);

        private static readonly DefaultIdleState kDefaultIdleState = new DefaultIdleState();

        private readonly ConfigurationFlags mFlags;
        private IState<TCommonData> mCurrentState;
        private IState<TCommonData> mTargetState;
        private bool mIsSuspended;
        private TCommonData mFSMData;
        private readonly TransitionToHandler<TCommonData> mTransitionToHandler;

        private sealed class DefaultIdleState : StateBase<TCommonData>
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected StateMachineBase(TCommonData data, ConfigurationFlags flags = ConfigurationFlags.None)
        {
            mFSMData = data;
            mFlags = flags;
            mTransitionToHandler = state => mTargetState = state;
        }

        /// Invoked just after a state is left and before the new state is entered.
        public event StateTransitionDelegate OnPreStateTransition;

        /// Invoked just after a state has been entered.
        public event StateTransitionDelegate OnPostStateTransition;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsIdleState(IState<TCommonData> state)
        {
            return ReferenceEquals(state, kDefaultIdleState);
        }

        [Flags]
        public enum ConfigurationFlags
        {
            None = 0,
            AllowsExternalTransitions = 1,
            AllowsProtectedTransitions = 2,
        }

        /// The frame data for the FSM's current tick.
        protected TCommonData FSMData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mFSMData;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mFSMData = value;
        }

        public IState<TCommonData> CurrentState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mCurrentState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartFSM(IState initialState)
        {
            mCurrentState = kDefaultIdleState;
            mTargetState = null;

            OnStarting();

            mCurrentState = (IState<TCommonData>)initialState;
            mIsSuspended = false;

            OnStarted();

            EnterState(mCurrentState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopFSM()
        {
            if (!ReferenceEquals(null, mTargetState))
            {
                ExecuteStateTransition();
            }

            OnStopping();

            TransitionStateTo(kDefaultIdleState);

            OnStopped();

            mCurrentState = kDefaultIdleState;
            mTargetState = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Suspend()
        {
            mIsSuspended = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resume()
        {
            mIsSuspended = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Tick()
        {
            if (mIsSuspended)
            {
                return;
            }

            if (!ReferenceEquals(null, mTargetState) && !ReferenceEquals(mCurrentState, mTargetState))
            {
                if (mFlags.HasFlag(ConfigurationFlags.AllowsExternalTransitions))
                {
                    ExecuteStateTransition();
                }
                else
                {
                    mTargetState = null;
                }
            }

            mCurrentState.Tick();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ResetFSM()
        {
            TransitionStateTo(kDefaultIdleState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetFSMData(TCommonData payload)
        {
            FSMData = payload;
        }

        ///<summary>
        /// Forcibly set the current state without adhering to any state machine validity rules defined by the class implementing <see cref="StateMachineBase{TStateMachine,TCommonData}"/> .
        ///</summary>
        ///<remarks>
        /// Meant to be used judiciously as part of an initialization routine for a state machine where inputs to a machine are configured,
        /// or in response to a transition requiring high-priority protected transitions.
        ///</remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ForceTransitionTo(IState<TCommonData> newState)
        {
            // Change out an existing target state if active
            if (!ReferenceEquals(null, mTargetState))
            {
                mTargetState = null;
            }
            TransitionStateTo(newState);
        }

        /// Invoked before <see cref="OnStarted"/> when the FSM is started.
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnStarting()
        {
        }

        ///<summary>
        ///Called after <see cref="StateMachineBase{TStateMachine,TCommonData}.OnStarting"/> and by <see cref="StateMachineBase{TStateMachine,TCommonData}.StartFSM"/>
        ///</summary>
        ///<remarks>
        /// After this executes the state machine will invoke Enter on
        /// the entry state of a state machine.
        ///</remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnStarted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnStopping()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnStopped()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TransitionStateTo(IState<TCommonData> toState)
        {
            IState<TCommonData> fromState = mCurrentState;

            mCurrentState.Exit();
            OnPreStateTransition?.Invoke(fromState, toState);
            mCurrentState = toState;
            mTargetState = null;
            EnterState(toState);

            OnPostStateTransition?.Invoke(fromState, toState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteStateTransition()
        {
            TransitionStateTo(mTargetState);
        }

        /// Hands the state the machine's transition handler, then enters it with the FSM data.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnterState(IState<TCommonData> state)
        {
            state.OnTransitionTo = mTransitionToHandler;
            state.Enter(mFSMData);
        }
    }
}

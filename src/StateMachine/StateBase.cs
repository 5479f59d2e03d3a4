/*
 * Implements the IState interface through which a state machine drives each state. Enter stores
 * the shared data and resets three timestamps, each Tick moves the current timestamp into the
 * previous one and records the new time, and Exit runs last. Subclasses override OnEnter, OnTick
 * and OnExit and read RunTime and DeltaTime from those timestamps. They call TransitionTo, which
 * forwards the next state to the handler the machine assigns through OnTransitionTo. Enter must
 * run before Tick or TransitionTo, because the timestamps start at zero.
 */
using System;
using Carbon.Core.Validation;

namespace Carbon.Core.StateMachine
{
    /// <summary>
    /// Base class for Carbon's State Machine pattern.
    /// </summary>
    /// <typeparam name="TCommonData">Data type that is shared across all states.</typeparam>
    public abstract class StateBase<TCommonData> : IState<TCommonData>
    {
        private TCommonData                 mCommonData;

        /// <summary>
        /// The data that is shared across all state classes.
        /// </summary>
        protected TCommonData               CommonData
        {
            get => mCommonData;
            private set => mCommonData = value;
        }
        
        /// <summary>
        /// This must be assigned through OnTransitionTo before TransitionTo runs, because
        /// TransitionTo invokes it directly.
        /// </summary>
        private TransitionToHandler<TCommonData> mTransitionToHandler;

        TransitionToHandler<TCommonData> IState<TCommonData>.OnTransitionTo
        {
            set => mTransitionToHandler = value;
        }

        /// <summary>
        /// These hold DateTime.UtcNow ticks in 100 ns units, and all three stay zero until Enter.
        /// </summary>
        private long mEnterTimestamp;
        private long mLastTickTimestamp;
        private long mCurrentTickTimestamp;


        /// <summary>
        /// The total amount of time that this state has existed.
        /// </summary>
        public TimeSpan RunTime => TimeSpan.FromTicks(mCurrentTickTimestamp - mEnterTimestamp);
        
        /// <summary>
        /// The amount of time passed since the last tick. This is implemented in a virtual function to allow you to
        /// enforce a common update rate (i.e. match the game's Update() interval) because this framework is often
        /// used on subjobs that do not have the same update rate as the game's core update.
        /// </summary>
        public TimeSpan DeltaTime => CalculateDeltaTime();
        
        
        /// <summary>
        /// Called when the state machine moves into your state. Do not use the constructor for state initialization
        /// because your state might be one of several that are pre-created, so you want to ensure consistency
        /// regardless of how many times the state machine enters or re-enters your state.
        /// </summary>
        void IState<TCommonData>.Enter(TCommonData commonData)
        {
            // The timestamps are reset on every Enter, so re-entering a pre-created state starts
            // RunTime and DeltaTime from zero again.
            mCommonData = commonData;
            
            long nowTimestamp = DateTime.UtcNow.Ticks;
            mEnterTimestamp       = nowTimestamp;
            mLastTickTimestamp    = nowTimestamp;
            mCurrentTickTimestamp = nowTimestamp;
            
            OnEnter();
        }

        /// <summary>
        /// Exiting a state marks the last time that your state can use StateBase data (like CommonData)
        /// to do anything. 
        /// </summary>
        void IState<TCommonData>.Exit()
        {
            OnExit();
        }

        /// <summary>
        /// The tick can be thought of as a 'single frame' in which state changes can happen due to external events.
        /// The CommonData is assumed to be shared external data that can be manipulated to drive your state (and
        /// backwards). Time data can also be queried, which can be useful for statistical processing.
        /// </summary>
        void IState<TCommonData>.Tick()
        {
            long nowTimestamp = DateTime.UtcNow.Ticks;

            // Example: for a state entered at tick T that ticks at T+160000 and then T+330000, the
            // second tick gives a DeltaTime of 17 ms and a RunTime of 33 ms.
            mLastTickTimestamp = mCurrentTickTimestamp;
            mCurrentTickTimestamp = nowTimestamp;
            
            // OnTick sees the updated timestamps, so DeltaTime there covers the interval since the
            // previous tick, or since Enter on the first tick.
            OnTick();
        }
        
        /// <summary>
        /// Enter the state.
        /// </summary>
        protected virtual void OnEnter()
        {
            
        }

        /// <summary>
        /// Exit the state.
        /// </summary>
        protected virtual void OnExit()
        {
            
        }

        /// <summary>
        /// Called on every tick of the state.
        /// </summary>
        protected virtual void OnTick()
        {
            
        }

        /// <summary>
        /// Calculate the delta time of your state.
        /// </summary>
        protected virtual TimeSpan CalculateDeltaTime()
        {
            // Returns zero between Enter and the first Tick, because Enter sets both timestamps to
            // the same value.
            return TimeSpan.FromTicks(mCurrentTickTimestamp - mLastTickTimestamp);
        }
        
        /// <summary>
        /// Request that the state machine change states. This is called in things like OnTick() to switch the state.
        /// </summary>
        protected void TransitionTo(StateBase<TCommonData> nextState)
        {
            // The timestamps are zero until Enter, so this assert fails if a state tries to
            // transition before it has been entered.
            Assert.True(mCurrentTickTimestamp > 0);
            mTransitionToHandler(nextState);
        }
    }
}

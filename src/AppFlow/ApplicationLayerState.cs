using System.Runtime.CompilerServices;

using Carbon.Core.Events;
using Carbon.Core.StateMachine;

namespace Carbon.Core.AppFlow
{
    /// <summary>
    /// Each user input (e.g. finger touch) forms one cycle through each of our highest level states.
    /// To make sure the application starts and shuts down cleanly we'd like a notation that allows us
    /// to do a set-up and a tear down action that pairs with every instance.
    /// </summary>
    public abstract partial class ApplicationLayerState: StateBase<ApplicationLayerDataBase>
    {
        [System.Flags]
        protected enum StateFlags
        {
            None = 0,

            // A state with this flag set has "blessed" this layer to move to any upper layer on a level below it's own
            LayerAdvance = 1 << 0,

            // A state with this flag requests to halt retreat from it's layer, for example to persist modified assets
            LayerRetreat = 1 << 1
        }

        readonly StateFlags mFlags;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ApplicationLayerState(StateFlags flags = StateFlags.None)
        {
            mFlags = flags;
        }

        /// <summary>
        /// The layer that runs this state: its event system is the state's inbox and outbox.
        /// </summary>
        protected ApplicationLayerBase Ladder { [MethodImpl(MethodImplOptions.NoInlining)] get => CommonData?.ParentLayer; }

        public bool SupportsLayerAdvance { [MethodImpl(MethodImplOptions.NoInlining)] get => (mFlags & StateFlags.LayerAdvance) != 0; }

        public bool SupportsLayerRetreat { [MethodImpl(MethodImplOptions.NoInlining)] get => (mFlags & StateFlags.LayerRetreat) != 0; }
        
        public IEventBroadcaster Outbox {[MethodImpl(MethodImplOptions.NoInlining)] get => Ladder.Outbox; }
        
        public IEventReceiver Inbox {[MethodImpl(MethodImplOptions.NoInlining)] get => Ladder.Inbox; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void PostEvent(EventBase evt) => Outbox?.Post(evt);
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Interrupt() => OnInterrupt();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool ReadyToTransitionLayer()
        {
            return true;
        }

        /// <summary>
        /// Consider preparing a transition to a different layer. This method will be called by an active application layer
        /// </summary>
        /// <param name="phase">What major application layer is being requested</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PrepareTransitionToLayer(ApplicationPhase phase, out ApplicationLayerTransitionDescriptor transitionDescriptor)
        {
            if (phase != ApplicationPhase.Unknown && CanAdvanceTo(phase))
            {
                // This state has given us permission to move on to the proposed app flow layer, let's construct that layer.
                ApplicationLayerBuilder advancingLayerBuilder;
                OnTransitionToLayer(phase, out advancingLayerBuilder);

                transitionDescriptor = new ApplicationLayerTransitionDescriptor
                {
                    AdvancingLayerBuilder = advancingLayerBuilder
                };
            }
            else if (phase == ApplicationPhase.Unknown)
            {
                // This state wants to retreat from its layer
                PrepareTransition(out transitionDescriptor);
            }
            else
            {
                // Fallback to safety - request no transition.
                transitionDescriptor = new ApplicationLayerTransitionDescriptor();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool CanAdvanceTo(ApplicationPhase proposedLayer)
        {
            return false;
        }

        /// <summary>
        /// Builds the layer of the phase that <see cref="CanAdvanceTo"/> allowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnTransitionToLayer(ApplicationPhase phase, out ApplicationLayerBuilder advancingLayerBuilder)
        {
            advancingLayerBuilder = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void PrepareTransition(out ApplicationLayerTransitionDescriptor transitionDescriptor)
        {
            // Default implementation just frees our layer
            transitionDescriptor = new ApplicationLayerTransitionDescriptor();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnInterrupt()
        {
        }
    }
}

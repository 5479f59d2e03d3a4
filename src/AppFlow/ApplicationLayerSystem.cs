/*
 * Keeps one current application layer and moves between layers through three context slots:
 * current, opening and closing. A transition-ready message moves the current layer into the
 * closing slot and the new layer into the opening slot. Each Update then handles queued phase
 * requests one at a time and tears the closing layer down; once the opening layer reports IsReady,
 * it is activated and made current. Phase requests and responses go through director messages, and
 * layers hear of closings through layer messages. A layer that loses a dependency is deactivated
 * and marked as disrupted, then torn down by the next closing, Pop or Stop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.AppFlow.Events;
using Carbon.Core.Debugger;
using Carbon.Core.Events;
using IMessageEvent = Carbon.Core.Events.IExternalEvent;

namespace Carbon.Core.AppFlow
{
    /// <summary>
    /// Main module for navigating between layers (different "states" of the game)
    /// </summary>
    public sealed class ApplicationLayerSystem : ApplicationComponentMessageBroker, IApplicationLayerSystem
    {
        /// <summary>
        /// Factory for the first layer, called once by Start.
        /// </summary>
        public delegate ApplicationLayerBase AppCommonCreateDelegate();
        public delegate void ApplicationLayerSystemTerminationDelegate();

        /// <summary>
        /// Pairs a phase with its layer. Slots are replaced with new contexts rather than changed,
        /// and a null layer marks an empty slot whose phase is kept for messages.
        /// </summary>
        private sealed class LayerContext
        {
            private readonly ApplicationPhase mPhase;
            private readonly ApplicationLayerBase mLayer;

            public LayerContext(ApplicationPhase phase, ApplicationLayerBase layer)
            {
                mPhase = phase;
                mLayer = layer;
            }

            public ApplicationPhase Phase
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return mPhase; }
            }

            public ApplicationLayerBase Layer
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return mLayer; }
            }
        };

        /// <summary>
        /// Starts with a no-op handler; raised at the end of Stop, after the layers are torn down
        /// and the broker is disconnected.
        /// </summary>
        public event ApplicationLayerSystemTerminationDelegate OnApplicationLayerSystemTerminated = () => { };

        /// <summary>
        /// Handlers passed to HighPrecisionBlockTimer together with kTickLengthWarningThreshold;
        /// each logs the block length and the phases of the slots.
        /// </summary>
        private readonly HighPrecisionBlockTimer.BlockClosedCallback mUpdateWarningDelegate;        // to avoid frequent closure allocations
        private readonly HighPrecisionBlockTimer.BlockClosedCallback mSetupWarningDelegate;         // to avoid frequent closure allocations
        private readonly HighPrecisionBlockTimer.BlockClosedCallback mShutdownWarningDelegate;      // to avoid frequent closure allocations
        private readonly HighPrecisionBlockTimer.BlockClosedCallback mDeactivateWarningDelegate;    // to avoid frequent closure allocations

        // timer warning values
        private static readonly TimeSpan kTickLengthWarningThreshold = TimeSpan.FromMilliseconds(16.6666);

        // the layer
        private readonly ApplicationLayerBase.LayerDependencyLostDelegate mLayerDependencyLostHandler;
        /// <summary>
        /// Filled by HandleApplicationPhaseRequestEvent and drained by at most one entry per
        /// Update.
        /// </summary>
        private Queue<ApplicationPhase> mPhaseRequestQueue;
        private Queue<ApplicationPhase> mPhaseExitQueue;
        /// <summary>
        /// Contexts restored by PopLayerContext; an empty stack restores a None context instead.
        /// </summary>
        private Stack<LayerContext> mContextStack;
        /// <summary>
        /// All three slots start empty with phase None, so code checks Layer for null rather than
        /// the slot itself.
        /// </summary>
        private LayerContext mCurrentLayer = new LayerContext(ApplicationPhase.None, null);
        private LayerContext mOpeningLayer = new LayerContext(ApplicationPhase.None, null);
        private LayerContext mClosingLayer = new LayerContext(ApplicationPhase.None, null);
        /// <summary>
        /// Holds the current layer after it loses a dependency, until ProcessPendingLayerClosing,
        /// Pop or Stop tears it down.
        /// </summary>
        private ApplicationLayerBase mDisruptedLayer;

        /// <summary>
        /// The data that the states of every layer share; set before <see cref="Start"/>.
        /// </summary>
        public ApplicationLayerDataBase SharedData { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Reports None during a transition, because the ready handler empties the current slot
        /// until the opening layer activates.
        /// </summary>
        ApplicationPhase IApplicationLayerSystem.CurrentPhase
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mCurrentLayer.Phase; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IApplicationLayer IApplicationLayerSystem.GetLayerForPhase(ApplicationPhase phase)
        {
            // Only the current layer is reachable; opening and closing layers give null even when
            // the phase matches.
            return mCurrentLayer.Phase == phase ? mCurrentLayer.Layer : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        TApplicationLayer IApplicationLayerSystem.GetLayerForPhaseTyped<TApplicationLayer>(ApplicationPhase phase)
        {
            // Also null when the current layer is not a TApplicationLayer.
            return mCurrentLayer.Phase == phase ? mCurrentLayer.Layer as TApplicationLayer : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApplicationLayerSystem(int maxNumLayers)
        {
            // maxNumLayers is only the initial capacity; Queue and Stack grow past it.
            mPhaseRequestQueue = new Queue<ApplicationPhase>(maxNumLayers);
            mPhaseExitQueue = new Queue<ApplicationPhase>(maxNumLayers);
            mContextStack = new Stack<LayerContext>(maxNumLayers);
            
            // Method groups are turned into delegates once here, so each Update passes the same
            // cached instances.
            mUpdateWarningDelegate = OnUpdateBlockTimerEnd;
            mSetupWarningDelegate = OnSetupBlockTimerEnd;
            mShutdownWarningDelegate = OnTeardownBlockTimerEnd;
            mDeactivateWarningDelegate = OnDeactivateBlockTimerEnd;

            // Kept in a field so the same delegate instance is added to and removed from each
            // layer's OnDependencyLost.
            mLayerDependencyLostHandler = LayerDependencyLostHandler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUpdateBlockTimerEnd(TimeSpan blockTime)
        {
            CarbonLogger.LogWarning(CarbonLogGroup.Timer, $"{nameof(Update)} exceeded timer warning threshold. Block Length {blockTime.TotalMilliseconds} ms. Closing Layer {mClosingLayer.Phase} Current Layer {mCurrentLayer.Phase} Opening Layer {mOpeningLayer.Phase}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSetupBlockTimerEnd(TimeSpan blockTime)
        {
            CarbonLogger.LogWarning(CarbonLogGroup.Timer, $"{nameof(ProcessPendingLayerOpening)} exceeded timer warning threshold. Block Length {blockTime.TotalMilliseconds} ms. Opening Layer {mOpeningLayer.Phase}. Closing Layer {mClosingLayer.Phase}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTeardownBlockTimerEnd(TimeSpan blockTime)
        {
            CarbonLogger.LogWarning(CarbonLogGroup.Timer, $"{nameof(ProcessPendingLayerClosing)} exceeded timer warning threshold. Block Length {blockTime.TotalMilliseconds} ms. Opening Layer {mOpeningLayer.Phase}. Closing Layer {mClosingLayer.Phase}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDeactivateBlockTimerEnd(TimeSpan blockTime)
        {
            CarbonLogger.LogWarning(CarbonLogGroup.Timer, $"{nameof(ProcessPendingLayerClosing)} exceeded timer warning threshold. Block Length {blockTime.TotalMilliseconds} ms. Opening Layer {mOpeningLayer.Phase}. Closing Layer {mClosingLayer.Phase}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start(AppCommonCreateDelegate createCb)
        {
            // Connect comes first so that OnConnect registers the message handlers before any
            // layer exists.
            Connect();

            ApplicationLayerBase layer = createCb();
            layer.Setup(this, InteriorEventSystem);
            layer.OnDependencyLost += mLayerDependencyLostHandler;
            // The first layer skips the transition-ready path: it goes straight into the opening
            // slot, which is also why the dependency-lost handler is attached here, and it becomes
            // current on the first Update that finds it ready.
            mOpeningLayer = new LayerContext(layer.Phase, layer);
        }

        /// <summary>
        /// Builds and sets up the layer that a state advances to; it opens once the transition-ready message is received.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Push(ApplicationLayerBuilder layerBuilder)
        {
            ApplicationLayerBase layer = layerBuilder();
            // Setup runs before the message is sent, so the layer is already set up when the
            // system moves it into the opening slot.
            layer.Setup(this, InteriorEventSystem);

            IMessageEvent msgEvent = ApplicationLayerTransitionReadyEvent.GetEvent(layer);
            SendLayerMessage(msgEvent);
            // The event came from Reserve; this method's reference is released once the message is
            // sent.
            ReleaseReference(ref msgEvent);
        }

        /// <summary>
        /// Tears down the current layer (and so many more) that a state retreats from.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Pop(int count)
        {
            while (count-- > 0)
            {
                // Each pop tears down the current layer and restores the previous context, or an
                // empty None context once the stack is exhausted.
                PopLayerContext(out var poppedContext);

                // A layer that lost its dependency is torn down by its retreat; Stop must not tear it down again.
                if (poppedContext.Layer == mDisruptedLayer)
                {
                    mDisruptedLayer = null;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            // A disrupted layer is handled first; if popping did not reach it, it is torn down on
            // its own.
            if (mDisruptedLayer != null)
            {
                ApplicationLayerBase failureLayer = mDisruptedLayer;
                PopLayerContext(out var poppedContext);
                mDisruptedLayer = null;

                if (poppedContext.Layer != failureLayer)
                {
                    failureLayer.Uninitialize();
                    failureLayer.Destroy();
                }
            }

            while (mContextStack.Count > 0)
            {
                PopLayerContext(out var poppedContext);
                mCurrentLayer.Layer.Uninitialize();
                mCurrentLayer.Layer.Destroy();
            }

            // A layer still in the current slot after the stack empties is torn down, and the slot
            // is reset.
            if (mCurrentLayer.Layer != null)
            {
                mCurrentLayer.Layer.Uninitialize();
                mCurrentLayer.Layer.Destroy();
                mCurrentLayer = new LayerContext(ApplicationPhase.None, null);
            }

            Disconnect();

            OnApplicationLayerSystemTerminated?.Invoke();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update()
        {
            // The threshold of 16.6666 ms is 1000/60 ms, one frame at 60 frames per second, and it
            // applies to the whole tick.
            using (var block = HighPrecisionBlockTimer.EnterClosedBlock(kTickLengthWarningThreshold, mUpdateWarningDelegate))
            {
                ProcessReceivedEvents();
                ProcessPendingLayerRequest();
                // Closing runs before opening, so in a tick where both slots hold layers, the old
                // layer is torn down before the new one activates.
                ProcessPendingLayerClosing();
                ProcessPendingLayerOpening();

                var layer = mCurrentLayer.Layer;
                if (layer != null)
                {
                    layer.Update();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Interrupt()
        {
            // Interrupt only deactivates; teardown waits for the closing path, Pop or Stop.
            if (mCurrentLayer.Layer == null)
            {
                return;
            }

            mCurrentLayer.Layer.Deactivate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessPendingLayerRequest()
        {
            // Requests wait while no layer is current or a transition is in flight, and at most
            // one is taken per tick.
            if (mCurrentLayer.Layer != null && mClosingLayer.Layer == null && mOpeningLayer.Layer == null && mPhaseRequestQueue.Count > 0)
            {
                ApplicationPhase requestedPhase = mPhaseRequestQueue.Dequeue();
                ApplicationPhase currentPhase = mCurrentLayer.Phase;

                // Short-circuit order matters here: the layer is asked to unload only for a
                // different phase, and to begin the transition only if it agreed to unload. The
                // director gets an accepted or a refused response either way.
                if (ValidateLayerTransitionRequest(currentPhase, requestedPhase) && mCurrentLayer.Layer.UnloadRequested() && mCurrentLayer.Layer.BeginTransition((currentPhase, requestedPhase)))
                {
                    IMessageEvent msgEvent = ApplicationPhaseChangeResponseEvent.GetEvent(requestedPhase, true);

                    SendDirectorMessage(msgEvent);

                    ReleaseReference(ref msgEvent);
                }
                else
                {
                    IMessageEvent msgEvent = ApplicationPhaseChangeResponseEvent.GetEvent(requestedPhase, false);

                    SendDirectorMessage(msgEvent);

                    ReleaseReference(ref msgEvent);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessPendingLayerClosing()
        {
            if (mClosingLayer.Layer != null)
            {
                // The outer block times the whole closing and the inner block times only
                // Deactivate, each with its own warning.
                using (HighPrecisionBlockTimer.EnterClosedBlock(kTickLengthWarningThreshold, mShutdownWarningDelegate))
                {
                    using (HighPrecisionBlockTimer.EnterClosedBlock(kTickLengthWarningThreshold, mDeactivateWarningDelegate))
                    {
                        if (mClosingLayer.Layer != null)
                        {
                            mClosingLayer.Layer.Deactivate();
                        }
                    }

                    if (mClosingLayer.Layer != null)
                    {
                        LayerContext closedContext;

                        // A disrupted layer is torn down directly, without popping the stack.
                        if (mDisruptedLayer != null && mDisruptedLayer == mClosingLayer.Layer)
                        {
                            mDisruptedLayer.Uninitialize();
                            mDisruptedLayer.Destroy();
                            mDisruptedLayer = null;
                        }
                        else
                        {
                            // If the closing layer is still current, it is popped and the previous
                            // context restored. In the usual case the ready handler has already
                            // emptied the current slot, and the closing context is torn down as it
                            // is.
                            if (mCurrentLayer.Layer == mClosingLayer.Layer)
                            {
                                PopLayerContext(out closedContext);
                            }
                            else
                            {
                                closedContext = mClosingLayer;
                            }

                            if (closedContext.Layer != null)
                            {
                                closedContext.Layer.Uninitialize();
                                closedContext.Layer.Destroy();
                            }
                        }

                        LayerContext oldClosingContext = mClosingLayer;

                        // If the layers are the same then we are returning to the previous state. OpeningLayer has some setup happening in the constructor,
                        // clear it out if it's returning to the closed context
                        if (oldClosingContext.Phase == mOpeningLayer.Phase)
                        {
                            mOpeningLayer.Layer.Uninitialize();
                            mOpeningLayer.Layer.Destroy();
                            mOpeningLayer = new LayerContext(mOpeningLayer.Phase, null);
                        }

                        // The slot is emptied but keeps its phase, which the opening step later
                        // reads as the old phase.
                        mClosingLayer = new LayerContext(mClosingLayer.Phase, null);

                        // The error flag is set when the closed phase equals the phase that is now
                        // current.
                        IMessageEvent msgEvent = ApplicationPhaseChangedEvent.GetEvent(oldClosingContext.Phase, mCurrentLayer.Phase, oldClosingContext.Phase == mCurrentLayer.Phase);
                        
                        SendDirectorMessage(msgEvent);
                        
                        ReleaseReference(ref msgEvent);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessPendingLayerOpening()
        {
            // Nothing happens until the opening layer reports IsReady, which may take several
            // ticks.
            if (mOpeningLayer.Layer != null && mOpeningLayer.Layer.IsReady)
            {
                using (HighPrecisionBlockTimer.EnterClosedBlock(kTickLengthWarningThreshold, mSetupWarningDelegate))
                {
                    mOpeningLayer.Layer.Activate();

                    // Ensure we've actually transitioned to a new state
                    if (mCurrentLayer.Layer != mOpeningLayer.Layer)
                    {
                        // PushLayerContext tears down any layer still in the current slot and
                        // makes the opening context current.
                        PushLayerContext(mOpeningLayer);

                        // The old phase comes from the emptied closing slot, which kept its phase.
                        IMessageEvent changedMsgEvent = ApplicationPhaseChangedEvent.GetEvent(mClosingLayer.Phase, mCurrentLayer.Phase, false);
                        
                        SendDirectorMessage(changedMsgEvent);
                        
                        ReleaseReference(ref changedMsgEvent);
                    }

                    // Emptying the opening slot lets ProcessPendingLayerRequest take the next
                    // request.
                    mOpeningLayer = new LayerContext(mOpeningLayer.Phase, null);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PushLayerContext(LayerContext newContext)
        {
            if (mCurrentLayer.Layer != null)
            {
                // A refusal is only logged; the layer is torn down regardless.
                if (!mCurrentLayer.Layer.DestroyRequested())
                {
                    // If a stack level doesn't want to be destroyed there is either something wrong or the previous layer needs to hold onto references
                    CarbonLogger.LogError(CarbonLogGroup.AppFlow, $"Stack level {mCurrentLayer.Phase} does not want to be destroyed.  This may be a configuration error.");
                }

                mCurrentLayer.Layer.Uninitialize();
                mCurrentLayer.Layer.Destroy();
            }

            mCurrentLayer = newContext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopLayerContext(out LayerContext poppedContext)
        {
            if (mCurrentLayer.Layer != null)
            {
                mCurrentLayer.Layer.Uninitialize();
                mCurrentLayer.Layer.Destroy();
            }

            poppedContext = mCurrentLayer;
            mCurrentLayer = mContextStack.Count > 0 ? mContextStack.Pop() : new LayerContext(ApplicationPhase.None, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnConnect(IApplicationComponent component)
        {
            // These subscriptions feed the request queue, exit handling, and the opening and
            // closing slots.
            ConnectToReceive<ApplicationPhaseChangeEvent>(HandleApplicationPhaseRequestEvent);
            ConnectToReceive<ApplicationPhaseExitEvent>(HandleApplicationPhaseExitEvent);
            ConnectToReceive<ApplicationLayerTransitionReadyEvent>(HandleApplicationLayerTransitionReadyEvent);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnDisconnect(IApplicationComponent component)
        {
            RemoveMessageConnection();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleApplicationPhaseRequestEvent(ApplicationPhaseChangeEvent evt)
        {
            mPhaseRequestQueue.Enqueue(evt.DesiredPhase);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleApplicationPhaseExitEvent(ApplicationPhaseExitEvent evt)
        {
            // Exit is handled at once, inside the message handler: the current phase is recorded
            // and every layer is torn down by Stop.
            mPhaseExitQueue.Enqueue(mCurrentLayer.Phase);
            Stop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleApplicationLayerTransitionReadyEvent(ApplicationLayerTransitionReadyEvent evt)
        {
            ApplicationLayerBase newLayer = evt.NewLayer;

            if (newLayer == null)
            {
                CarbonLogger.LogError(CarbonLogGroup.AppFlow, "Receiver claims a layer is ready but the event instance is null");
                return;
            }

            if (!ValidateLayerInstance(newLayer.Phase, newLayer))
            {
                CarbonLogger.LogError(CarbonLogGroup.AppFlow, "Layer instance is in opening/closing data, but not both.");
                return;
            }

            // A layer that is already opening is logged and the whole system stopped before the
            // new layer takes the opening slot.
            if(mOpeningLayer.Layer != null)
            {
                CarbonLogger.LogError(CarbonLogGroup.AppFlow, "Receiver claims a layer is ready but there is an open layer.");
                Stop();
            }

            mOpeningLayer = new LayerContext(newLayer.Phase, newLayer);

            // The current layer becomes the closing one and the current slot empties, so
            // CurrentPhase reads None until the new layer activates.
            mClosingLayer = mCurrentLayer;
            mCurrentLayer = new LayerContext(ApplicationPhase.None, null);

            // The dependency-lost handler moves from the old layer to the new one.
            if (mClosingLayer.Layer != null)
            {
                mClosingLayer.Layer.OnDependencyLost -= mLayerDependencyLostHandler;
            }
            mOpeningLayer.Layer.OnDependencyLost += mLayerDependencyLostHandler;

            // Layers are told that a phase is closing; the teardown itself waits for the next
            // Update.
            IMessageEvent msgEvent = ApplicationPhaseClosingEvent.GetEvent();
            SendLayerMessage(msgEvent);
            ReleaseReference(ref msgEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LayerDependencyLostHandler(ApplicationLayerBase layer)
        {
            // Only the current layer, with no transition in flight, can be marked disrupted;
            // anything else is logged and ignored.
            if (mOpeningLayer.Layer != null || layer == null || layer != mCurrentLayer.Layer || mClosingLayer.Layer != null)
            {
                CarbonLogger.LogError(CarbonLogGroup.AppFlow, "Dependency dead invalid layer.");
                return;
            }

            mDisruptedLayer = layer;

            // Unsubscribed so the same layer cannot report twice.
            layer.OnDependencyLost -= mLayerDependencyLostHandler;

            Interrupt();

            // Asks the director for phase None once the layer is deactivated; the disrupted layer
            // itself is torn down later by the closing step, Pop or Stop.
            IMessageEvent changePhaseEvent = ApplicationPhaseChangeEvent.GetEvent(ApplicationPhase.None);
            SendDirectorMessage(changePhaseEvent);
            ReleaseReference(ref changePhaseEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateLayerTransitionRequest(ApplicationPhase from, ApplicationPhase to)
        {
            // Only a request for the phase that is already current is refused here.
            return from != to;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateLayerInstance(ApplicationPhase targetPhase, ApplicationLayerBase obj)
        {
            // A null layer passes; otherwise the target phase must match the layer's own phase.
            return obj == null || targetPhase == obj.Phase;
        }
    }
}

/*
 * Relays events between two asynchronous event systems: an interior one, which serves as the
 * outbox of the broker and its connected components, and an exterior one. Registering a publisher
 * for an event type hooks a type-filtered receiver on the interior system that forwards matching
 * events out, targeted at that type's subscribers. Registering a subscriber hooks the mirror
 * receiver on the exterior system, which forwards events in, targeted at the publishers. The value
 * each forward's Post returns is recorded in a shared set, so that an event reaching the opposite
 * forwarding receiver is dropped once instead of bouncing back. ProcessReceivedEvents pumps the
 * interior system, then the exterior system, then updates every connected component.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

using Carbon.Core.Events;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Extensions;
using Carbon.Core.Pooling;

namespace Carbon.Core.AppFlow
{
    public abstract class ApplicationComponentMessageBroker : IApplicationComponent
    {
        /// <summary>
        /// Default initial capacity of publisher- and subscriber- sets.
        /// </summary>
        const int kPubSubInitialSize = 8;
        
        /// <summary>
        /// Only the receivers created by RegisterSubscriber are registered here.
        /// </summary>
        private readonly AsynchronousEventSystem mExteriorEventSystem;
        /// <summary>
        /// Holds the handlers from ConnectToReceive, the publisher receivers, and every post from
        /// the Send methods and ForwardIn.
        /// </summary>
        private readonly AsynchronousEventSystem mInteriorEventSystem;

        private readonly List<IApplicationComponent> mComponents;
        /// <summary>
        /// Per event type, a list is created on the first registration and is never removed, even
        /// once it is empty.
        /// </summary>
        private readonly Dictionary<Type, List<Name>> mPublishers;
        private readonly Dictionary<Type, List<Name>> mSubscribers;
        /// <summary>
        /// Holds events that one forward posted and that the opposite forward should skip; each
        /// entry is removed when it is first seen.
        /// </summary>
        private readonly HashSet<AsynchronousEvent> mForwardedEvents;

        protected AsynchronousEventSystem ExteriorEventSystem { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mExteriorEventSystem; }
        protected AsynchronousEventSystem InteriorEventSystem { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mInteriorEventSystem; }
        
        /// <summary>
        /// Components reading the broker's outbox post into the interior system, where the
        /// publisher receivers watch.
        /// </summary>
        IEventReceiver IApplicationComponent.Outbox { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mInteriorEventSystem; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ApplicationComponentMessageBroker()
        {
            mExteriorEventSystem = new AsynchronousEventSystem();
            mInteriorEventSystem = new AsynchronousEventSystem();
            mComponents = new List<IApplicationComponent>();
            mPublishers = new Dictionary<Type, List<Name>>();
            mSubscribers = new Dictionary<Type, List<Name>>();
            mForwardedEvents = new HashSet<AsynchronousEvent>();
        }

        public abstract void Update();

        /// <summary>
        /// Connect a (non-external) application component to this message broker.
        /// The component will be subjected to message broker pump cycles.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Connect(IApplicationComponent component)
        {
            // Checked only in debug builds; connecting the broker to itself would make
            // ProcessReceivedEvents call Update on the broker.
            Debug.Assert(component != this);
            
            // The hook runs before the component joins the pump list.
            OnConnect(component);
            mComponents.Add(component);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Disconnect(IApplicationComponent component)
        {
            // The hook runs while the component is still in the pump list.
            OnDisconnect(component);
            mComponents.RemoveSingle(component);
        }

        /// <summary>
        /// Connects the broker itself: the deriving class hooks its handlers to the interior event system.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Connect() => OnConnect(null);

        /// <summary>
        /// Passes null so that overrides can tell the broker itself apart from a component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Disconnect() => OnDisconnect(null);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ConnectToReceive<TEvent>(Carbon.Core.Events.EventHandler<TEvent> handler) where TEvent : EventBase
        {
            this.mInteriorEventSystem.AddHandler(handler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RemoveMessageConnection()
        {
            this.mInteriorEventSystem.RemoveAllHandlers();
        }

        /// <summary>
        /// Posts a copy to the listeners of the broker's outbox; the caller releases the original.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SendDirectorMessage(IExternalEvent evt)
        {
            this.mInteriorEventSystem.Post(evt.Clone());
        }

        /// <summary>
        /// Posts a copy to the layers, which share the interior event system; the caller releases the original.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SendLayerMessage(IExternalEvent evt)
        {
            this.mInteriorEventSystem.Post(evt.Clone());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void ReleaseReference(ref IExternalEvent evt)
        {
            ((IReleasable)evt).Release();
            // Clearing the caller's reference keeps the released event from being used again.
            evt = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterPublisher<TEvent>(Name publisher) where TEvent : ExternalEvent<TEvent>, new()
        {
            var tType = typeof(TEvent);
            List<Name> publishers;

            // The first publisher of a type registers the forwarding receiver. Later publishers
            // only join the list, so registering A and then B for one type still yields a single
            // receiver.
            if (!mPublishers.TryGetValue(tType, out publishers))
            {
                publishers = new List<Name>(kPubSubInitialSize);
                mPublishers[tType] = publishers;

                var receiver = new EventReceiver<TEvent>(ForwardOut);
                // The filter admits null and events whose EventType is exactly TEvent.
                FilteredEventReceiver filteredReceiver = se => se == null || se.EventType == tType;
                mInteriorEventSystem.RegisterEventReceiver(receiver, filteredReceiver);
            }

            // Duplicate names are rejected only in debug builds; a release build would list the
            // name twice.
            Debug.Assert(!publishers.Contains(publisher));
            publishers.Add(publisher);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnregisterPublisher<TEvent>(Name publisher) where TEvent : ExternalEvent<TEvent>, new()
        {
            var tType = typeof(TEvent);
            List<Name> publishers;

            if (!mPublishers.TryGetValue(tType, out publishers))
            {
                // Unregistering from a type that was never registered is a silent no-op. The
                // receiver stays hooked even after the last publisher leaves.
                return;
            }

            Debug.Assert(publishers.Contains(publisher));
            publishers.RemoveSingle(publisher);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterSubscriber<TEvent>(Name subscriber) where TEvent : ExternalEvent<TEvent>, new()
        {
            var tType = typeof(TEvent);
            List<Name> subscribers;

            if (!mSubscribers.TryGetValue(tType, out subscribers))
            {
                subscribers = new List<Name>(kPubSubInitialSize);
                mSubscribers[tType] = subscribers;

                // Mirrors RegisterPublisher, but the receiver listens on the exterior system and
                // forwards inward.
                var receiver = new EventReceiver<TEvent>(ForwardIn);
                FilteredEventReceiver filteredReceiver = se => se == null || se.EventType == tType;
                mExteriorEventSystem.RegisterEventReceiver(receiver, filteredReceiver);
            }

            Debug.Assert(!subscribers.Contains(subscriber));
            subscribers.Add(subscriber);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnregisterSubscriber<TEvent>(Name subscriber) where TEvent : ExternalEvent<TEvent>, new()
        {
            var tType = typeof(TEvent);
            List<Name> subscribers;

            // Mirrors UnregisterPublisher; the exterior receiver stays registered.
            if (!mSubscribers.TryGetValue(tType, out subscribers))
            {
                return;
            }

            Debug.Assert(subscribers.Contains(subscriber));
            subscribers.RemoveSingle(subscriber);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ProcessReceivedEvents()
        {
            // Interior events are delivered before exterior ones. Components update only after
            // both systems have been drained.
            this.mInteriorEventSystem.ProcessPendingEvents();
            this.mExteriorEventSystem.ProcessPendingEvents();
            foreach (var component in mComponents)
            {
                component.Update();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnConnect(IApplicationComponent component)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnDisconnect(IApplicationComponent component)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ForwardOut<TEvent>(TEvent evt) where TEvent : ExternalEvent<TEvent>, new()
        {
            // An event that the broker forwarded in is not sent back out.
            if (mForwardedEvents.Remove(evt))
            {
                return;
            }

            // Yields null when no subscriber was ever registered for this type.
            var subscribers = mSubscribers.GetValueOrDefault(typeof(TEvent));
            mForwardedEvents.Add(this.mExteriorEventSystem.Post(evt, subscribers));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ForwardIn<TEvent>(TEvent evt) where TEvent : ExternalEvent<TEvent>, new()
        {
            // An event that the broker forwarded out is not sent back in.
            if (mForwardedEvents.Remove(evt))
            {
                return;
            }

            // Targets the publishers registered for the type. The returned value is recorded so
            // that ForwardOut drops the event when the interior publisher receiver sees it.
            mForwardedEvents.Add(this.mInteriorEventSystem.Post(evt, mPublishers.GetValueOrDefault(typeof(TEvent))));
        }
    }
}

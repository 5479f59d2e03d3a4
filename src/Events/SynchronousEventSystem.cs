/*
 * Dispatches events synchronously to handlers registered for an exact event type. Each type maps
 * to one poster holding a multicast delegate. AddHandler creates the poster on first use, and
 * RemoveHandler drops it once it has no listeners. Post finds the poster by the event's runtime
 * type and invokes all its listeners in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Carbon.Core.Events
{
    public class SynchronousEventSystem : IEventSystem, IEventBroadcaster, IEventReceiver
    {
        private Dictionary<Type, EventPosterBase> mHandlers = new Dictionary<Type, EventPosterBase>(EventBase.kApproxNumberOfDerivedTypes);

        public void AddHandler<T>(EventHandler<T> handler) where T : EventBase
        {
            EventPosterBase poster;
            if (!mHandlers.TryGetValue(typeof(T), out poster))
            {
                // Each key typeof(T) only ever holds an EventPoster<T>, which keeps the casts in
                // AddHandler and RemoveHandler valid.
                poster = new EventPoster<T>();
                mHandlers.Add(typeof(T), poster);
            }

            ((EventPoster<T>)poster).Listen += handler;
        }

        public void RemoveHandler<T>(EventHandler<T> handler) where T : EventBase
        {
            EventPosterBase poster;
            if (!mHandlers.TryGetValue(typeof(T), out poster))
                return;

            ((EventPoster<T>)poster).Listen -= handler;
            // Removing the last listener drops the entry, so HasHandler and Post treat the type as
            // unregistered.
            if (poster.IsEmpty)
                mHandlers.Remove(typeof(T));
        }

        public void RemoveAllHandlers()
        {
            mHandlers.Clear();
        }

        public virtual void Post(EventBase evt)
        {
            EventPosterBase poster;
            // The lookup uses the runtime type, so a handler registered for a base class does not
            // receive derived events.
            if (mHandlers.TryGetValue(evt.GetType(), out poster))
                poster.DeliverEvent(evt);
        }

        public bool HasHandler(EventBase evt)
        {
            EventPosterBase poster;
            return mHandlers.TryGetValue(evt.GetType(), out poster) && !poster.IsEmpty;
        }

        /// <summary>
        /// Calls are compiled out unless FEATURE_DEBUG_LOGSTATE is defined, and the file is
        /// overwritten on each call.
        /// </summary>
        [Conditional("FEATURE_DEBUG_LOGSTATE")]
        public void LogHandlers(string filename)
        {
            using (var writer = new StreamWriter(filename))
            {
                foreach (var pair in mHandlers)
                {
                    writer.WriteLine("{0} ({1} receivers)", pair.Key.Name, pair.Value.ReceiverCount);
                    pair.Value.LogListeners(writer);
                }
            }
        }

        private class EventPoster<T> : EventPosterBase where T : EventBase
        {
            private event EventHandler<T> mListeners;

            public event EventHandler<T> Listen
            {
                add
                {
                    mListeners += value;
                }
                remove
                {
                    // Delegate removal takes out the last matching occurrence, so a handler added
                    // twice needs two removals.
                    mListeners -= value;
                }
            }

            public override bool IsEmpty
            {
                get
                {
                    return mListeners == null;
                }
            }

            public override int ReceiverCount
            {
                get
                {
                    return mListeners == null ? 0 : mListeners.GetInvocationList().Length;
                }
            }

            public override void DeliverEvent(EventBase evt)
            {
                // Delegates are immutable, so the copied list is invoked in full even if a
                // listener adds or removes handlers meanwhile; an exception from one listener
                // stops the rest.
                var listeners = mListeners;
                if (listeners != null)
                    listeners((T)evt);
            }

            public override void LogListeners(TextWriter writer)
            {
                var listeners = mListeners;
                if (listeners == null)
                    return;

                foreach (Delegate listener in listeners.GetInvocationList())
                {
                    writer.WriteLine("\t{0}.{1}", listener.Method.DeclaringType, listener.Method.Name);
                }
            }
        }

        private abstract class EventPosterBase
        {
            public abstract bool IsEmpty { get; }

            public abstract int ReceiverCount { get; }

            public abstract void DeliverEvent(EventBase evt);

            [Conditional("FEATURE_DEBUG_LOGSTATE")]
            public abstract void LogListeners(TextWriter writer);
        }
    }
}

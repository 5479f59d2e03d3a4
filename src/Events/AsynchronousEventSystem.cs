/*
 * Buffers posted asynchronous events until ProcessPendingEvents, then hands each one to the
 * handlers of its type and to every event receiver whose filter accepts it, and releases it to its
 * pool. Other events are dispatched at once, as by the synchronous system.
 */
using System.Collections.Generic;
using Carbon.Core.Pooling;

namespace Carbon.Core.Events
{
    public delegate void EventReceiver<TEvent>(TEvent evt) where TEvent : AsynchronousEvent;

    public delegate bool FilteredEventReceiver(AsynchronousEvent evt);

    public class AsynchronousEventSystem : SynchronousEventSystem, IAsynchronousEventSystem
    {
        private readonly object mLock = new object();
        private List<AsynchronousEvent> mPendingEvents = new List<AsynchronousEvent>();
        private List<AsynchronousEvent> mSpareBuffer = new List<AsynchronousEvent>();
        private readonly List<KeyValuePair<FilteredEventReceiver, EventReceiver<AsynchronousEvent>>> mReceivers =
            new List<KeyValuePair<FilteredEventReceiver, EventReceiver<AsynchronousEvent>>>();

        /// <summary> The receiver gets every dispatched event that the filter accepts. </summary>
        public void RegisterEventReceiver<TEvent>(EventReceiver<TEvent> receiver, FilteredEventReceiver filter) where TEvent : AsynchronousEvent
        {
            mReceivers.Add(new KeyValuePair<FilteredEventReceiver, EventReceiver<AsynchronousEvent>>(filter, evt => receiver((TEvent)evt)));
        }

        public override void Post(EventBase evt)
        {
            var asyncEvent = evt as AsynchronousEvent;
            if (asyncEvent == null)
            {
                base.Post(evt);
                return;
            }

            lock (mLock)
            {
                mPendingEvents.Add(asyncEvent);
            }
        }

        /// <summary> Posts a copy of an external event for the named recipients, so the caller keeps the original; returns the copy, or null when there are no recipients. </summary>
        public TEvent Post<TEvent>(TEvent evt, List<Name> recipients) where TEvent : ExternalEvent<TEvent>, new()
        {
            if (recipients == null || recipients.Count == 0)
            {
                return null;
            }

            TEvent copy = evt.Clone();
            Post(copy);
            return copy;
        }

        public void ProcessPendingEvents()
        {
            List<AsynchronousEvent> events = GetBufferedEvents();
            DispatchEventsToListeners(events);
            ReleaseBufferedEvents(events);
        }

        public List<AsynchronousEvent> GetBufferedEvents()
        {
            lock (mLock)
            {
                List<AsynchronousEvent> events = mPendingEvents;
                mPendingEvents = mSpareBuffer ?? new List<AsynchronousEvent>();
                mSpareBuffer = null;
                return events;
            }
        }

        public void ReleaseBufferedEvents(List<AsynchronousEvent> buffer)
        {
            foreach (AsynchronousEvent evt in buffer)
            {
                ((IReleasable)evt).Release();
            }

            buffer.Clear();
            lock (mLock)
            {
                mSpareBuffer = buffer;
            }
        }

        public void DispatchEventsToListeners(List<AsynchronousEvent> events)
        {
            foreach (AsynchronousEvent evt in events)
            {
                base.Post(evt);
                foreach (var receiver in mReceivers)
                {
                    if (receiver.Key(evt))
                        receiver.Value(evt);
                }
            }
        }
    }
}

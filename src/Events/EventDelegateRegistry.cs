/*
 * Keeps an ordered list of handlers for one event type and calls them in registration order.
 */
using System.Collections.Generic;

namespace Carbon.Core.Events
{
    public class EventDelegateRegistry<TEvent> : IEventDelegateRegistry where TEvent : EventBase
    {
        private const int kHandlersEstimate = 10;
        private readonly List<EventHandler<TEvent>> mHandlers = new List<EventHandler<TEvent>>(kHandlersEstimate);

        void IEventDelegateRegistry.Post(EventBase ev)
        {
            TEvent evt = (TEvent)ev;
            for (int i = 0; i < mHandlers.Count; i++)
            {
                mHandlers[i](evt);
            }
        }

        /// <summary>
        /// Duplicates are kept, and Deregister removes only the first match, so each Register needs
        /// its own Deregister.
        /// </summary>
        public void Register(EventHandler<TEvent> listener)
        {
            mHandlers.Add(listener);
        }

        public void Deregister(EventHandler<TEvent> listener)
        {
            mHandlers.Remove(listener);
        }
    }
}

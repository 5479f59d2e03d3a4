/*
 * Adds a typed Clone to pooled events and exposes it through IExternalEvent as an EventBase.
 */
namespace Carbon.Core.Events
{
    public abstract class ExternalEvent<TEvent> : AsynchronousEvent<TEvent>, IExternalEvent where TEvent : ExternalEvent<TEvent>, new()
    {
        public abstract TEvent Clone();

        EventBase IExternalEvent.Clone()
        {
            return this.Clone();
        }
    }
}

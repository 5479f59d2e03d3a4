/*
 * Gives each concrete TEvent its own pool of instances; Reserve hands one out, Release returns it,
 * and the pool's release callback runs OnEventReleased. The cast in Release needs TEvent to be the
 * deriving class itself.
 */
using Carbon.Core.Pooling;

namespace Carbon.Core.Events
{
    public abstract class SynchronousEvent<TEvent> : EventBase, IReleasable where TEvent : SynchronousEvent<TEvent>, new()
    {
        private static readonly StackPool<TEvent> sPool = new StackPool<TEvent>(64, 16, () => new TEvent(), evt => evt.OnEventReleased());

        protected virtual void OnEventReleased()
        {
        }

        protected static TEvent Reserve()
        {
            return sPool.Reserve();
        }

        public void Release()
        {
            sPool.Release((TEvent)this);
        }

        public sealed override int GetChecksum()
        {
            return this.OnGetChecksum();
        }

        protected virtual int OnGetChecksum()
        {
            return 0;
        }
    }
}

/*
 * Pooled event base: each concrete TEvent has its own StackPool, because static fields are
 * separate for every closed generic type, and the pool's release callback runs OnEventReleased.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;

namespace Carbon.Core.Events
{
    public abstract class AsynchronousEvent : EventBase
    {
        /// <summary>
        /// Hides object.GetType: calls through an AsynchronousEvent reference get typeof(TEvent),
        /// while calls through EventBase or object get the runtime type.
        /// </summary>
        public abstract System.Type GetType();

        public System.Type EventType => GetType();
    }

    public abstract class AsynchronousEvent<TEvent> : AsynchronousEvent, IReleasable where TEvent : AsynchronousEvent<TEvent>, new()
    {
        private static readonly StackPool<TEvent> sPool = new StackPool<TEvent>(64, 16, () => new TEvent(), evt => evt.OnEventReleased());

        public static void InitializePool(int poolSize = 10)
        {
            // Only grows: with a Capacity of 64, a size of 100 adds 36 and a size of 10 adds
            // nothing.
            if (poolSize - sPool.Capacity > 0)
                sPool.Grow(poolSize - sPool.Capacity);
        }

        protected virtual void OnEventReleased()
        {
        }

        protected static TEvent Reserve()
        {
            return sPool.Reserve();
        }

        public sealed override System.Type GetType()
        {
            return typeof(TEvent);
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

    /// <summary>
    /// Delegate for when the event starts being dispatched
    /// </summary>
    public delegate void StartEventDispatch(AsynchronousEvent ev);

    /// <summary>
    /// Delegate for when the event is finished being dispatched.
    /// </summary>
    public delegate void FinishEventDispatch(AsynchronousEvent ev);
}

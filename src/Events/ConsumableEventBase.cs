/*
 * Events with a Handled flag; the dispatchers here call every handler whatever its value.
 */
namespace Carbon.Core.Events
{
    public abstract class ConsumableEventBase : EventBase
    {
        public bool Handled;
    }
}

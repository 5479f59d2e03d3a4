/*
 * Root of all events; the checksum is 0 unless a subclass overrides it.
 */
namespace Carbon.Core.Events
{
    public abstract class EventBase
    {
        public const int kApproxNumberOfDerivedTypes = 200;

        public virtual int GetChecksum()
        {
            return 0;
        }
    }
}

/*
 * Stores the pair of event IDs that start and stop a trigger's effect. They are virtual
 * properties, so derived triggers can change how the IDs are read or stored. The constraints keep
 * TEventID a value type that can be converted, formatted and compared.
 */
using System;

namespace Carbon.Core.Events
{
    public abstract class StatefulEventTriggerBase<TEventID> : IStatefulEventTrigger<TEventID> where TEventID : struct, IConvertible, IFormattable, IComparable
    {
        private TEventID mStartEventID;
        private TEventID mStopEventID;

        [PropertyMetadata(true, "Start Event ID", "Event", "The event that triggers the start of the effect")]
        public virtual TEventID StartEventID
        {
            get
            {
                return mStartEventID;
            }
            set
            {
                mStartEventID = value;
            }
        }

        [PropertyMetadata(true, "Stop Event ID", "Event", "The event that triggers the end of the effect")]
        public virtual TEventID StopEventID
        {
            get
            {
                return mStopEventID;
            }
            set
            {
                mStopEventID = value;
            }
        }
    }
}

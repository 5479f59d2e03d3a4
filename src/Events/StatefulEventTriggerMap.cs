/*
 * Groups triggers by event ID, so every trigger listening to an ID is found with one lookup.
 */
using Carbon.Core.Collections;
using System;
using System.Collections.Generic;

namespace Carbon.Core.Events
{
    public sealed class StatefulEventTriggerMap<TEventID, TEventTrigger> : Dictionary<TEventID, Collection<TEventTrigger>>
        where TEventID : struct, IConvertible, IFormattable, IComparable
        where TEventTrigger : StatefulEventTriggerBase<TEventID>
    {
        private const int kMaxExpectedEntriesPerEvent = 2;

        public void AddEntry(TEventID eventID, TEventTrigger eventTrigger)
        {
            Collection<TEventTrigger> triggers;
            // The list for an ID is created on its first entry with room for two; adding the same
            // trigger twice stores it twice.
            if (!TryGetValue(eventID, out triggers))
            {
                triggers = new Collection<TEventTrigger>(kMaxExpectedEntriesPerEvent);
                Add(eventID, triggers);
            }

            triggers.Add(eventTrigger);
        }
    }
}

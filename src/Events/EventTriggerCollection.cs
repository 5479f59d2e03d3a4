/*
 * Keys each trigger by the integer value of its EventID, read with the invariant culture; an ID
 * whose value is 3 gets key 3.
 */
using Carbon.Core.Collections;
using System;
using System.Globalization;

namespace Carbon.Core.Events
{
    public class EventTriggerCollection<TEventID, TEventTrigger> : KeyedCollection<int, TEventTrigger>
        where TEventID : struct, IConvertible, IFormattable, IComparable
        where TEventTrigger : IEventTrigger<TEventID>, new()
    {
        protected override int GetKeyForItem(TEventTrigger item)
        {
            return item.EventID.ToInt32(CultureInfo.InvariantCulture);
        }
    }
}

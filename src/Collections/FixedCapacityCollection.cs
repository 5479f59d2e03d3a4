/*
 * A Collection that is built with fixed capacity. Its growth policy sets any requested new
 * capacity to the current element count plus the required capacity.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections
{
    public class FixedCapacityCollection<T> : Collection<T>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FixedCapacityCollection(int capacity)
            : base(capacity, fixedCapacity: true)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void CapacityChangePolicy(int currentCapacity, int requiredCapacity, out int newCapacity)
        {
            // Only Count and requiredCapacity are used; currentCapacity is ignored. For example,
            // with Count 3 and requiredCapacity 2 the policy reports 5.
            newCapacity = Count + requiredCapacity;
        }
    }
}

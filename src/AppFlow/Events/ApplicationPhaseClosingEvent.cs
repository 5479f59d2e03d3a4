/*
 * Payload-free external message that ApplicationLayerSystem sends to layers when the current layer
 * moves into the closing slot; Clone just reserves another instance.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow.Events
{
    public class ApplicationPhaseClosingEvent : ExternalEvent<ApplicationPhaseClosingEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ApplicationPhaseClosingEvent Clone()
        {
            var changedEvt = GetEvent();

            return changedEvt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ApplicationPhaseClosingEvent GetEvent()
        {
            ApplicationPhaseClosingEvent evt = Reserve();

            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // With no fields to reset, release only defers to the base.
            base.OnEventReleased();
        }
    }
}

/*
 * Payload-free external message; on receipt, ApplicationLayerSystem records the current phase and
 * calls Stop, which tears down the layers. Clone just reserves another instance.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow.Events
{
    public class ApplicationPhaseExitEvent : ExternalEvent<ApplicationPhaseExitEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ApplicationPhaseExitEvent Clone()
        {
            var changedEvt = GetEvent();

            return changedEvt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ApplicationPhaseExitEvent GetEvent()
        {
            ApplicationPhaseExitEvent evt = Reserve();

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

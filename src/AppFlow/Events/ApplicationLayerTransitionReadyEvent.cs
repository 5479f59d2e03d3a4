/*
 * External message handing a newly set-up layer to ApplicationLayerSystem, which moves it into its
 * opening slot. GetEvent stores the layer, Clone reserves a second event for the same layer, and
 * release clears the reference so a released event holds no layer.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow.Events
{
    public class ApplicationLayerTransitionReadyEvent : ExternalEvent<ApplicationLayerTransitionReadyEvent>
    {
        public ApplicationLayerBase NewLayer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ApplicationLayerTransitionReadyEvent Clone()
        {
            var changedEvt = GetEvent(NewLayer);

            return changedEvt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ApplicationLayerTransitionReadyEvent GetEvent(ApplicationLayerBase newLayer)
        {
            ApplicationLayerTransitionReadyEvent evt = Reserve();

            evt.NewLayer = newLayer;

            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            NewLayer = null;

            base.OnEventReleased();
        }
    }
}

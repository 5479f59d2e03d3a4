/*
 * External reply to a phase change request, sent by ApplicationLayerSystem to the director with
 * the requested phase and whether the transition began. Acceptance needs a phase other than the
 * current one, and the current layer must agree both to unload and to begin the transition. Clone
 * copies both fields into a new reserved event, and release resets them to None and false.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow.Events
{
    public class ApplicationPhaseChangeResponseEvent : ExternalEvent<ApplicationPhaseChangeResponseEvent>
    {
        private ApplicationPhase mRequestedPhase;
        private bool mRequestAccepted;

        public ApplicationPhase RequestedPhase
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRequestedPhase; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mRequestedPhase = value; }
        }

        public bool RequestAccepted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRequestAccepted; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mRequestAccepted = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ApplicationPhaseChangeResponseEvent Clone()
        {
            var changedEvt = GetEvent(RequestedPhase, RequestAccepted);

            return changedEvt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ApplicationPhaseChangeResponseEvent GetEvent(ApplicationPhase requestedPhase,
            bool requestAccepted)
        {
            ApplicationPhaseChangeResponseEvent evt = Reserve();

            evt.RequestedPhase = requestedPhase;
            // A refused request still reports the phase it asked for.
            evt.RequestAccepted = requestAccepted;

            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            RequestedPhase = ApplicationPhase.None;
            RequestAccepted = false;

            base.OnEventReleased();
        }
    }
}

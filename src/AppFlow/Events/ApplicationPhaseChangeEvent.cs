/*
 * External message asking for a change to DesiredPhase; ApplicationLayerSystem queues it and takes
 * at most one request per Update. GetEvent sets the phase on a reserved instance, Clone copies it
 * into a new one, and release resets it to None.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow.Events
{
    public class ApplicationPhaseChangeEvent : ExternalEvent<ApplicationPhaseChangeEvent>
    {
        private ApplicationPhase mDesiredPhase;

        /// <summary>
        /// The intended <see cref="ApplicationPhase"/> to change to
        /// </summary>
        public ApplicationPhase DesiredPhase
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mDesiredPhase; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mDesiredPhase = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ApplicationPhaseChangeEvent Clone()
        {
            var changedEvt = GetEvent(DesiredPhase);

            return changedEvt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ApplicationPhaseChangeEvent GetEvent(ApplicationPhase desiredPhase)
        {
            ApplicationPhaseChangeEvent evt = Reserve();

            evt.DesiredPhase = desiredPhase;

            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // None is also the phase that LayerDependencyLostHandler requests when a layer loses a
            // dependency.
            DesiredPhase = ApplicationPhase.None;

            base.OnEventReleased();
        }
    }
}

/*
 * External notice that a layer transition step finished, carrying the old phase, the new phase and
 * an error flag. ApplicationLayerSystem sends it after tearing down a closing layer and after
 * making an opening layer current. GetEvent sets all three fields on a reserved instance, Clone
 * copies them into a new one, and release resets them to None and false.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow.Events
{
    public class ApplicationPhaseChangedEvent : ExternalEvent<ApplicationPhaseChangedEvent>
    {
        private ApplicationPhase mOldPhase;
        private ApplicationPhase mNewPhase;
        // True if changing the ApplicationPhase resulted in an error
        private bool mErrorEncountered;

        /// <summary>
        /// The previous <see cref="ApplicationPhase"/>
        /// </summary>
        public ApplicationPhase OldPhase
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mOldPhase; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mOldPhase = value; }
        }

        /// <summary>
        /// The new <see cref="ApplicationPhase"/>
        /// </summary>
        public ApplicationPhase NewPhase
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mNewPhase; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mNewPhase = value; }
        }

        /// <summary>
        /// ApplicationLayerSystem sets this when the closed phase equals the phase current after
        /// teardown, and passes false after an opening.
        /// </summary>
        public bool ErrorEncountered
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mErrorEncountered; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mErrorEncountered = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ApplicationPhaseChangedEvent Clone()
        {
            var changedEvt = GetEvent(OldPhase, NewPhase, ErrorEncountered);

            return changedEvt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ApplicationPhaseChangedEvent GetEvent(ApplicationPhase oldPhase, ApplicationPhase newPhase,
            bool errorEncountered)
        {
            ApplicationPhaseChangedEvent evt = Reserve();

            evt.OldPhase = oldPhase;
            evt.NewPhase = newPhase;
            evt.ErrorEncountered = errorEncountered;

            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            ErrorEncountered = false;
            // Assignment runs right to left, so NewPhase is reset first and OldPhase then receives
            // the same None.
            OldPhase = NewPhase = ApplicationPhase.None;

            base.OnEventReleased();
        }
    }
}

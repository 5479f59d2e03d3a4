/*
 * Synchronous message telling whether the application gained or lost focus. GetEvent fills an
 * instance taken from Reserve, and OnEventReleased resets Focused to false before the base
 * release, so a released instance keeps no stale value.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow.Events
{
    public class ApplicationFocusChangedEvent : SynchronousEvent<ApplicationFocusChangedEvent>
    {
        private bool mFocused;

        /// <summary>
        /// True if the app is now focused
        /// False if the app is now unfocused
        /// </summary>
        public bool Focused
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mFocused; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mFocused = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ApplicationFocusChangedEvent GetEvent(bool focused)
        {
            ApplicationFocusChangedEvent evt = Reserve();

            // The private setter leaves GetEvent and release as the only writers of Focused.
            evt.Focused = focused;

            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Focused = false;

            base.OnEventReleased();
        }
    }
}

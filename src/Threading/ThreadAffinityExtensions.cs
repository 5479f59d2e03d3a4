/*
 * Checks and changes the owning thread recorded in a ThreadAffinity. Every method carries
 * Conditional("FEATURE_THREAD_CHECK"), so without that symbol the calls and the evaluation of
 * their arguments are removed at compile time. SetAffinity claims an unowned affinity for the
 * caller and then asserts ownership, while ClearAffinity resets it so that another thread can
 * claim it.
 */
using System.Diagnostics;
using System.Threading;
using Carbon.Core.Validation;

namespace Carbon.Core.Threading
{
    /// <summary>
    /// Extensions for working with ThreadAffinity validations.
    /// </summary>
    public static class ThreadAffinityExtensions
    {
        /// <summary>
        /// Validate that the current thread is the same as the thread for which
        /// this affinity was created.
        /// </summary>
        [Conditional("FEATURE_THREAD_CHECK")]
        public static void Validate(this ThreadAffinity affinity)
        {
            int currentThreadID = Thread.CurrentThread.ManagedThreadId;
        
            // Only the ID is compared; the stored thread name plays no part in the check.
            Assert.True(currentThreadID == affinity.OwnerThreadID);
        }

        [Conditional("FEATURE_THREAD_CHECK")]
        public static void SetAffinity(this ThreadAffinity affinity)
        {
            int currentThreadID = Thread.CurrentThread.ManagedThreadId;
            
            // An affinity that already has an owner is left unchanged, so a call from a different
            // thread fails the assert below.
            if (affinity.OwnerThreadID == ThreadAffinity.kInvalidThreadID)
            {
                affinity.OwnerThreadID = Thread.CurrentThread.ManagedThreadId;
                affinity.OwnerThreadName = Thread.CurrentThread.Name;
            }
            
            Assert.True(currentThreadID == affinity.OwnerThreadID);
        }

        [Conditional("FEATURE_THREAD_CHECK")]
        public static void ClearAffinity(this ThreadAffinity affinity)
        {
            affinity.OwnerThreadID = ThreadAffinity.kInvalidThreadID;
            affinity.OwnerThreadName = null;
        }

    }
}

/*
 * Records which managed thread owns an object. Create captures the calling thread's ID and name at
 * the moment of the call, and the extension methods later compare the current thread against that
 * stored ID.
 */
using System.Threading;

namespace Carbon.Core.Threading
{
    /// <summary>
    /// ThreadAffinity is a utility used to validate thread affinity (i.e. that
    /// only one thread is accessing a particular object)
    /// </summary>
    public class ThreadAffinity
    {
        /// <summary>
        /// An owner ID equal to this value means nobody owns the affinity, and SetAffinity will
        /// then claim it for the calling thread.
        /// </summary>
        public const int kInvalidThreadID = 0;


        internal int OwnerThreadID;
        internal string OwnerThreadName;


        /// <summary>
        /// Create a thread affinity. This should be called during the thread
        /// where the object will ALWAYS be accessed. Frequently used in construction.
        /// </summary>
        public static ThreadAffinity Create()
        {
            var current = Thread.CurrentThread;

            return new ThreadAffinity
            {
                OwnerThreadID = current.ManagedThreadId,
                OwnerThreadName = current.Name,
            };
        }
    }
}

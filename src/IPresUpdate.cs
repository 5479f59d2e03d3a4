using System;

namespace Carbon.Core
{
    /// <summary>
    /// A class that can take part in the scope profiling service
    /// </summary>
    public interface IPresUpdate
    {
        /// <summary>
        /// Update function. Gets invoked by Updater class.
        /// </summary>
        void Update();

        /// <summary>
        /// The name of the class that is deriving
        /// </summary>
        String Name { get; }
    }
}

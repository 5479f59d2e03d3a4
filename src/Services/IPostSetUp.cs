namespace Carbon.Core.Services
{
    /// <summary>
    /// Interface implemented by classes that has two step initialization.
    /// Ex. instance ptrs have not been set upon construction, so initialization needs to be done in 2 phases.
    /// usage examples: Logger, IServiceConverter, Json parser.
    /// </summary>
    public interface IPostSetUp
    {
        /// <summary>
        /// This is the 'PostInitialization'
        /// Called after the Initialization on the class has been done
        /// </summary>
        void PostSetUp();

        /// <summary>
        /// This is the 'PreShutdown'
        /// It is the inverse of the initialization
        /// Called before Shutdown()
        /// </summary>
        void PreTearDown();
    }
}

namespace Carbon.Core.Delegates
{
    using Carbon.Core.Pooling;

    /// <summary>
    /// Something that conforms to this should be pooled
    /// </summary>
    public interface IPooledDelegate
    {
        /// <summary>
        /// Reset the delegate so it can Executed() later again
        /// Is called from the memory pool when an item is acquired from ActionDelegate pool
        /// Use this instead of the construction as the constructor is not guaranteed to be called
        /// </summary>
        void Initialize();

        /// <summary>
        /// Call all the shut down logic your delegate may need to remove dependency upon its self.
        /// Don't call this to return yourself to a pool. You want to call Release() to return to pool.
        /// </summary>
        void ShutdownPooledDelegate();
    }
}

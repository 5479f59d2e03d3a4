namespace Carbon.Core.Delegates
{
    using Carbon.Core.Pooling;

    /// <summary>
    /// Interface that every predicate can derive
    /// </summary>
    public interface IPredicateDelegate<T> : IReleasable
    {
        /// <summary>
        /// Execute a predicate which takes in value T and returns bool
        /// </summary>
        bool Execute(T parameter);
    }
}

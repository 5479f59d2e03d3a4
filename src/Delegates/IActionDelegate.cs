namespace Carbon.Core.Delegates
{
    using Carbon.Core.Pooling;

    /// <summary>
    /// Conforms a class to getting Execute() called on it
    /// </summary>
    public interface IActionDelegate : IReleasable
    {
        /// <summary>
        /// Execute the task at hand!
        /// </summary>
        void Execute();
    }

    /// <summary>
    /// Conforms a class to getting Execute() called on it
    /// </summary>
    public interface IActionDelegate<T> : IReleasable
    {
        /// <summary>
        /// Execute the task at hand!
        /// </summary>
        void Execute(T parameter);
    }

    /// <summary>
    /// Conforms a class to getting Execute() called on it
    /// </summary>
    public interface IActionDelegate<T1, T2> : IReleasable
    {
        /// <summary>
        /// Execute the task at hand!
        /// </summary>
        void Execute(T1 parameter1, T2 parameter2);
    }
}

namespace Carbon.Core.Events
{
    using Carbon.Core.Delegates;

    /// <summary>
    /// Delegate for when the event starts being dispatched
    /// </summary>
    public delegate void StartEventDispatch(AsynchronousEvent ev);

    /// <summary>
    /// Delegate for when the event is finished being dispatched.
    /// </summary>
    public delegate void FinishEventDispatch(AsynchronousEvent ev);
}

namespace Carbon.Core.Grid.CellEnumeration
{
    /// <summary>
    /// Which type of iterator would you like to create?
    /// </summary>
    public enum IteratorType
    {
        /// <summary>
        /// Invalid
        /// </summary>
        Invalid
    }
}

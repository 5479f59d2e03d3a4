namespace Carbon.Core
{
    /// <summary>
    /// Position Modification Operation what you want to do. You want to move
    /// the point to a new location, or translate the position
    /// </summary>
    public enum PositionModificationOperation
    {
        False,
        True
    }
}

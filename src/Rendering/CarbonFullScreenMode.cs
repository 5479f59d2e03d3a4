namespace Carbon.Core.Rendering
{
    /// <summary>
    /// Carbon, Wrapper around Display full screen mode
    /// USE WITH SparkUI's UITypeSafety class
    /// </summary>
    public enum CarbonFullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3
    }
}

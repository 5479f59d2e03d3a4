namespace Carbon.Core.Rendering
{
    /// <summary>
    /// Delegate under which Resolution Change is announced.
    /// </summary>
    public delegate void OnResolutionChanged(IntVector2 NewResolution);
}

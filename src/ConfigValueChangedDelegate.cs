namespace Carbon.Core
{
    /// <summary>
    /// A delegate that Config Vars will complete when they get changed from out of bounds
    /// </summary>
    public delegate void ConfigValueChangedDelegate<T>(T preValue, T curValue, string configName);
}

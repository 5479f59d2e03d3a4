namespace Carbon.Core.Data
{
    using System;

    /// <summary>
    /// What to convert to or from when there is a match in the attribute either Saving or Loading
    /// </summary>
    [Flags]
    public enum ConverterType
    {
        Save = 1 << 0,
        Load = 1 << 1
    }
}

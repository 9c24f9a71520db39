namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents the level of a log entry (ordered from the least to the most severe)
/// </summary>
public enum FnacDartyLogLevel
{
    /// <summary>
    /// Debug
    /// </summary>
    Debug = 10,

    /// <summary>
    /// Information
    /// </summary>
    Information = 20,

    /// <summary>
    /// Warning
    /// </summary>
    Warning = 30,

    /// <summary>
    /// Error
    /// </summary>
    Error = 40
}

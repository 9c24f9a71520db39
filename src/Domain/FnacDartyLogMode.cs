namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents the log mode: the minimum level of the entries saved to the activity log
/// </summary>
public enum FnacDartyLogMode
{
    /// <summary>
    /// All entries, debug included
    /// </summary>
    All = 10,

    /// <summary>
    /// Information, warnings and errors
    /// </summary>
    Information = 20,

    /// <summary>
    /// Warnings and errors
    /// </summary>
    WarningsAndErrors = 30,

    /// <summary>
    /// Errors only
    /// </summary>
    ErrorsOnly = 40
}

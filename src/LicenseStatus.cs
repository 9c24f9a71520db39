namespace MelveVo.Plugin.Marketplace.FnacDarty;

/// <summary>
/// Represents the licence status of the plugin
/// </summary>
public enum LicenseStatus
{
    /// <summary>
    /// Trial period running
    /// </summary>
    Trial = 1,

    /// <summary>
    /// Licence active
    /// </summary>
    Active = 2,

    /// <summary>
    /// Licence expired
    /// </summary>
    Expired = 3,

    /// <summary>
    /// Trial period over
    /// </summary>
    TrialExpired = 4
}

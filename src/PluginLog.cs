namespace MelveVo.Plugin.Marketplace.FnacDarty;

/// <summary>
/// Represents the name under which the plugin writes its messages
/// </summary>
public static class PluginLog
{
    /// <summary>
    /// Gets the display name of the plugin (prefix of its system warnings, base name of its debug log file)
    /// </summary>
    public static string SystemName => FnacDartyDefaults.SystemName;
}

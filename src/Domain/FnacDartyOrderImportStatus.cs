namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents the import status of a marketplace order
/// </summary>
public enum FnacDartyOrderImportStatus
{
    /// <summary>
    /// Accepted on the marketplace, no store order yet
    /// </summary>
    Accepted = 10,

    /// <summary>
    /// Store order created
    /// </summary>
    Imported = 20,

    /// <summary>
    /// Waiting for a product mapping
    /// </summary>
    WaitingForMapping = 30,

    /// <summary>
    /// Not imported (before the start date, unsupported state or nothing to import)
    /// </summary>
    Skipped = 40,

    /// <summary>
    /// Import or acceptance failed
    /// </summary>
    Failed = 50,

    /// <summary>
    /// Every line refused at acceptance
    /// </summary>
    Completed = 60
}

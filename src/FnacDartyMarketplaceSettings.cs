using Nop.Core.Configuration;

namespace MelveVo.Plugin.Marketplace.FnacDarty;

/// <summary>
/// Represents the settings of the plugin
/// </summary>
public class FnacDartyMarketplaceSettings : ISettings
{
    /// <summary>
    /// Gets or sets a value indicating whether the debug trace file is written
    /// </summary>
    public bool showDebugInfo { get; set; }

    /// <summary>
    /// Gets or sets the number of days the activity log is kept (0 or less = forever)
    /// </summary>
    public int LogRetentionDays { get; set; }

    /// <summary>
    /// Gets or sets the number of days after which the buyers' personal data is removed (0 or less = never)
    /// </summary>
    public int PiiRetentionDays { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of attempts of an offer or a shipment before it is abandoned
    /// </summary>
    public int MaxAttempts { get; set; }

    /// <summary>
    /// Gets or sets the number of offers uploaded per run
    /// </summary>
    public int OffersPerRun { get; set; }

    /// <summary>
    /// Gets or sets the number of price and stock updates per run
    /// </summary>
    public int PriceStockPerRun { get; set; }

    /// <summary>
    /// Gets or sets the log mode identifier (see FnacDartyLogMode)
    /// </summary>
    public int LogModeId { get; set; }

    /// <summary>
    /// Gets or sets the serial number of the licence
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Gets or sets the store URL the licence is registered for
    /// </summary>
    public string StoreUrl { get; set; }

    /// <summary>
    /// Gets or sets the URL of the licence service
    /// </summary>
    public string LicenseServiceUrl { get; set; }
}

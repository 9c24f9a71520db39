/*
 * Holds marketplace and API version strings plus counts of offers, carriers, and running and
 * queued batches as settable properties, with no logic that fills or checks them.
 */
using Nop.Core.Domain.Directory;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// Represents connection info
/// </summary>
public class FnacDartyConnectionInfo
{
    #region Properties

    public string Marketplace { get; set; }

    public string ApiVersion { get; set; }

    public int OffersCount { get; set; }

    public int CarriersCount { get; set; }

    public int RunningBatches { get; set; }

    public int QueuedBatches { get; set; }

    #endregion
}

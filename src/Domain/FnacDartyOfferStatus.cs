namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents the status of an offer (the values are used by queries of the offer service)
/// </summary>
public enum FnacDartyOfferStatus
{
    /// <summary>
    /// Queued for upload
    /// </summary>
    Pending = 10,

    /// <summary>
    /// Sent in a batch, not yet confirmed
    /// </summary>
    Submitted = 20,

    /// <summary>
    /// On the marketplace
    /// </summary>
    Active = 30,

    /// <summary>
    /// Deleted from or not found on the marketplace
    /// </summary>
    Removed = 40,

    /// <summary>
    /// Failed; retried later
    /// </summary>
    Error = 50,

    /// <summary>
    /// Maximum number of attempts reached
    /// </summary>
    Abandoned = 60,

    /// <summary>
    /// Not eligible
    /// </summary>
    Skipped = 70
}

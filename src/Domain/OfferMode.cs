namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents the way products become offers of an account
/// </summary>
public enum OfferMode
{
    /// <summary>
    /// Offers are added by the admin only
    /// </summary>
    Manual = 1,

    /// <summary>
    /// Products that have an EAN are queued automatically
    /// </summary>
    Automatic = 2
}

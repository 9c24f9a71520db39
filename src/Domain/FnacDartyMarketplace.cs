namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents a marketplace of the seller API
/// </summary>
public enum FnacDartyMarketplace
{
    /// <summary>
    /// Fnac marketplace
    /// </summary>
    Fnac = 0,

    /// <summary>
    /// Darty marketplace
    /// </summary>
    Darty = 1
}

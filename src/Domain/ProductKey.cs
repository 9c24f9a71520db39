namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents the product field used as the seller reference of an offer
/// </summary>
public enum ProductKey
{
    /// <summary>
    /// Product SKU
    /// </summary>
    Sku = 1,

    /// <summary>
    /// Product GTIN
    /// </summary>
    Gtin = 2,

    /// <summary>
    /// Manufacturer part number
    /// </summary>
    ManufacturerPartNumber = 3,

    /// <summary>
    /// Product identifier
    /// </summary>
    Id = 4
}

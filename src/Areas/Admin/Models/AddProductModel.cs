using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

/// <summary>
/// Row used in the "Add product to offer" modal product picker.
/// </summary>
public record AddProductModel : BaseNopEntityModel
{
    /// <summary>The product name.</summary>
    public string Name { get; set; }

    /// <summary>The product SKU.</summary>
    public string Sku { get; set; }

    /// <summary>The product GTIN.</summary>
    public string Gtin { get; set; }

    /// <summary>Whether the product is published.</summary>
    public bool Published { get; set; }

    /// <summary>Whether the product has already been offered on Fnac for the account.</summary>
    public bool IsOffered { get; set; }
}

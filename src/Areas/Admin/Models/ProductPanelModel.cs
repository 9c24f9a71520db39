using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

/// <summary>
/// Represents a Fnac&amp;Darty product panel model.
/// </summary>
public record ProductPanelModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the product identifier.
    /// </summary>
    public int ProductId { get; set; }

    /// <summary>
    /// Gets or sets the product name.
    /// </summary>
    public string ProductName { get; set; }

    /// <summary>
    /// Gets or sets the count of logs linked to the product.
    /// </summary>
    public int LogCount { get; set; }

    /// <summary>
    /// Gets or sets the accounts.
    /// </summary>
    public IList<ProductPanelAccountModel> Accounts { get; set; } = [];

    #endregion
}

/// <summary>
/// Represents a Fnac&amp;Darty product panel account model.
/// </summary>
public record ProductPanelAccountModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the account identifier.
    /// </summary>
    public int AccountId { get; set; }

    /// <summary>
    /// Gets or sets the account name.
    /// </summary>
    public string AccountName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the sandbox URL is used.
    /// </summary>
    public bool UseSandbox { get; set; }

    /// <summary>
    /// Gets or sets the ineligibility reason.
    /// </summary>
    public string? IneligibilityReason { get; set; }

    /// <summary>
    /// Gets or sets the offers.
    /// </summary>
    public IList<OfferModel> Offers { get; set; } = [];

    #endregion
}

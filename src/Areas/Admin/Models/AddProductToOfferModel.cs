using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

/// <summary>
/// Model posted by the "Add product to offer" modal product picker. Carries the
/// account id and the selected nop product ids.
/// </summary>
public record AddProductToOfferModel : BaseNopModel
{
    /// <summary>Gets or sets the Fnac account identifier.</summary>
    public int AccountId { get; set; }

    /// <summary>Gets or sets the selected nop product ids.</summary>
    public IList<int> SelectedProductIds { get; set; } = [];
}

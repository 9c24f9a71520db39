using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

/// <summary>
/// Paginated list of <see cref="AddProductModel"/> used in the "Add product to
/// offer" modal product picker.
/// </summary>
public record AddProductListModel : BasePagedListModel<AddProductModel>
{
}

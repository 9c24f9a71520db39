using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

/// <summary>
/// Represents an order list model.
/// </summary>
public record FnacDartyOrderListModel : BasePagedListModel<FnacDartyOrderModel>
{
}

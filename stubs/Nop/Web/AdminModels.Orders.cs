// Stand-in for nopCommerce (Nop.Web.Areas.Admin.Models.Orders): the order edit page model.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Orders;

public record OrderModel : BaseNopEntityModel
{
    public string CustomOrderNumber { get; set; }
}

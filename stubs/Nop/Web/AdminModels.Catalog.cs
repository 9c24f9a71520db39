// Stand-in for nopCommerce (Nop.Web.Areas.Admin.Models.Catalog): the product edit page model.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Catalog;

public record ProductModel : BaseNopEntityModel
{
    public string Name { get; set; }
}

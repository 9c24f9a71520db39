// Stand-in for nopCommerce (Nop.Web.Framework.Infrastructure): admin widget zone names.
namespace Nop.Web.Framework.Infrastructure;

public static class AdminWidgetZones
{
    public const string OrderDetailsBlock = "admin_order_details_block";
    public const string ProductDetailsBlock = "admin_product_details_block";
}

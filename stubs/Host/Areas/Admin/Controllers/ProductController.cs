// Part of the stand-in host: product list and product edit page (with the product details widget zone), delete product.
using FnacDarty.Host.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Services.Messages;
using Nop.Web.Framework.Infrastructure;

namespace FnacDarty.Host.Areas.Admin.Controllers;

/// <summary>
/// Store products
/// </summary>
[Area("Admin")]
public class ProductController(IProductService productService, INotificationService notificationService, PluginHost pluginHost) : Controller
{
    /// <summary>
    /// Lists the products
    /// </summary>
    public async Task<IActionResult> List() => View(await productService.SearchProductsAsync(showHidden: true));

    /// <summary>
    /// Shows a product and the widget zone of the product details
    /// </summary>
    public async Task<IActionResult> Edit(int id)
    {
        var product = await productService.GetProductByIdAsync(id);
        if (product is null || product.Deleted)
            return RedirectToAction(nameof(List));

        ViewBag.WidgetZone = AdminWidgetZones.ProductDetailsBlock;
        ViewBag.WidgetComponent = await pluginHost.GetWidgetViewComponentAsync(HttpContext.RequestServices, AdminWidgetZones.ProductDetailsBlock);

        return View(product);
    }

    /// <summary>
    /// Deletes a product (IProductService publishes EntityDeletedEvent&lt;Product&gt;)
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        var product = await productService.GetProductByIdAsync(id);
        if (product is not null)
        {
            await productService.DeleteProductAsync(product);
            notificationService.SuccessNotification($"Product '{product.Name}' deleted.");
        }

        return RedirectToAction(nameof(List));
    }
}

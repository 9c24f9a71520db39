// Part of the stand-in host: order list and order edit page (with the order details widget zone),
// and the store actions whose events the plugin consumes: ship with a tracking number, set a tracking number, cancel.
using FnacDarty.Host.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Web.Framework.Infrastructure;

namespace FnacDarty.Host.Areas.Admin.Controllers;

/// <summary>
/// Store orders
/// </summary>
[Area("Admin")]
public class OrderController(IOrderService orderService,
    IOrderProcessingService orderProcessingService,
    IShipmentService shipmentService,
    IEventPublisher eventPublisher,
    INotificationService notificationService,
    PluginHost pluginHost) : Controller
{
    /// <summary>
    /// Lists the orders
    /// </summary>
    public async Task<IActionResult> List() => View(await orderService.SearchOrdersAsync());

    /// <summary>
    /// Shows an order, its items, shipments and notes, and the widget zone of the order details
    /// </summary>
    public async Task<IActionResult> Edit(int id)
    {
        var order = await orderService.GetOrderByIdAsync(id);
        if (order is null || order.Deleted)
            return RedirectToAction(nameof(List));

        ViewBag.Items = await orderService.GetOrderItemsAsync(id);
        var shipments = await shipmentService.GetShipmentsByOrderIdAsync(id);
        ViewBag.Shipments = shipments;
        ViewBag.Notes = await orderService.GetOrderNotesByOrderIdAsync(id);
        ViewBag.WidgetZone = AdminWidgetZones.OrderDetailsBlock;
        ViewBag.WidgetComponent = await pluginHost.GetWidgetViewComponentAsync(HttpContext.RequestServices, AdminWidgetZones.OrderDetailsBlock);

        return View(order);
    }

    /// <summary>
    /// Ships the items not yet shipped in one shipment with a tracking number
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Ship(int id, string trackingNumber)
    {
        var order = await orderService.GetOrderByIdAsync(id);
        if (order is null)
            return RedirectToAction(nameof(List));

        //quantities already in a shipment
        var shipped = new Dictionary<int, int>();
        foreach (var existing in await shipmentService.GetShipmentsByOrderIdAsync(id))
            foreach (var item in await shipmentService.GetShipmentItemsByShipmentIdAsync(existing.Id))
                shipped[item.OrderItemId] = shipped.GetValueOrDefault(item.OrderItemId) + item.Quantity;

        var toShip = (await orderService.GetOrderItemsAsync(id))
            .Select(item => (Item: item, Quantity: item.Quantity - shipped.GetValueOrDefault(item.Id)))
            .Where(line => line.Quantity > 0)
            .ToList();
        if (!toShip.Any())
        {
            notificationService.WarningNotification("Every item of the order is already shipped.");
            return RedirectToAction(nameof(Edit), new { id });
        }

        var shipment = new Shipment
        {
            OrderId = id,
            TrackingNumber = trackingNumber?.Trim(),
            CreatedOnUtc = DateTime.UtcNow
        };
        await shipmentService.InsertShipmentAsync(shipment);
        foreach (var (item, quantity) in toShip)
            await shipmentService.InsertShipmentItemAsync(new ShipmentItem { ShipmentId = shipment.Id, OrderItemId = item.Id, Quantity = quantity });

        if (!string.IsNullOrEmpty(shipment.TrackingNumber))
            await eventPublisher.PublishAsync(new ShipmentTrackingNumberSetEvent(shipment));

        //set as shipped
        shipment.ShippedDateUtc = DateTime.UtcNow;
        await shipmentService.UpdateShipmentAsync(shipment);
        order.ShippingStatus = ShippingStatus.Shipped;
        await orderService.UpdateOrderAsync(order);
        await orderService.InsertOrderNoteAsync(new OrderNote { OrderId = id, Note = $"Shipment #{shipment.Id} has been sent", CreatedOnUtc = DateTime.UtcNow });
        await eventPublisher.PublishAsync(new ShipmentSentEvent(shipment));

        notificationService.SuccessNotification($"Shipment #{shipment.Id} sent.");
        return RedirectToAction(nameof(Edit), new { id });
    }

    /// <summary>
    /// Sets the tracking number of an existing shipment
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> SetTrackingNumber(int id, int shipmentId, string trackingNumber)
    {
        var shipment = await shipmentService.GetShipmentByIdAsync(shipmentId);
        if (shipment is null || shipment.OrderId != id)
            return RedirectToAction(nameof(Edit), new { id });

        shipment.TrackingNumber = trackingNumber?.Trim();
        await shipmentService.UpdateShipmentAsync(shipment);
        await eventPublisher.PublishAsync(new ShipmentTrackingNumberSetEvent(shipment));

        notificationService.SuccessNotification($"Tracking number of shipment #{shipment.Id} set.");
        return RedirectToAction(nameof(Edit), new { id });
    }

    /// <summary>
    /// Cancels the order (IOrderProcessingService publishes OrderStatusChangedEvent)
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Cancel(int id)
    {
        var order = await orderService.GetOrderByIdAsync(id);
        if (order is not null && order.OrderStatus != OrderStatus.Cancelled)
        {
            await orderProcessingService.CancelOrderAsync(order, false);
            notificationService.SuccessNotification("The order has been cancelled.");
        }

        return RedirectToAction(nameof(Edit), new { id });
    }
}

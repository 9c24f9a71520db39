/*
 * Forwards store events to the Fnac&Darty services. A sent shipment or a newly set tracking number
 * queues the shipment. An order that moves into the Cancelled status is cancelled through the
 * manager. Deleting a product removes its submitted and active offers, grouped by account, and
 * writes one log entry per account. Each handler catches its own exceptions and reports them
 * through LogErrorAsync, so a failure in the marketplace code is not rethrown to the event
 * publisher.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Services.Events;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public class EventConsumers :
    IConsumer<ShipmentSentEvent>,
    IConsumer<ShipmentTrackingNumberSetEvent>,
    IConsumer<OrderStatusChangedEvent>,
    IConsumer<EntityDeletedEvent<Product>>
{
    #region Fields

    protected readonly ILogger _logger;
    protected readonly FnacDartyAccountService _accountService;
    protected readonly FnacDartyLogService _logService;
    protected readonly FnacDartyManager _fnacDartyManager;
    protected readonly FnacDartyOfferService _offerService;

    #endregion

    #region Ctor

    public EventConsumers(ILogger logger, FnacDartyAccountService accountService, FnacDartyLogService logService, FnacDartyManager fnacDartyManager, FnacDartyOfferService offerService)
    {
        _logger = logger;
        _accountService = accountService;
        _logService = logService;
        _fnacDartyManager = fnacDartyManager;
        _offerService = offerService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Writes the error to the store log with the plugin system name as prefix. Any exception
    /// thrown by the logger itself is swallowed, so this error path never throws back into a
    /// handler's catch block.
    /// </summary>
    protected async Task LogErrorAsync(string message, Exception exception)
    {
        try
        {
            await _logger.ErrorAsync($"{FnacDartyDefaults.SystemName} - {message}: {exception.Message}", exception);
        }
        catch
        {
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sent shipments and tracking-number changes both go through the same QueueShipmentAsync call.
    /// </summary>
    public async Task HandleEventAsync(ShipmentSentEvent eventMessage)
    {
        try
        {
            await _fnacDartyManager.QueueShipmentAsync(eventMessage.Shipment);
        }
        catch (Exception ex)
        {
            await LogErrorAsync($"Error queueing shipment {eventMessage.Shipment?.Id}", ex);
        }
    }

    public async Task HandleEventAsync(ShipmentTrackingNumberSetEvent eventMessage)
    {
        try
        {
            await _fnacDartyManager.QueueShipmentAsync(eventMessage.Shipment);
        }
        catch (Exception ex)
        {
            await LogErrorAsync($"Error queueing shipment {eventMessage.Shipment?.Id}", ex);
        }
    }

    /// <summary>
    /// Reacts only to a transition into Cancelled.
    /// </summary>
    public async Task HandleEventAsync(OrderStatusChangedEvent eventMessage)
    {
        var order = eventMessage.Order;
        // Processing to Cancelled goes on. Cancelled to Cancelled returns early, so an order
        // already cancelled is not cancelled again. A null order is also ignored.
        if (order == null || order.OrderStatus != OrderStatus.Cancelled || eventMessage.PreviousOrderStatus == OrderStatus.Cancelled)
            return;

        try
        {
            await _fnacDartyManager.CancelOrderAsync(order);
        }
        catch (Exception ex)
        {
            await LogErrorAsync($"Error refunding order {order.Id}", ex);
        }
    }

    public async Task HandleEventAsync(EntityDeletedEvent<Product> eventMessage)
    {
        var product = eventMessage.Entity;
        if (product == null)
            return;

        try
        {
            // Only Submitted and Active offers are removed. Offers in any other status are left as
            // they are.
            var offers = (await _offerService.GetOffersByProductAsync(product.Id, 0)).Where(offer =>
                offer.Status == FnacDartyOfferStatus.Submitted || offer.Status == FnacDartyOfferStatus.Active).ToList();
            // For example, two offers on account 5 and one on account 7 give two RemoveOffersAsync
            // calls and two log entries, with counts 2 and 1.
            foreach (var group in offers.GroupBy(offer => offer.AccountId))
            {
                var account = await _accountService.GetAccountByIdAsync(group.Key);
                var removal = await _fnacDartyManager.RemoveOffersAsync(group.Select(offer => offer.Id).ToList());

                // Removal errors are joined with spaces into one detail string. Only the first
                // offer's EAN in the group is recorded.
                await _logService.LogAsync(account, FnacDartyLogType.DeleteOffer, FnacDartyLogLevel.Information,
                    $"Product {product.Name} was deleted. Automatically deleting the offers ({group.Count()}) assigned to this product.", string.Join(" ", removal.Errors), 0, product.Id, group.First().Ean);
            }
        }
        catch (Exception ex)
        {
            await LogErrorAsync($"Error deleting Fnac&Darty offers for deleted product {product.Id}", ex);
        }
    }

    #endregion
}

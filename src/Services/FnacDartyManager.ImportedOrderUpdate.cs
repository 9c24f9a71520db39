/*
 * Brings an already imported marketplace order up to date with the latest order info. It stores
 * the new state, saves the order lines through SaveOrderLinesAsync and persists the record. If the
 * nopCommerce order is gone, it marks shipment as not required and stops. Otherwise it classifies
 * the lines tied to an order item as all closed, all shipped or partly shipped. It then cancels,
 * ships or partly ships the order, and completes it once the order state is received. Notes and
 * warnings are added for lines that changed in this update. The record is saved several times,
 * while the order is saved once at the end, and only if it changed.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Logging;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services
{
    public partial class FnacDartyManager
    {
        /// <summary>
        /// Update an already imported order from the states of its Fnac.com order lines.
        /// Lines without a matching order item are not considered for the fulfillment.
        /// </summary>
        protected virtual async Task UpdateImportedOrderAsync(FnacDartyAccount account, FnacDartyOrder record, OrderInfo info)
        {
            // The previous state is kept for the order note and the final log, which both compare
            // it with the new state.
            var previousState = record.FnacState;
            record.FnacState = info.State;
            record.LastSeenOnUtc = DateTime.UtcNow;

            // SaveOrderLinesAsync returns all lines plus the changed items, whose line member the
            // notes below read.
            var (lines, changed) = await SaveOrderLinesAsync(record, info);

            // Saving here persists the state and the last-seen time even when the nopCommerce
            // order no longer exists.
            await _fnacDartyOrderService.UpdateAsync(record);

            var order = await _orderService.GetOrderByIdAsync(record.OrderId);
            if (order is null || order.Deleted)
            {
                //the imported order no longer exists : stop touching its fulfillment
                record.ShipmentStatus = FnacDartyShipmentStatus.NotRequired;
                await _fnacDartyOrderService.UpdateAsync(record);
                return;
            }

            // The comparison ignores case; a null previous state against a non-null new one counts
            // as a change.
            if (!string.Equals(previousState, record.FnacState, StringComparison.InvariantCultureIgnoreCase))
            {
                await AddOrderNoteAsync(order.Id, $"Fnac.com a changé l'état de la commande : {previousState} → {record.FnacState}.");
            }

            var orderChanged = false;

            // Lines without an order item take no part in the classification.
            var resolvedLines = lines.Where(line => line.OrderItemId > 0).ToList();
            var openLines = resolvedLines.Where(line => !IsClosedLineState(line.FnacState)).ToList();

            // allClosed needs at least one resolved line. With no resolved line, none of the three
            // branches runs. For example, with three resolved lines, one closed and two shipped,
            // the two open lines make allShipped true.
            var allClosed = resolvedLines.Any() && !openLines.Any();
            var allShipped = openLines.Any() && openLines.All(line => IsShippedLineState(line.FnacState));
            var anyShipped = openLines.Any(line => IsShippedLineState(line.FnacState));

            if (allClosed)
            {
                //every line was closed (cancelled/refused) : cancel the order only if it is
                //not already cancelled and nothing has been shipped yet
                record.ShipmentStatus = FnacDartyShipmentStatus.NotRequired;
                // The record is saved before the cancellation attempt, so its shipment status is
                // stored even if cancelling fails.
                await _fnacDartyOrderService.UpdateAsync(record);

                if (order.OrderStatus != OrderStatus.Cancelled)
                {
                    // Automatic cancelling happens only while nothing has shipped; any other
                    // shipping status gets a note asking for a manual cancel.
                    if (order.ShippingStatus == ShippingStatus.NotYetShipped || order.ShippingStatus == ShippingStatus.ShippingNotRequired)
                    {
                        try
                        {
                            // A failure here is caught and turned into an order note and a warning
                            // log, so the update still ends normally.
                            await _orderProcessingService.CancelOrderAsync(order, true);
                            await AddOrderNoteAsync(order.Id, $"Commande annulée automatiquement : toutes les lignes sont en état '{record.FnacState}' sur Fnac.com.");
                            await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Information, $"Commande {record.FnacOrderId} annulée (état {record.FnacState}) : commande nop-Commerce {order.CustomOrderNumber} annulée.", orderId: order.Id, fnacOrderId: record.FnacOrderId);
                        }
                        catch (Exception ex)
                        {
                            await AddOrderNoteAsync(order.Id, $"Commande close sur Fnac.com (état {record.FnacState}), mais l'annulation automatique a échoué : {ex.Message}");
                            await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Warning, $"Commande {record.FnacOrderId} (état {record.FnacState}) : close mais l'annulation de la commande nop-Commerce {order.CustomOrderNumber} a échoué : {ex.Message}", ex.ToString(), order.Id, fnacOrderId: record.FnacOrderId);
                        }
                    }
                    else
                    {
                        await AddOrderNoteAsync(order.Id, $"Commande close sur Fnac.com (état {record.FnacState}) : commande nop-Commerce annulée manuellement recommandée.");
                        await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Warning, $"Commande {record.FnacOrderId} close (état {record.FnacState}) : commande nop-Commerce {order.CustomOrderNumber} à annuler manuellement.", orderId: order.Id, fnacOrderId: record.FnacOrderId);
                    }
                }

                // A fully closed order returns here and skips the received-state handling and the
                // line notes below.
                return;
            }
            else if (allShipped)
            {
                // The order is moved to Shipped and Complete only if it is not cancelled and not
                // already shipped or delivered.
                if (order.OrderStatus != OrderStatus.Cancelled &&
                    order.ShippingStatus != ShippingStatus.Shipped &&
                    order.ShippingStatus != ShippingStatus.Delivered)
                {
                    order.ShippingStatus = ShippingStatus.Shipped;
                    order.OrderStatus = OrderStatus.Complete;
                    orderChanged = true;

                    // The note is added only when no open line was shipped by the plugin.
                    if (!openLines.Any(line => line.ShippedByPlugin))
                    {
                        await AddOrderNoteAsync(order.Id, "Commande complètement expédiée sur Fnac.com : expédition automatique effectuée via l'API Fnac.com.");
                    }
                }

                // The shipment status is set even when the order itself was left unchanged.
                record.ShipmentStatus = openLines.Any(line => line.ShippedByPlugin) ? FnacDartyShipmentStatus.Shipped : FnacDartyShipmentStatus.NotRequired;
            }
            else if (anyShipped)
            {
                //partially shipped : flag it on first shipment
                if (order.ShippingStatus == ShippingStatus.NotYetShipped && order.OrderStatus != OrderStatus.Cancelled)
                {
                    // Partial shipping is flagged only from NotYetShipped, so later partial
                    // updates leave the status alone.
                    order.ShippingStatus = ShippingStatus.PartiallyShipped;
                    orderChanged = true;
                }
            }

            //the order has been received : complete it
            if (record.FnacState == FnacDartyDefaults.OrderStateReceived)
            {
                // The switch reads the in-memory status, so an order already completed by the
                // shipped branch is not touched again.
                switch (order.OrderStatus)
                {
                    case OrderStatus.Cancelled:
                    case OrderStatus.Complete:
                        break;

                    default:
                        order.OrderStatus = OrderStatus.Complete;
                        orderChanged = true;
                        break;
                }
            }

            // Only lines changed in this update are reported, so lines closed earlier are not
            // noted again on every sync.
            var closed = changed.Where(item => item.line.OrderItemId > 0 && IsClosedLineState(item.line.FnacState)).Select(item => item.line).ToList();
            if (closed.Any())
            {
                await AddOrderNoteAsync(order.Id, $"Fnac.com a fermé des lignes de cette commande : {FormatLines(closed)}. Les articles correspondants ne sont plus attendus.");
                await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Warning, $"Commande {record.FnacOrderId} : ligne(s) fermée(s) sur Fnac.com : {FormatLines(closed)}", orderId: order.Id, fnacOrderId: record.FnacOrderId);
            }

            // Unlike closed lines, not-received lines are reported even when they have no order
            // item.
            var notReceived = changed.Where(item => item.line.FnacState == FnacDartyDefaults.LineStateNotReceived).Select(item => item.line).ToList();
            if (notReceived.Any())
            {
                await AddOrderNoteAsync(order.Id, $"Des lignes de cette commande n'ont pas été reçues par Fnac.com : {FormatLines(notReceived)}. Merci de remplir un ticket SAV si besoin.");
                await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Warning, $"Commande {record.FnacOrderId} : ligne(s) non reçues par Fnac.com ({FormatLines(notReceived)}).", orderId: order.Id, fnacOrderId: record.FnacOrderId);
            }

            // This save stores the shipment status chosen in the branches above.
            await _fnacDartyOrderService.UpdateAsync(record);

            if (orderChanged)
            {
                // The order is written only when a branch modified it.
                await _orderService.UpdateOrderAsync(order);
            }

            if (!string.Equals(previousState, record.FnacState, StringComparison.InvariantCultureIgnoreCase))
            {
                // Logged only on a state change, this message shows the order statuses after the
                // in-memory updates above.
                await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Information, $"Commande {record.FnacOrderId} : état {record.FnacState}, commande nop-Commerce {order.CustomOrderNumber} (état {order.OrderStatus}, paiement {order.PaymentStatus}, expédition {order.ShippingStatus}).", orderId: order.Id, fnacOrderId: record.FnacOrderId);
            }
        }
    }
}

/*
 * Confirms to the marketplace the order lines that shipped nopCommerce shipments fully cover.
 * TryShipAsync totals the shipped quantity per order item, keeps the lines still waiting to ship
 * whose quantity is fully covered, and sends one confirm-to-send update with the carrier and
 * tracking numbers. Each accepted line is then marked as shipped by the plugin. Partly shipped
 * lines only produce an order note and an error text for manual handling. Afterwards it tags
 * shipments whose lines are all settled, and sets the record's shipment status, retry fields and
 * last error.
 */
using System.Globalization;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;


namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    /// <summary>
    /// Returns the number of confirmed lines and the joined failure text, or null when nothing
    /// failed. On failure the record goes to FailShipmentAsync instead of having its retry fields
    /// reset.
    /// </summary>
    private async Task<(int Shipped, string Failure)> TryShipAsync(FnacDartyOrder record, FnacDartyAccount account)
    {
        var order = await _orderService.GetOrderByIdAsync(record.OrderId);
        // A missing, deleted or cancelled order needs no shipment, so the record is marked
        // NotRequired and (0, null) is returned.
        if (order is null || order.Deleted || order.OrderStatus == OrderStatus.Cancelled)
        {
            record.ShipmentStatus = FnacDartyShipmentStatus.NotRequired;
            await _fnacDartyOrderService.UpdateAsync(record);
            return (0, null);
        }

        var lines = await _fnacDartyOrderService.GetLinesAsync(record.Id);
        // Only shipments with a shipped date count. Ordering by id means that, for an item spread
        // over several shipments, the highest-id shipment ends up in orderItemShipments and
        // supplies the tracking number.
        var shipments = (await _shipmentService.GetShipmentsByOrderIdAsync(order.Id))
            .Where(shipment => shipment.ShippedDateUtc.HasValue)
            .OrderBy(shipment => shipment.Id)
            .ToList();

        var shippedQuantities = new Dictionary<int, int>();
        var orderItemShipments = new Dictionary<int, Shipment>();
        var shipmentItems = new Dictionary<int, IList<ShipmentItem>>();

        foreach (var shipment in shipments)
        {
            var items = await _shipmentService.GetShipmentItemsByShipmentIdAsync(shipment.Id);
            shipmentItems[shipment.Id] = items;

            foreach (var item in items)
            {
                // Quantities add up across shipments. For example, 1 then 2 gives 3, which fully
                // covers a line of quantity 3.
                shippedQuantities[item.OrderItemId] = shippedQuantities.GetValueOrDefault(item.OrderItemId) + item.Quantity;
                orderItemShipments[item.OrderItemId] = shipment;
            }
        }

        var carrierCode = GetCarrierCode(account, order);
        var trackingRequired = record.ShippingMethodCode is not null && FnacDartyDefaults.TrackingRequiredModes.Contains(record.ShippingMethodCode.Value);
        var shipLines = new List<(FnacDartyOrderLine line, Shipment shipment)>();
        var partiallyShippedLines = new List<FnacDartyOrderLine>();

        // Only lines in the to-ship state that this code has not yet confirmed and that link to an
        // order item are candidates.
        foreach (var line in lines.Where(line => line.FnacState == FnacDartyDefaults.LineStateToShip && !line.ShippedByPlugin && line.OrderItemId > 0))
        {
            var shippedQuantity = shippedQuantities.GetValueOrDefault(line.OrderItemId);
            if (shippedQuantity <= 0)
            {
                continue;
            }

            if (shippedQuantity < line.Quantity)
            {
                partiallyShippedLines.Add(line);
            }
            else
            {
                shipLines.Add((line, orderItemShipments[line.OrderItemId]));
            }
        }

        // The note and error text are added only while LastError is empty, so once an error is
        // stored, later runs add no repeated note.
        if (partiallyShippedLines.Any() && string.IsNullOrEmpty(record.LastError))
        {
            await AddOrderNoteAsync(order.Id, $"{FormatLines(partiallyShippedLines)} has been shipped partially in nopCommerce; remaining quantities must be confirmed manually.");
            record.LastError = $"Partially shipped lines require manual confirmation: {FormatLines(partiallyShippedLines)}";
        }

        var failures = new List<string>();
        var confirmedLinesCount = 0;

        if (shipLines.Any())
        {
            var update = new OrderUpdate
            {
                OrderId = record.FnacOrderId,
                Action = FnacDartyDefaults.OrderActionConfirmToSend,
                Lines = shipLines.Select(item => new OrderUpdateLine
                {
                    OrderDetailId = item.line.OrderDetailId,
                    Action = FnacDartyDefaults.LineActionShipped,
                    TrackingCompany = carrierCode,
                    TrackingNumber = GetTrackingNumber(item.shipment)
                }).ToList()
            };

            // The note is written only on the first attempt. The confirmation is still sent, with
            // an empty tracking number.
            if (trackingRequired && record.ShipmentAttempts == 0 && update.Lines.Any(line => string.IsNullOrEmpty(line.TrackingNumber)))
            {
                await AddOrderNoteAsync(order.Id, $"Fnac.Darty shipping method {GetShippingMethod(account, record.ShippingMethodCode)} requires a tracking number; tracking will be synchronized when a nopCommerce shipment provides one.");
            }

            var pickupPointLines = shipLines
                .Where(item => item.line.ShippingMethodCode == FnacDartyDefaults.PickupPointDeliveryMode && string.IsNullOrEmpty(item.line.TrackingClientId))
                .Select(item => item.line)
                .ToList();

            if (pickupPointLines.Any() && record.ShipmentAttempts == 0)
            {
                await AddOrderNoteAsync(order.Id, $"{FormatLines(pickupPointLines)}: Fnac.Darty pickup-point details are not synchronized; shipment confirmation is sent without a pickup-point label.");
            }

            var (response, result) = await _fnacDartyHttpClient.UpdateOrdersAsync(account, update);
            // The update holds a single order, so only the first order result is read.
            var orderResult = result?.Orders.FirstOrDefault();

            if (!response.IsSuccess || orderResult is null)
            {
                failures.Add(response.IsSuccess ? "Fnac.Darty returned no update result." : response.Error);
                await _logService.LogAsync(account, FnacDartyLogType.Shipment, FnacDartyLogLevel.Error,
                    $"Fnac.Darty order {record.FnacOrderId}: {failures.Last()}", response.FormatDetails(), order.Id, 0, record.FnacOrderId);
            }
            else
            {
                // An order-level failure with no line results is recorded once; each line below
                // still adds its own failure.
                if (!orderResult.IsOk && !orderResult.Lines.Any())
                {
                    failures.Add(string.Join("; ", orderResult.Status, FnacXml.FormatErrors(orderResult.Errors)).Trim());
                }

                foreach (var item in shipLines)
                {
                    var lineResult = orderResult.Lines.FirstOrDefault(line => line.OrderDetailId == item.line.OrderDetailId);

                    // A line is confirmed when its own result is OK, or when it has no result but
                    // the order result is OK. In that case it takes the default shipped state.
                    if (lineResult?.IsOk == true || (lineResult is null && orderResult.IsOk))
                    {
                        item.line.ShippedByPlugin = true;
                        item.line.TrackingNumber = GetTrackingNumber(item.shipment);
                        item.line.TrackingCompany = carrierCode;
                        item.line.FnacState = lineResult?.State ?? FnacDartyDefaults.LineStateShipped;
                        await _fnacDartyOrderService.UpdateLineAsync(item.line);
                        confirmedLinesCount++;
                        await AddOrderNoteAsync(order.Id, $"Fnac.Darty confirmed shipment for line {item.line.OrderDetailId} with " + (string.IsNullOrEmpty(item.line.TrackingNumber) ? "no tracking #." : $"{carrierCode} tracking number {item.line.TrackingNumber}.".TrimStart()));
                    }
                    else
                    {
                        failures.Add($"Line {item.line.OrderDetailId}: {lineResult?.Status}, {FnacXml.FormatErrors(lineResult?.Errors ?? orderResult.Errors)}".Trim());
                    }
                }

                await _logService.LogAsync(account, FnacDartyLogType.Shipment,
                    failures.Any() ? FnacDartyLogLevel.Warning : FnacDartyLogLevel.Information,
                    failures.Any()
                        ? $"Fnac.Darty order {record.FnacOrderId}: {string.Join("; ", failures)}"
                        : $"{confirmedLinesCount} Fnac.Darty lines confirmed from nopCommerce shipments for Fnac.Darty order {record.FnacOrderId} with carrier {carrierCode}.",
                    response.FormatDetails(), order.Id, 0, record.FnacOrderId);
            }
        }

        // Shipments already tagged are skipped. The others get a round-trip UTC timestamp once
        // every linked line is confirmed, shipped, closed or fulfilled by the marketplace.
        foreach (var shipment in shipments)
        {
            var sentDate = await _genericAttributeService.GetAttributeAsync<string>(shipment, FnacDartyDefaults.ShipmentSentAttribute);
            if (!string.IsNullOrEmpty(sentDate))
            {
                continue;
            }

            // Every listed shipment has an entry here, because the first loop filled the lookup
            // for each one.
            var shipmentItemIds = shipmentItems[shipment.Id].Select(item => item.OrderItemId).ToList();
            var sentLines = lines.Where(line => shipmentItemIds.Contains(line.OrderItemId)).ToList();
            if (sentLines.Any() && sentLines.All(line =>
                line.ShippedByPlugin || IsShippedLineState(line.FnacState) ||
                IsClosedLineState(line.FnacState) || IsFulfilledByFnacDartyLineState(line.FnacState)))
            {
                await _genericAttributeService.SaveAttributeAsync(shipment, FnacDartyDefaults.ShipmentSentAttribute, DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
            }
        }
        
        if (failures.Any())
        {
            var error = string.Join("; ", failures);
            await FailShipmentAsync(record, error);
            return (confirmedLinesCount, error);
        }

        // The record becomes Shipped only when every linked line is settled. Otherwise it stays
        // WaitingForShipment so that a later run checks it again.
        var allQtyCovered = lines.Where(line => line.OrderItemId > 0)
            .All(line => line.ShippedByPlugin || IsShippedLineState(line.FnacState)
                      || IsClosedLineState(line.FnacState) || IsFulfilledByFnacDartyLineState(line.FnacState));
        record.ShipmentStatus = allQtyCovered ? FnacDartyShipmentStatus.Shipped : FnacDartyShipmentStatus.WaitingForShipment;
        record.ShipmentAttempts = 0;
        record.NextShipmentAttemptOnUtc = null;

        // A partial-shipment error is kept, so the manual-confirmation note is not written again
        // on the next run.
        if (!partiallyShippedLines.Any())
        {
            record.LastError = null;
        }

        await _fnacDartyOrderService.UpdateAsync(record);
        return (confirmedLinesCount, null);
    }
}

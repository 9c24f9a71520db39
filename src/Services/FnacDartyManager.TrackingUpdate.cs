/*
 * Sends a shipment's tracking number to Fnac Darty for the marketplace order lines it covers, then
 * records the outcome. The method stops early when any of these is missing: a tracking number, a
 * plugin order record, a usable account, an eligible line, or a valid licence. It then builds one
 * order update with one line entry per eligible line. Tracking data is written back only on the
 * lines the response accepted. Full success adds an order note and an information log entry;
 * anything less logs an error, still noting the lines that went through.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    public async Task AddTrackingInfoToFnacDartyOrderAsync(Shipment shipment)
    {
        var trackingNumber = GetTrackingNumber(shipment);
        if (string.IsNullOrEmpty(trackingNumber))
            return;

        var record = await _fnacDartyOrderService.GetByOrderIdAsync(shipment.OrderId);
        if (record is null)
            return;

        var account = await _accountService.GetAccountByIdAsync(record.AccountId);
        if (account is null || !account.Active || !account.UploadShipments || !FnacDartyAccountService.HasCredentials(account))
            return;

        var orderItemIds = (await _shipmentService.GetShipmentItemsByShipmentIdAsync(shipment.Id))
            .Select(item => item.OrderItemId).ToList();

        // A line is sent only if all of these hold: the plugin shipped it, it has no tracking
        // number yet, its state is not closed, and it belongs to one of this shipment's order
        // items. A line that already carries tracking is not sent again.
        var lines = (await _fnacDartyOrderService.GetLinesAsync(record.Id))
            .Where(line => line.ShippedByPlugin && string.IsNullOrEmpty(line.TrackingNumber) && !IsClosedLineState(line.FnacState)
                && orderItemIds.Contains(line.OrderItemId)).ToList();

        if (!lines.Any())
            return;

        // A non-empty message from the licence check stops the upload. This check comes after the
        // database checks above.
        if (!string.IsNullOrEmpty(await CheckLicenseAsync()))
            return;

        var carrierCode = GetCarrierCode(account, await _orderService.GetOrderByIdAsync(record.OrderId));

        var update = new OrderUpdate
        {
            OrderId = record.FnacOrderId,
            Action = FnacDartyDefaults.OrderActionUpdate,
            Lines = lines.Select(line => new OrderUpdateLine
            {
                OrderDetailId = line.OrderDetailId,
                Action = FnacDartyDefaults.LineActionUpdated,
                TrackingNumber = trackingNumber,
                TrackingCompany = carrierCode
            }).ToList()
        };

        var (response, result) = await _fnacDartyHttpClient.UpdateOrdersAsync(account, update);
        // Only the first order result in the response is read. When it is null, no line is
        // updated.
        var orderResult = result?.Orders.FirstOrDefault();

        // Keep record of the delivery reference per shipped FNAC order line.
        var updatedLines = new List<FnacDartyOrderLine>();
        if (response.IsSuccess && orderResult is not null)
        {
            foreach (var line in lines)
            {
                var lineResult = orderResult.Lines.FirstOrDefault(r =>
                    r.OrderDetailId == line.OrderDetailId);

                // A line counts as accepted when its own result is OK, or when the response has no
                // result for it and the order-level result is OK. Any other case skips it.
                if (lineResult?.IsOk != true && (lineResult is not null || !orderResult.IsOk))
                    continue;

                line.TrackingNumber = trackingNumber;
                line.TrackingCompany = carrierCode;
                await _fnacDartyOrderService.UpdateLineAsync(line);
                updatedLines.Add(line);
            }
        }

        // Lines is not empty at this point, so equal counts mean every sent line was accepted. A
        // failed HTTP response leaves updatedLines empty and falls through to the error path.
        if (updatedLines.Count == lines.Count)
        {
            await AddOrderNoteAsync(record.OrderId,
                $"Tracking number {trackingNumber} ({carrierCode}): {FormatLines(updatedLines)}");

            await _logService.LogAsync(account, FnacDartyLogType.OrderUpdate, FnacDartyLogLevel.Information,
                $"Tracking number {trackingNumber} - FNAC order {record.FnacOrderId}",
                response.FormatDetails(), record.OrderId, 0, record.FnacOrderId);
            return;
        }

        // Some or all shipped lines could not be sent to FNAC.
        if (updatedLines.Any())
            await AddOrderNoteAsync(record.OrderId,
                $"Tracking number {trackingNumber} ({carrierCode}): {FormatLines(updatedLines)}");

        // After an HTTP success, the error text is built from the order result's errors, or from
        // an empty list when there is no order result. Otherwise it is the response's own error.
        var error = response.IsSuccess
            ? FnacXml.FormatErrors(orderResult?.Errors ?? new List<ApiError>())
            : response.Error;

        await _logService.LogAsync(account, FnacDartyLogType.OrderUpdate, FnacDartyLogLevel.Error,
            $"Tracking number {trackingNumber} - FNAC order {record.FnacOrderId}: {error}",
            response.FormatDetails(), record.OrderId, 0, record.FnacOrderId);
    }
}

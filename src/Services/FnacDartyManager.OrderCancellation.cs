/*
 * When a shop order is cancelled, refunds on the marketplace the lines of its imported marketplace
 * order that are still waiting to ship and have not been shipped or refunded by the plugin. The
 * mapping first stops waiting for shipment, whatever happens next. A missing account, automatic
 * refund being off or missing credentials only produce an order note and a warning log. A license
 * error produces only an order note. Otherwise one refund request carries every eligible line.
 * Confirmed lines are flagged as refunded, and every failure is gathered into the mapping's last
 * error, an order note and an error log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Logging;
using Nop.Services.Orders;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services
{
    public partial class FnacDartyManager
    {
        public async Task CancelOrderAsync(Order order)
        {
            var mapping = await _fnacDartyOrderService.GetByOrderIdAsync(order.Id);
            // Orders without a mapping, or whose mapping is not in the Imported status, are left
            // untouched.
            if (mapping == null || mapping.ImportStatus != FnacDartyOrderImportStatus.Imported)
                return;

            // A line qualifies only if it is linked to an order item, is still in the to-ship
            // state and was neither shipped nor refunded by the plugin.
            var lines = (await _fnacDartyOrderService.GetLinesAsync(mapping.Id)).Where(line =>
                line.OrderItemId > 0
                && line.FnacState == FnacDartyDefaults.LineStateToShip
                && !line.ShippedByPlugin
                && !line.RefundedByPlugin).ToList();

            // This is saved before the line count check, so even an order with nothing to refund
            // no longer waits for shipment.
            mapping.ShipmentStatus = FnacDartyShipmentStatus.NotRequired;
            await _fnacDartyOrderService.UpdateAsync(mapping);

            if (lines.Count == 0)
                return;

            // The account may be null here; the log call below then receives a null account.
            var account = await _accountService.GetAccountByIdAsync(mapping.AccountId);

            // Without automatic refund on cancellation or without credentials the seller refunds on the Fnac backoffice.
            if (account == null || !account.RefundOnCancel || !FnacDartyAccountService.HasCredentials(account))
            {
                await AddOrderNoteAsync(order.Id,
                    $"Fnac order {mapping.FnacOrderId} will be refunded by the seller on the Fnac backoffice (automatic refund on cancellation disabled).");
                await _logService.LogAsync(
                    account,
                    FnacDartyLogType.Refund,
                    FnacDartyLogLevel.Warning,
                    $"Shop order {order.CustomOrderNumber} cancelled; autonomous refund not required for Fnac order {mapping.FnacOrderId}",
                    orderId: order.Id,
                    fnacOrderId: mapping.FnacOrderId);
                return;
            }

            var licenseError = await CheckLicenseAsync();
            if (!string.IsNullOrEmpty(licenseError))
            {
                await AddOrderNoteAsync(order.Id, $"{licenseError} Cancellation refund for Fnac order {mapping.FnacOrderId} was not sent.");
                return;
            }

            // An account reason outside the allowed list falls back to the default refund reason.
            var reason = FnacDartyDefaults.RefundReasons.Contains(account.RefundReason) ? account.RefundReason : FnacDartyDefaults.DefaultRefundReason;

            var request = new OrderUpdate
            {
                OrderId = mapping.FnacOrderId,
                Action = FnacDartyDefaults.OrderActionRefund,
                Lines = lines.Select(line => new OrderUpdateLine
                {
                    OrderDetailId = line.OrderDetailId,
                    Action = FnacDartyDefaults.LineActionRefunded,
                    RefundReason = reason
                }).ToList()
            };

            var (response, result) = await _fnacDartyHttpClient.UpdateOrdersAsync(account, request);
            // The first returned order is used, without matching its id.
            var orderResult = result?.Orders.FirstOrDefault();

            var refundedLines = new List<FnacDartyOrderLine>();
            var issues = new List<string>();

            if (!response.IsSuccess || orderResult == null)
            {
                // A successful call with no order result is reported as an empty response.
                issues.Add(response.IsSuccess ? "Fnac returned an empty response" : response.Error);
            }
            else
            {
                // A failed order-level status is recorded on its own only when no line result came
                // back; otherwise the line results carry the detail.
                if (!orderResult.IsOk && !orderResult.Lines.Any())
                    issues.Add($"{orderResult.Status} {FnacXml.FormatErrors(orderResult.Errors)}".Trim());

                foreach (var line in lines)
                {
                    var lineResult = orderResult.Lines.FirstOrDefault(item => item.OrderDetailId == line.OrderDetailId);
                    // A line counts as refunded when its own result is OK, or when it has no
                    // result and the order is OK; an OK order with no line results marks every
                    // line refunded with the default refunded state.
                    if (lineResult?.IsOk == true || (lineResult == null && orderResult.IsOk))
                    {
                        line.RefundedByPlugin = true;
                        line.FnacState = lineResult?.State ?? FnacDartyDefaults.LineStateRefunded;
                        await _fnacDartyOrderService.UpdateLineAsync(line);
                        refundedLines.Add(line);
                    }
                    else
                    {
                        // Each issue uses the line's errors, or the order errors when the line has
                        // no result.
                        issues.Add($"{line.OrderDetailId} {lineResult?.Status} {FnacXml.FormatErrors(lineResult?.Errors ?? orderResult.Errors)}".Trim());
                    }
                }
            }

            // Refunded lines are noted and logged even when other lines failed, so both blocks can
            // run for one call.
            if (refundedLines.Any())
            {
                await AddOrderNoteAsync(order.Id, $"Lines refunded by the plugin and released on Fnac ({reason}): {FormatLines(refundedLines)}.");
                await _logService.LogAsync(
                    account,
                    FnacDartyLogType.Refund,
                    FnacDartyLogLevel.Information,
                    $"Shop order {order.CustomOrderNumber}: lines {FormatLines(refundedLines)} refunded and released on Fnac (reason {reason})",
                    response.FormatDetails(),
                    orderId: order.Id,
                    fnacOrderId: mapping.FnacOrderId);
            }

            if (issues.Any())
            {
                var issueText = string.Join(" | ", issues);
                // The issue text is truncated to 4000 characters before being stored on the
                // mapping.
                mapping.LastError = CommonHelper.EnsureMaximumLength("Cancellation refund: " + issueText, 4000);
                await _fnacDartyOrderService.UpdateAsync(mapping);

                await AddOrderNoteAsync(order.Id, "Cancellation refund: " + issueText + " - needs seller action on the Fnac backoffice.");
                await _logService.LogAsync(
                    account,
                    FnacDartyLogType.Refund,
                    FnacDartyLogLevel.Error,
                    $"Autonomous refund on order cancellation failed for Fnac order {mapping.FnacOrderId}: {issueText}",
                    response.FormatDetails(),
                    orderId: order.Id,
                    fnacOrderId: mapping.FnacOrderId);
            }
        }
    }
}

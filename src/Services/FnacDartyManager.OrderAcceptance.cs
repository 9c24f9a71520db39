/*
 * Accepts or refuses, in a single order update request, the lines of a marketplace order that are
 * waiting for acceptance. A line is refused when its product is unknown and the account is set to
 * skip such orders, or when the account refuses out-of-stock lines and the known stock is below
 * the requested quantity; any other line is accepted. An error in the response, at order or line
 * level, saves the record as failed. Otherwise the record is saved as accepted, and each local
 * line stores the decision sent and the state returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Media;
using Nop.Services.Shipping.Date;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    /// <summary>
    /// Returns the saved record and whether the acceptance failed; when no line waits for
    /// acceptance, nothing is sent and the record comes back unchanged.
    /// </summary>
    public async Task<(FnacDartyOrder Record, bool Errored)> AcceptOrderAsync(FnacDartyAccount account, OrderInfo info, FnacDartyOrder record)
    {
        var fnacOrderId = info.OrderId.Trim();
        // Lines in any other state, or without a positive detail id, are left out of the request
        // entirely.
        var acceptableLines = info.Lines
            .Where(line => line.State == FnacDartyDefaults.LineStateToAccept && line.OrderDetailId > 0)
            .ToList();

        if (!acceptableLines.Any())
        {
            return (record, false);
        }

        var request = new OrderUpdate
        {
            OrderId = fnacOrderId,
            Action = FnacDartyDefaults.OrderActionAccept
        };
        var refusalReasons = new Dictionary<int, string>();

        foreach (var line in acceptableLines)
        {
            string? rejectionReason = null;
            // An unknown product with any behaviour other than SkipOrder leaves the line accepted.
            var (product, combination) = await FindKnownOrderLineProductAsync(account, line);
            if (product == null)
            {
                if (account.UnknownProductBehaviour == UnknownProductBehaviour.SkipOrder)
                {
                    rejectionReason = $"Line #{line.OrderDetailId}: {line.SellerSku} - unknown product.";
                }
            }
            else if (account.RefuseWhenOutOfStock)
            {
                var availableStock = await _offerBuilder.GetAvailableStockAsync(product, combination);
                // A null stock is treated as unlimited; with 2 available and 3 requested the line
                // is refused.
                if (availableStock.HasValue && availableStock.Value < line.Quantity)
                {
                    rejectionReason = $"Line #{line.OrderDetailId}: {line.SellerSku} - unavailable quantity, available {availableStock.Value}, requested {line.Quantity}.";
                }
            }

            if (!string.IsNullOrEmpty(rejectionReason))
            {
                refusalReasons[line.OrderDetailId] = rejectionReason;
            }

            var refusedLine = !string.IsNullOrEmpty(rejectionReason);
            // The dispatch country is sent only on accepted lines, trimmed and upper-cased (" fr "
            // becomes "FR").
            var expeditionCountryCode = !refusedLine && !string.IsNullOrWhiteSpace(account.DispatchCountryCode) ? account.DispatchCountryCode.Trim().ToUpperInvariant() : null;
            request.Lines.Add(new OrderUpdateLine { OrderDetailId = line.OrderDetailId, Action = refusedLine ? FnacDartyDefaults.LineActionRefused : FnacDartyDefaults.LineActionAccepted, ExpeditionCountryCode = expeditionCountryCode });
        }

        var (response, result) = await _fnacDartyHttpClient.UpdateOrdersAsync(account, request);
        // The result is matched on the trimmed order id, falling back to the first returned order.
        var orderResult = result?.Orders.FirstOrDefault(item => item.OrderId == fnacOrderId) ?? result?.Orders.FirstOrDefault();
        var errors = new List<string>();

        if (!response.IsSuccess)
        {
            errors.Add(response.Error);
        }
        else if (orderResult == null)
        {
            errors.Add("Fnac Darty did not return an acceptance result for this order.");
        }
        else
        {
            if (!orderResult.IsOk)
            {
                errors.Add($"{orderResult.Status}: {FnacXml.FormatErrors(orderResult.Errors)}".Trim());
            }

            foreach (var lineResult in orderResult.Lines.Where(item => !item.IsOk))
            {
                errors.Add($"Line #{lineResult.OrderDetailId}: {lineResult.Status}: {FnacXml.FormatErrors(lineResult.Errors)}".Trim());
            }
        }

        if (errors.Any())
        {
            var importError = "Acceptance failed: " + string.Join(" | ", errors);
            // On failure the record keeps its existing shop order id (0 without a record), and no
            // order lines are saved.
            record = await SaveOrderRecordAsync(account, record, info, FnacDartyOrderImportStatus.Failed, record?.OrderId ?? 0, FnacDartyShipmentStatus.NotRequired, importError);
            await _logService.LogAsync(account, FnacDartyLogType.Acceptance, FnacDartyLogLevel.Error, $"Order #{fnacOrderId}: {importError}", response.FormatDetails(), fnacOrderId: fnacOrderId);
            return (record, true);
        }

        var acceptedLineCount = request.Lines.Count(line => line.Action == FnacDartyDefaults.LineActionAccepted);
        var refusedLineCount = request.Lines.Count - acceptedLineCount;
        // With no accepted line, the order is completed only if every other line was already
        // closed; two refused lines plus one closed line give Completed, while any other open line
        // keeps it Accepted.
        var allClosedBeforeAcceptance = acceptedLineCount == 0 && info.Lines.All(line => line.State == FnacDartyDefaults.LineStateToAccept || IsClosedLineState(line.State));
        var refusalError = string.Join(" | ", refusalReasons.Values);
        record = await SaveOrderRecordAsync(account, record, info, allClosedBeforeAcceptance ? FnacDartyOrderImportStatus.Completed : FnacDartyOrderImportStatus.Accepted, 0, FnacDartyShipmentStatus.NotRequired, allClosedBeforeAcceptance ? $"All accepted lines were refused: {refusalError}" : null);
        // orderResult cannot be null here, since a null result adds an error and returns above.
        record.FnacState = orderResult.State ?? record.FnacState;
        record.AcceptedOnUtc = DateTime.UtcNow;
        await _fnacDartyOrderService.UpdateAsync(record);

        var (lines, _) = await SaveOrderLinesAsync(record, info);
        foreach (var line in lines)
        {
            // Only lines that were part of the request get a decision; the others are saved as
            // received.
            var updateLine = request.Lines.FirstOrDefault(item => item.OrderDetailId == line.OrderDetailId);
            if (updateLine == null)
            {
                continue;
            }

            line.Decision = updateLine.Action;
            // When the marketplace returned no state for the line, the decision sent stands in as
            // its state.
            line.FnacState = orderResult.Lines.FirstOrDefault(item => item.OrderDetailId == line.OrderDetailId)?.State ?? updateLine.Action;
            await _fnacDartyOrderService.UpdateLineAsync(line);
        }

        // The log is a warning as soon as one line was refused, and carries the joined refusal
        // reasons.
        await _logService.LogAsync(account, FnacDartyLogType.Acceptance, refusedLineCount > 0 ? FnacDartyLogLevel.Warning : FnacDartyLogLevel.Information, $"Order #{fnacOrderId}: {acceptedLineCount} accepted, {refusedLineCount} refused. {(string.IsNullOrEmpty(refusalError) ? string.Empty : $"Reason: {refusalError}.")}", response.FormatDetails(), fnacOrderId: fnacOrderId);

        return (record, false);
    }
}

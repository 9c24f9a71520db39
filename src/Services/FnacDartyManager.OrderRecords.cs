/*
 * Turns marketplace prices into tax-free amounts and stores one imported marketplace order with
 * its lines. SaveOrderRecordAsync creates or refreshes the order record from the fetched
 * OrderInfo, keeping earlier values wherever the new data has none. SaveOrderLinesAsync needs that
 * saved record's Id to load, insert or update its lines. It returns every line plus the lines
 * whose state moved, each with its previous state. All storage goes through _fnacDartyOrderService
 * and tax comes from _taxService.
 */
using System;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Tax;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    protected virtual async Task<(decimal amount, decimal taxRate)> GetAmountExclTaxAsync(Product product, decimal amountInclTax, Customer customer)
    {
        // A zero amount skips the tax lookup and reports a zero rate.
        if (amountInclTax == decimal.Zero)
            return (decimal.Zero, decimal.Zero);

        try
        {
            var (amountExclTax, taxRate) = await _taxService.GetProductPriceAsync(product, product.TaxCategoryId, amountInclTax,
                includingTax: false, customer, priceIncludesTax: true);

            // A zero rate means no tax applied, so the given amount is passed back unchanged
            // rather than the service's figure.
            return taxRate > decimal.Zero
                ? (amountExclTax, taxRate)
                : (amountInclTax, decimal.Zero);
        }
        catch
        {
            // Any tax lookup failure falls back to treating the amount as already tax-free with a
            // zero rate, so the import can go on.
            return (amountInclTax, decimal.Zero);
        }
    }

    protected virtual async Task<FnacDartyOrder> SaveOrderRecordAsync(FnacDartyAccount account, FnacDartyOrder record, OrderInfo info,
        FnacDartyOrderImportStatus importStatus, int orderId = 0, FnacDartyShipmentStatus shipmentStatus = FnacDartyShipmentStatus.NotRequired, string error = null)
    {
        var now = DateTime.UtcNow;
        // Taken before record is replaced below, so it still decides between insert and update.
        var isNew = record is null;

        if (record is null)
        {
            record = new FnacDartyOrder
            {
                AccountId = account.Id,
                FnacOrderId = info.OrderId.Trim(),
                CreatedOnUtc = now,
            };
        }

        record.StoreId = account.StoreId;
        record.OrderId = orderId;
        record.FnacState = info.State;
        // The fallbacks here and on the next three lines keep stored values when the marketplace
        // sends nothing, so a sparse refresh does not blank them.
        record.OrderPlacedUtc = info.CreatedAtUtc ?? record.OrderPlacedUtc;
        record.Fees = info.Fees ?? record.Fees;
        // Uses the first line that carries a shipping method code; lines with no code are passed
        // over.
        record.ShippingMethodCode = info.Lines.Select(line => line.ShippingMethod).FirstOrDefault(code => code.HasValue) ?? record.ShippingMethodCode;
        record.PickupStoreRef = info.ShippingAddress?.FnacShopRef ?? record.PickupStoreRef;
        record.ImportStatus = importStatus;
        record.ShipmentStatus = shipmentStatus;
        // The error is cut to 4000 characters before it is stored.
        record.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
        record.LastSeenOnUtc = now;
        record.UpdatedOnUtc = now;

        if (isNew)
            await _fnacDartyOrderService.InsertAsync(record);
        else
            await _fnacDartyOrderService.UpdateAsync(record);

        return record;
    }

    protected virtual async Task<(IList<FnacDartyOrderLine> lines, IList<(FnacDartyOrderLine line, string previousState)> changed)> SaveOrderLinesAsync(
        FnacDartyOrder record, OrderInfo info)
    {
        var lines = (await _fnacDartyOrderService.GetLinesAsync(record.Id)).ToList();
        var changed = new List<(FnacDartyOrderLine line, string previousState)>();

        // Lines with an OrderDetailId of zero or less have no stable key to match on and are
        // skipped.
        foreach (var lineInfo in info.Lines.Where(item => item.OrderDetailId > 0))
        {
            var line = lines.FirstOrDefault(item => item.OrderDetailId == lineInfo.OrderDetailId);

            if (line is null)
            {
                line = new FnacDartyOrderLine
                {
                    FnacDartyOrderId = record.Id,
                    OrderDetailId = lineInfo.OrderDetailId,
                    ProductFnacId = CommonHelper.EnsureMaximumLength(lineInfo.ProductFnacId, 50),
                    OfferFnacId = CommonHelper.EnsureMaximumLength(lineInfo.OfferFnacId, 50),
                    Reference = CommonHelper.EnsureMaximumLength(lineInfo.SellerSku, FnacDartyDefaults.MaxReferenceLength),
                    ProductName = CommonHelper.EnsureMaximumLength(lineInfo.ProductName, 400),
                    Quantity = lineInfo.Quantity,
                    UnitPrice = lineInfo.Price,
                    ShippingPrice = lineInfo.ShippingPrice ?? decimal.Zero,
                    ShippingMethodCode = lineInfo.ShippingMethod,
                    ProductState = lineInfo.ProductState ?? FnacDartyDefaults.ProductStateNew,
                    FnacState = lineInfo.State,
                    TrackingClientId = CommonHelper.EnsureMaximumLength(lineInfo.TrackingClientId, 100),
                };

                await _fnacDartyOrderService.InsertLineAsync(line);
                // Adding the new line lets a repeated OrderDetailId later in the same OrderInfo
                // match it instead of inserting a second copy.
                lines.Add(line);

                // New lines are never reported as changed.
                continue;
            }

            var stateChanged = !string.Equals(line.FnacState, lineInfo.State, StringComparison.InvariantCultureIgnoreCase);
            // A tracking id is only filled in when none is stored; an existing one is never
            // overwritten.
            var trackingChanged = string.IsNullOrEmpty(line.TrackingClientId) && !string.IsNullOrEmpty(lineInfo.TrackingClientId);
            if (!stateChanged && !trackingChanged)
                continue;

            if (trackingChanged)
                line.TrackingClientId = CommonHelper.EnsureMaximumLength(lineInfo.TrackingClientId, 100);
            if (stateChanged)
            {
                // The old state is captured before it is overwritten; a line going from "Created"
                // to "Shipped" yields (line, "Created").
                changed.Add((line, line.FnacState));
                line.FnacState = lineInfo.State;
            }
            await _fnacDartyOrderService.UpdateLineAsync(line);
        }

        // Lines come back sorted by OrderDetailId, whether they were stored earlier or just
        // inserted.
        return (lines.OrderBy(line => line.OrderDetailId).ToList(), changed);
    }
}

/*
 * Creates a paid shop order from a marketplace order, or records why it could not. Only paid lines
 * with a positive detail id and quantity are imported. When there are none, the record is saved as
 * skipped; when a line's product cannot be found, it is saved as waiting for mapping. In both
 * cases no order is created. Otherwise a customer is picked or created, and the tax-inclusive
 * marketplace prices are split into tax-exclusive amounts and per-rate taxes. Then come the
 * addresses, the order, the record, its order items and notes, stock adjustments and the placed
 * and paid events. Order and shipment statuses depend on how many paid lines are already shipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    /// <summary>
    /// Returns the saved record in every outcome except a missing primary currency, which throws.
    /// </summary>
    public async Task<FnacDartyOrder> TryCreateOrderAsync(FnacDartyAccount account, FnacDartyOrder record, OrderInfo info)
    {
        var marketplaceOrderId = info.OrderId.Trim();
        var paidLines = info.Lines
            .Where(line => IsPaidLineState(line.State) && line.OrderDetailId > 0 && line.Quantity > 0)
            .ToList();

        if (!paidLines.Any())
        {
            return await SaveOrderRecordAsync(
                account,
                record,
                info,
                FnacDartyOrderImportStatus.Skipped,
                0,
                FnacDartyShipmentStatus.NotRequired,
                "Aucun article payé n'a pu être importé.");
        }

        // All products are resolved before anything is inserted, so a single unmapped line leaves
        // no partial order behind.
        var items = new List<(OrderLineInfo Line, Product Product, ProductAttributeCombination? Combination)>();

        foreach (var line in paidLines)
        {
            var (product, combination) = await FindOrderLineProductAsync(account, line);

            if (product == null)
            {
                return await SaveOrderRecordAsync(
                    account,
                    record,
                    info,
                    FnacDartyOrderImportStatus.WaitingForMapping,
                    0,
                    FnacDartyShipmentStatus.NotRequired,
                    $"En attente du lien Fnac Darty pour la SKU {line.SellerSku} ({line.ProductName}).");
            }

            items.Add((line, product, combination));
        }

        var virtualEmail = string.IsNullOrWhiteSpace(account.VirtualCustomerEmail)
            ? FnacDartyDefaults.DefaultVirtualCustomerEmail
            : account.VirtualCustomerEmail.Trim();
        var customerEmail = info.ClientEmail?.Trim();
        // The shared virtual customer is used when the account asks for one customer, or when the
        // buyer email is missing or invalid.
        var useVirtualCustomer = account.UseOneCustomerForAllOrders
            || string.IsNullOrEmpty(customerEmail)
            || !CommonHelper.IsValidEmail(customerEmail);

        // The buyer email is not looked up when it equals the virtual email; it then goes to
        // GetOrCreateCustomerAsync with the buyer's names.
        if (!useVirtualCustomer
            && !string.Equals(customerEmail, virtualEmail, StringComparison.InvariantCultureIgnoreCase))
        {
            var existingCustomer = await _customerService.GetCustomerByEmailAsync(customerEmail);

            // An existing customer with that email is not reused unless IsFnacDartyCustomerAsync
            // accepts it; the virtual customer is used instead.
            if (existingCustomer != null && !await IsFnacDartyCustomerAsync(existingCustomer))
            {
                useVirtualCustomer = true;
            }
        }

        var customer = useVirtualCustomer
            ? await GetOrCreateCustomerAsync(virtualEmail, account.StoreId, null, null)
            : await GetOrCreateCustomerAsync(customerEmail, account.StoreId, info.ClientFirstName, info.ClientLastName);

        var store = await _storeService.GetStoreByIdAsync(account.StoreId);
        var primaryCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);

        // The throw happens after the customer step but before any address or order is inserted.
        if (primaryCurrency == null || primaryCurrency.Rate == 0)
            throw new NopException("Devise principale introuvable.");

        var orderCurrency = await _currencyService.GetCurrencyByCodeAsync(FnacDartyDefaults.CurrencyCode);
        // The rate is the EUR rate divided by the primary rate; for example 1 / 1.25 gives 0.8. It
        // is 1 when EUR is missing or has no positive rate.
        var currencyRate = orderCurrency != null && orderCurrency.Rate > 0
            ? orderCurrency.Rate / primaryCurrency.Rate
            : 1m;

        var taxedItems = new List<(OrderLineInfo Line, Product Product, ProductAttributeCombination? Combination, decimal LineInclTax, decimal LineExclTax, decimal UnitInclTax, decimal UnitExclTax)>();
        // Sorted by rate, so the TaxRates string lists the rates in ascending order.
        var taxRates = new SortedDictionary<decimal, decimal>();

        foreach (var item in items)
        {
            // A line at 12 with quantity 2 gives 24 including tax. The unit amount is converted
            // separately rather than dividing the line amount.
            var lineInclTax = item.Line.Price * item.Line.Quantity;
            var (lineExclTax, taxRate) = await GetAmountExclTaxAsync(item.Product, lineInclTax, customer);
            var (unitExclTax, _) = await GetAmountExclTaxAsync(item.Product, item.Line.Price, customer);

            taxedItems.Add((item.Line, item.Product, item.Combination, lineInclTax, lineExclTax, item.Line.Price, unitExclTax));

            var taxAmount = RoundAmount(lineInclTax - lineExclTax);
            // Only positive rates with a positive tax amount are kept, and lines at the same rate
            // are summed.
            if (taxRate > 0 && taxAmount > 0)
                taxRates[taxRate] = taxRates.GetValueOrDefault(taxRate) + taxAmount;
        }

        // Shipping is the sum of the paid lines' shipping prices, counting a missing price as
        // zero.
        var shippingInclTax = paidLines.Sum(line => line.ShippingPrice.GetValueOrDefault());
        // Shipping tax uses the first line's product; the list is never empty here, since every
        // paid line resolved to a product.
        var (shippingExclTax, shippingRate) = await GetAmountExclTaxAsync(taxedItems.First().Product, shippingInclTax, customer);

        var shippingTax = RoundAmount(shippingInclTax - shippingExclTax);
        if (shippingRate > 0 && shippingTax > 0)
            taxRates[shippingRate] = taxRates.GetValueOrDefault(shippingRate) + shippingTax;

        var subtotalInclTax = taxedItems.Sum(item => item.LineInclTax);
        var subtotalExclTax = taxedItems.Sum(item => item.LineExclTax);
        // The order total is goods plus shipping including tax; the marketplace fees only appear
        // in the import note.
        var orderTotal = subtotalInclTax + shippingInclTax;
        var warnings = new List<string>();

        // Addresses are inserted before the order, which stores their ids.
        var (shippingAddress, shippingCountryNotAllowed) = await PrepareAddressAsync(info.ShippingAddress, customer.Email);
        await _addressService.InsertAddressAsync(shippingAddress);

        // The billing address falls back to the shipping address when the marketplace sent none.
        var (billingAddress, billingCountryNotAllowed) = await PrepareAddressAsync(info.BillingAddress ?? info.ShippingAddress, customer.Email);
        await _addressService.InsertAddressAsync(billingAddress);

        if (shippingCountryNotAllowed | billingCountryNotAllowed)
        {
            warnings.Add($"Le pays '{info.ShippingAddress?.Country ?? info.BillingAddress?.Country}' n'est pas autorisé pour la facturation ou la livraison.");
        }

        var orderLanguage = await GetOrderLanguageAsync(account.StoreId, info.ClientCulture);
        var createdDate = info.CreatedAtUtc ?? DateTime.UtcNow;
        // The paid date is the earliest debit date among the paid lines, or now when none has one.
        var paidDate = paidLines
            .Where(line => line.DebitedAtUtc.HasValue)
            .Min(line => line.DebitedAtUtc)
            ?? DateTime.UtcNow;
        var allLinesShipped = paidLines.All(line => IsShippedLineState(line.State));
        // All paid lines shipped gives a complete order with no shipment to follow; with 1 of 3
        // shipped, the order is partially shipped and still waits for shipment.
        var (orderStatus, shippingStatus, shipmentStatus) = allLinesShipped
            ? (OrderStatus.Complete, ShippingStatus.Shipped, FnacDartyShipmentStatus.NotRequired)
            : paidLines.Any(line => IsShippedLineState(line.State))
                ? (OrderStatus.Processing, ShippingStatus.PartiallyShipped, FnacDartyShipmentStatus.WaitingForShipment)
                : (OrderStatus.Processing, ShippingStatus.NotYetShipped, FnacDartyShipmentStatus.WaitingForShipment);
        // The first paid line carrying a shipping method code sets the shipping method for the
        // whole order.
        var shippingMethodCode = paidLines.Select(line => line.ShippingMethod).FirstOrDefault(code => code.HasValue);

        // TaxRates is written as "rate:amount;" pairs using invariant culture. OrderTax comes from
        // the unrounded totals, not from those pairs.
        var order = new Order
        {
            StoreId = account.StoreId,
            OrderGuid = Guid.NewGuid(),
            CustomerId = customer.Id,
            CustomerLanguageId = orderLanguage.Id,
            CustomerTaxDisplayType = _taxSettings.TaxDisplayType,
            CustomerIp = "127.0.0.1",
            OrderSubtotalInclTax = RoundAmount(subtotalInclTax),
            OrderSubtotalExclTax = RoundAmount(subtotalExclTax),
            OrderSubTotalDiscountInclTax = 0m,
            OrderSubTotalDiscountExclTax = 0m,
            OrderShippingInclTax = RoundAmount(shippingInclTax),
            OrderShippingExclTax = RoundAmount(shippingExclTax),
            PaymentMethodAdditionalFeeInclTax = 0m,
            PaymentMethodAdditionalFeeExclTax = 0m,
            TaxRates = taxRates.Aggregate(string.Empty,
                (current, next) => $"{current}{next.Key.ToString(CultureInfo.InvariantCulture)}:{next.Value.ToString(CultureInfo.InvariantCulture)};"),
            OrderTax = RoundAmount(subtotalInclTax - subtotalExclTax + shippingInclTax - shippingExclTax),
            OrderTotal = RoundAmount(orderTotal),
            RefundedAmount = 0m,
            OrderDiscount = 0m,
            CheckoutAttributeDescription = string.Empty,
            CheckoutAttributesXml = string.Empty,
            CustomerCurrencyCode = orderCurrency?.CurrencyCode ?? FnacDartyDefaults.CurrencyCode,
            CurrencyRate = currencyRate,
            AffiliateId = 0,
            OrderStatus = orderStatus,
            AllowStoringCreditCardNumber = false,
            CardType = string.Empty,
            CardName = string.Empty,
            CardNumber = string.Empty,
            MaskedCreditCardNumber = string.Empty,
            CardCvv2 = string.Empty,
            CardExpirationMonth = string.Empty,
            CardExpirationYear = string.Empty,
            PaymentMethodSystemName = FnacDartyDefaults.PaymentMethodSystemName,
            PaymentStatus = PaymentStatus.Paid,
            PaidDateUtc = paidDate,
            BillingAddressId = billingAddress.Id,
            ShippingAddressId = shippingAddress.Id,
            ShippingStatus = shippingStatus,
            ShippingMethod = GetShippingMethod(account, shippingMethodCode),
            PickupInStore = false,
            ShippingRateComputationMethodSystemName = FnacDartyDefaults.ShippingRateComputationMethodSystemName,
            CustomValuesXml = null,
            VatNumber = CommonHelper.EnsureMaximumLength((info.BillingAddress ?? info.ShippingAddress)?.Nif?.Trim() ?? string.Empty, 100),
            CreatedOnUtc = createdDate,
            CustomOrderNumber = string.Empty
        };

        // The order is inserted first so its id can be stored on the record before the custom
        // number is generated from the inserted order.
        await _orderService.InsertOrderAsync(order);
        record = await SaveOrderRecordAsync(
            account,
            record,
            info,
            FnacDartyOrderImportStatus.Imported,
            order.Id,
            shipmentStatus,
            null);

        order.CustomOrderNumber = _customNumberFormatter.GenerateOrderCustomNumber(order);
        await _orderService.UpdateOrderAsync(order);

        // The sandbox suffix lets notes and logs tell sandbox imports apart.
        var marketplaceName = $"{GetMarketplaceName(account)}{(account.UseSandbox ? " Sandbox" : string.Empty)}";
        // The import note precedes the warning notes added further down.
        await AddOrderNoteAsync(order.Id,
            string.Format(CultureInfo.InvariantCulture,
                FnacDartyDefaults.ImportNoteTemplate,
                marketplaceOrderId,
                marketplaceName,
                info.Fees ?? 0m,
                info.VatRate?.ToString(CultureInfo.InvariantCulture) ?? FnacDartyDefaults.NotAvailable));

        if (shippingMethodCode.HasValue)
        {
            var trackingRequired = FnacDartyDefaults.TrackingRequiredModes.Contains(shippingMethodCode.Value);
            warnings.Add($"Mode de livraison : {GetShippingMethod(account, shippingMethodCode)} (code {shippingMethodCode.Value}){(trackingRequired ? ", suivi requis" : string.Empty)}");
        }

        if (info.ShippingAddress?.FnacShopRef.HasValue == true)
        {
            warnings.Add($"Point de retrait ou shop : {info.ShippingAddress.FnacShopRef.Value}");
        }

        if (info.MaxExpeditionDateUtc.HasValue || info.MaxDeliveryDateUtc.HasValue)
        {
            warnings.Add($"Expédition avant le {info.MaxExpeditionDateUtc?.ToString(FnacDartyDefaults.DateFormat, CultureInfo.InvariantCulture) ?? FnacDartyDefaults.NotAvailable}, livraison avant le {info.MaxDeliveryDateUtc?.ToString(FnacDartyDefaults.DateFormat, CultureInfo.InvariantCulture) ?? FnacDartyDefaults.NotAvailable}");
        }

        // Lines in a fulfilled-by-marketplace state are only documented here; their stock is not
        // adjusted below.
        var fulfilledByFnacDarty = paidLines.Where(line => IsFulfilledByFnacDartyLineState(line.State)).ToList();
        if (fulfilledByFnacDarty.Any())
        {
            warnings.Add("Commandes prélevées par Fnac Darty documentées uniquement, sans ajustement de stock : "
                + string.Join(", ", fulfilledByFnacDarty.Select(line => $"#{line.OrderDetailId} {line.SellerSku}")));
        }

        if (!string.IsNullOrWhiteSpace(info.DeliveryNote))
            warnings.Add($"Note : {info.DeliveryNote.Trim()}");

        if (!string.IsNullOrWhiteSpace(info.AdherentNumber))
            warnings.Add($"Numéro adhérent client : {info.AdherentNumber.Trim()}");

        if (orderCurrency == null)
            warnings.Add("La devise EUR est introuvable, importée avec la devise principale.");

        // This check runs over all marketplace lines, not only the paid ones.
        var missingPostalAddressLines = info.Lines
            .Where(IsWaitingForPostalAddress)
            .ToList();
        if (missingPostalAddressLines.Any())
        {
            warnings.Add("Postal pending sans adresse à l'export v4, BT-782 à compléter côté client : "
                + string.Join(", ", missingPostalAddressLines.Select(line => $"#{line.OrderDetailId} {line.SellerSku} ({line.State})")));
        }

        foreach (var warning in warnings)
            await AddOrderNoteAsync(order.Id, warning);

        // Lines are saved after the order, so each one can be linked to the order item created for
        // it.
        var (orderLines, _) = await SaveOrderLinesAsync(record, info);
        foreach (var item in taxedItems)
        {
            var attributesXml = item.Combination?.AttributesXml;
            // The attribute description is formatted only for a combination that has attributes
            // XML.
            var attributeDescription = string.IsNullOrEmpty(attributesXml)
                ? string.Empty
                : await _productAttributeFormatter.FormatAttributesAsync(item.Product, attributesXml, customer, store, "<br />", true, true, true, true, true);

            var orderItem = new OrderItem
            {
                OrderItemGuid = Guid.NewGuid(),
                OrderId = order.Id,
                ProductId = item.Product.Id,
                UnitPriceInclTax = RoundAmount(item.UnitInclTax),
                UnitPriceExclTax = RoundAmount(item.UnitExclTax),
                PriceInclTax = RoundAmount(item.LineInclTax),
                PriceExclTax = RoundAmount(item.LineExclTax),
                OriginalProductCost = item.Product.ProductCost,
                AttributeDescription = attributeDescription,
                AttributesXml = attributesXml,
                Quantity = item.Line.Quantity,
                DiscountAmountInclTax = 0m,
                DiscountAmountExclTax = 0m,
                DownloadCount = 0,
                IsDownloadActivated = false,
                LicenseDownloadId = 0,
                ItemWeight = item.Product.Weight,
                RentalStartDateUtc = null,
                RentalEndDateUtc = null
            };
            await _orderService.InsertOrderItemAsync(orderItem);

            var recordLine = orderLines.FirstOrDefault(line => line.OrderDetailId == item.Line.OrderDetailId);
            if (recordLine != null)
            {
                recordLine.OrderItemId = orderItem.Id;
                await _fnacDartyOrderService.UpdateLineAsync(recordLine);
            }

            // Stock drops by the ordered quantity, except for lines fulfilled by the marketplace.
            if (!IsFulfilledByFnacDartyLineState(item.Line.State))
                await _productService.AdjustInventoryAsync(item.Product, -item.Line.Quantity, attributesXml ?? string.Empty, $"Commande {marketplaceOrderId}");
        }

        // A failing event listener is logged and not rethrown, because the order and its Imported
        // record are already saved.
        try
        {
            await _eventPublisher.PublishAsync(new OrderPlacedEvent(order));

            // The order was built with the Paid status, so the paid event follows the placed
            // event.
            if (order.PaymentStatus == PaymentStatus.Paid)
                await _eventPublisher.PublishAsync(new OrderPaidEvent(order));
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync($"{FnacDartyDefaults.SystemName} : échec des écouteurs après création de la commande {order.Id} ({exception.Message})", exception);
        }

        // The import is logged with the shop order id and the marketplace order id.
        await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Information,
            $"Commande {marketplaceOrderId} importée : {order.CustomOrderNumber} via {marketplaceName}, {taxedItems.Count} article(s).",
            null, order.Id, 0, marketplaceOrderId);

        return record;
    }
}

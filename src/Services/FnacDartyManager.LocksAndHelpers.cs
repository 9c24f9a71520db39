using System.Collections.Concurrent;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Order = Nop.Core.Domain.Orders.Order;
using Product = Nop.Core.Domain.Catalog.Product;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// Manager responsible for mapping nopCommerce products/orders to Fnac.com DARTY
/// payloads, and persisting incoming Fnac.com orders into nopCommerce.
/// </summary>
public partial class FnacDartyManager
{
    #region Fields

    private static readonly SemaphoreSlim _offerLock = new SemaphoreSlim(1, 1);
    private static readonly SemaphoreSlim _batchResultsLock = new SemaphoreSlim(1, 1);
    private static readonly ConcurrentDictionary<int, DateTime> _lastCataloguePassTimes = new ConcurrentDictionary<int, DateTime>();
    private static readonly SemaphoreSlim _orderImportLock = new SemaphoreSlim(1, 1);
    private static readonly SemaphoreSlim _priceStockLock = new SemaphoreSlim(1, 1);
    private static readonly ConcurrentDictionary<int, DateTime> _secondTimestamps = new ConcurrentDictionary<int, DateTime>();
    private static readonly ConcurrentDictionary<int, int> _counters = new ConcurrentDictionary<int, int>();
    private static readonly SemaphoreSlim _shipmentLock = new SemaphoreSlim(1, 1);

    #endregion

    #region Offer keys

    /// <summary>
    /// Builds the key of a Fnac.com merchant offer from its product and combination.
    /// </summary>
    /// <param name="offer">Mapping row</param>
    /// <returns>Offer key</returns>
    internal static string BuildOfferKey(FnacDartyOffer offer)
    {
        int id = offer.ProductId;
        string combinationSuffix;
        if (offer.CombinationId <= 0)
        {
            combinationSuffix = "";
        }
        else
        {
            combinationSuffix = $"-{offer.CombinationId}";
        }
        return $"{id}{combinationSuffix}";
    }
    #endregion
    #region Address wipe

    /// <summary>
    /// Wipes the buyer's personal data from a nopCommerce address, replacing the
    /// name and street with a removal marker.
    /// </summary>
    /// <param name="addressId">Address identifier, possibly null.</param>
    private async Task WipeAddressAsync(int? addressId)
    {
        Address address = addressId > 0 ? await _addressService.GetAddressByIdAsync(addressId.Value) : null;
        if (address != null)
        {
            address.FirstName = FnacDartyDefaults.PiiRemovedText;
            address.LastName = FnacDartyDefaults.PiiRemovedText;
            address.Address1 = FnacDartyDefaults.PiiRemovedText;
            address.Address2 = null;
            address.Company = null;
            address.PhoneNumber = null;
            address.FaxNumber = null;
            await _addressService.UpdateAddressAsync(address);
        }
    }
    #endregion
}

/*
 * Turns catalogue products and Fnac Darty account settings into offer data, and defines
 * FnacDartyRunResult, a set of counters for one run. Static helpers do the pure work: normalising
 * EANs, comparing identifiers, building update and delete payloads, and hashing an offer. Instance
 * methods add the work that needs services: EUR currency lookup, attribute price adjustments,
 * currency conversion and stock totals. A caller typically gets the EUR currency once, then for
 * each product or combination gets the reference, EAN, price and stock, and passes them to
 * BuildOffer. ComputeDataHash reuses BuildOffer without price and quantity, so only offer data
 * other than price and stock affects the hash.
 */
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Messages;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Catalog;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// Represents run result
/// </summary>
public class FnacDartyRunResult
{
    #region Properties

    public bool IsBusy { get; set; }

    public int Processed { get; set; }

    public int Succeeded { get; set; }

    public int Failed { get; set; }

    public int Skipped { get; set; }

    /// <summary>
    /// Getter-only, so callers add messages to this list rather than replacing it.
    /// </summary>
    public IList<string> Errors { get; } = new List<string>();

    #endregion
}

/// <summary>
/// Represents service responsible for building Fnac Darty offers
/// </summary>
public class FnacDartyOfferBuilder
{
    #region Fields

    protected readonly ICurrencyService _currencyService;
    protected readonly IProductAttributeParser _productAttributeParser;
    protected readonly IProductService _productService;

    #endregion

    #region Ctor

    public FnacDartyOfferBuilder(
        ICurrencyService currencyService,
        IProductAttributeParser productAttributeParser,
        IProductService productService)
    {
        _currencyService = currencyService;
        _productAttributeParser = productAttributeParser;
        _productService = productService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets product key value
    /// </summary>
    /// <param name="productKey">Product key</param>
    /// <param name="product">Product</param>
    /// <returns>Key value</returns>
    protected static string GetProductKeyValue(ProductKey productKey, Product product)
    {
        // The default arm covers ProductKey.Sku and any other value, so an unknown key falls back
        // to the SKU.
        var value = productKey switch
        {
            ProductKey.Id => product.Id.ToString(CultureInfo.InvariantCulture),
            ProductKey.Gtin => product.Gtin,
            ProductKey.ManufacturerPartNumber => product.ManufacturerPartNumber,
            _ => product.Sku
        };

        // A null field becomes an empty string, and an empty result means the product has no
        // usable key.
        return value?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Gets combination key value
    /// </summary>
    /// <param name="productKey">Product key</param>
    /// <param name="combination">Combination</param>
    /// <returns>Key value</returns>
    protected static string GetCombinationKeyValue(ProductKey productKey, ProductAttributeCombination combination)
    {
        // ProductKey.Id has no combination counterpart and yields an empty string, which makes
        // GetReference fall back to the product key plus the combination id.
        var value = productKey switch
        {
            ProductKey.Gtin => combination.Gtin,
            ProductKey.ManufacturerPartNumber => combination.ManufacturerPartNumber,
            ProductKey.Sku => combination.Sku,
            _ => null
        };

        return value?.Trim() ?? string.Empty;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Normalizes EAN to the 13 digit format
    /// </summary>
    /// <param name="gtin">GTIN</param>
    /// <returns>Normalized EAN or null</returns>
    public static string NormalizeEan(string gtin)
    {
        if (string.IsNullOrWhiteSpace(gtin))
            return null;

        // Whitespace and hyphens are dropped before validation. For example, "1234-5678" becomes
        // "12345678".
        var digits = new string(gtin.Where(character => !char.IsWhiteSpace(character) && character != '-').ToArray());

        // IsAsciiDigit rejects letters and non-ASCII digits, so such input gives null rather than
        // a partial EAN.
        if (digits.Length == 0 || !digits.All(char.IsAsciiDigit))
            return null;

        // 8-digit and 12-digit codes are left-padded with zeros, so "12345678" becomes
        // "0000012345678". Any other length, such as 14, gives null.
        return digits.Length switch
        {
            8 or 12 => digits.PadLeft(13, '0'),
            13 => digits,
            _ => null
        };
    }

    /// <summary>
    /// Gets whether identifiers refer to the same product
    /// </summary>
    /// <param name="first">First identifier</param>
    /// <param name="second">Second identifier</param>
    /// <returns>Result</returns>
    public static bool IsSameIdentifier(string first, string second)
    {
        if (string.IsNullOrWhiteSpace(first) || string.IsNullOrWhiteSpace(second))
            return false;

        // Leading zeros and case are ignored: "0012345678905" matches "12345678905". Two all-zero
        // values both trim to an empty string and compare equal.
        return string.Equals(first.Trim().TrimStart('0'), second.Trim().TrimStart('0'), StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Gets identifier aliases used by Fnac Darty for external products
    /// </summary>
    /// <param name="ean">Normalized EAN</param>
    /// <returns>Identifiers</returns>
    public static IList<string> GetGtinCandidates(string ean)
    {
        var result = new List<string>();

        if (string.IsNullOrWhiteSpace(ean))
            return result;

        ean = ean.Trim();
        result.Add(ean);

        // A 13-digit code with a leading zero also gets its 12-digit form, so "0012345678905" adds
        // "012345678905".
        if (ean.Length == 13 && ean.StartsWith('0'))
            result.Add(ean[1..]);

        // Here the first five characters are dropped, leaving eight. The two rules cannot both
        // apply, because this prefix does not start with '0', so the list holds at most two
        // entries.
        if (ean.Length == 13 && ean.StartsWith("3600000", StringComparison.InvariantCulture))
            result.Add(ean[5..]);

        return result;
    }

    /// <summary>
    /// Gets offer description
    /// </summary>
    /// <param name="account">Account</param>
    /// <returns>Description</returns>
    public static string GetDescription(FnacDartyAccount account)
    {
        // Blank text gives null, so the payload carries no description. Other text is trimmed,
        // then cut to the maximum description length.
        return account.OfferDescription switch
        {
            { } description when !string.IsNullOrWhiteSpace(description) => CommonHelper.EnsureMaximumLength(description.Trim(), FnacDartyDefaults.MaxDescriptionLength),
            _ => null
        };
    }

    /// <summary>
    /// Builds an offer update payload
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="offer">Offer</param>
    /// <param name="price">Price</param>
    /// <param name="quantity">Quantity</param>
    /// <returns>Offer update</returns>
    public static OfferUpdate BuildOffer(FnacDartyAccount account, FnacDartyOffer offer, decimal? price, int? quantity)
    {
        // A null EAN counts as linked (?? true), so the EAN is omitted both for null and for
        // values with the linked prefix.
        var linkedToEan = offer.Ean?.StartsWith(FnacDartyDefaults.LinkedEanPrefix, StringComparison.InvariantCultureIgnoreCase) ?? true;

        // A null quantity stays null, and any other quantity is clamped to 0 through MaxQuantity,
        // so -3 is sent as 0. A product state that is not a key of ProductStates is replaced by
        // the "new" state. A blank logistic type is sent as null.
        return new OfferUpdate
        {
            Ean = linkedToEan ? null : offer.Ean,
            SellerSku = offer.Reference,
            Price = price,
            Quantity = quantity is null ? null : Math.Clamp(quantity.Value, 0, FnacDartyDefaults.MaxQuantity),
            ProductState = FnacDartyDefaults.ProductStates.ContainsKey(account.ProductState) ? account.ProductState : FnacDartyDefaults.ProductStateNew,
            Description = GetDescription(account),
            LogisticTypeId = string.IsNullOrWhiteSpace(account.LogisticTypeId) ? null : account.LogisticTypeId.Trim(),
            TimeToShip = account.TimeToShip
        };
    }

    /// <summary>
    /// Builds an offer deletion payload
    /// </summary>
    /// <param name="offer">Offer</param>
    /// <returns>Offer update</returns>
    public static OfferUpdate BuildDeleteOffer(FnacDartyOffer offer)
    {
        // Only the seller reference and the delete treatment are set, so the offer to remove is
        // identified by its reference alone.
        return new OfferUpdate
        {
            SellerSku = offer.Reference,
            Treatment = FnacDartyDefaults.TreatmentDelete
        };
    }

    /// <summary>
    /// Computes offer data hash
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="offer">Offer</param>
    /// <returns>Hash</returns>
    public static string ComputeDataHash(FnacDartyAccount account, FnacDartyOffer offer)
    {
        // Price and quantity are passed as null, so stock or price changes leave the hash
        // unchanged. Changes to the EAN, reference, product state, description, logistic type or
        // time to ship change it. Unformatted XML gives the same text for the same data.
        var payload = BuildOffer(account, offer, null, null).ToXml().ToString(SaveOptions.DisableFormatting);

        // Produces 64 upper-case hex characters from the SHA-256 of the UTF-8 payload.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(payload)));
    }

    /// <summary>
    /// Gets EAN
    /// </summary>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination</param>
    /// <returns>EAN</returns>
    public virtual string GetEan(Product product, ProductAttributeCombination combination)
    {
        // A combination uses only its own GTIN, with no fallback to the product's. A null product
        // gives null.
        return combination is null
            ? NormalizeEan(product?.Gtin)
            : NormalizeEan(combination.Gtin);
    }

    /// <summary>
    /// Gets product key
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="product">Product</param>
    /// <returns>Key value</returns>
    public virtual string GetProductKey(FnacDartyAccount account, Product product)
    {
        return GetProductKeyValue(account.ProductKey, product);
    }

    /// <summary>
    /// Gets seller reference
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination</param>
    /// <returns>Reference</returns>
    public virtual string GetReference(FnacDartyAccount account, Product product, ProductAttributeCombination combination = null)
    {
        // With prefix "FD-" and SKU "ABC": a product gives "FD-ABC". A combination with SKU
        // "ABC-RED" gives "FD-ABC-RED". A combination id 42 without its own SKU gives
        // "FD-ABC-v42". With no key at all the result is an empty string.
        var baseReference = account.ReferencePrefix?.Trim() ?? string.Empty;
        var reference = combination is null
            ? GetProductKeyValue(account.ProductKey, product) switch
            {
                { Length: > 0 } key => baseReference + key,
                _ => string.Empty
            }
            : GetCombinationKeyValue(account.ProductKey, combination) switch
            {
                { Length: > 0 } key => baseReference + key,
                _ => GetProductKeyValue(account.ProductKey, product) switch
                {
                    { Length: > 0 } productKey => $"{baseReference}{productKey}-v{combination.Id}",
                    _ => string.Empty
                }
            };

        // The length limit is applied to the whole reference after the prefix and suffix are
        // added.
        return CommonHelper.EnsureMaximumLength(reference, FnacDartyDefaults.MaxReferenceLength);
    }

    /// <summary>
    /// Gets EUR currency
    /// </summary>
    /// <returns>Task with the EUR currency</returns>
    public virtual async Task<Currency> GetEurCurrencyAsync()
    {
        // The result can be null when the currency is missing, and GetPriceAsync reports that case
        // as an error.
        return await _currencyService.GetCurrencyByCodeAsync(FnacDartyDefaults.CurrencyCode);
    }

    /// <summary>
    /// Gets whether a product is available on its dates
    /// </summary>
    /// <param name="product">Product</param>
    /// <returns>Result</returns>
    public virtual bool IsAvailable(Product product)
    {
        // Deleted, unpublished, or buy-button-disabled products are unavailable, and so is a null
        // product.
        if (product is null || product.Deleted || !product.Published || product.DisableBuyButton)
            return false;

        var now = DateTime.UtcNow;

        // A start date still in the future makes the product unavailable. The end date below is
        // inclusive.
        if (product.AvailableStartDateTimeUtc.HasValue && product.AvailableStartDateTimeUtc.Value > now)
            return false;

        return product.AvailableEndDateTimeUtc is null || product.AvailableEndDateTimeUtc.Value >= now;
    }

    /// <summary>
    /// Gets price in EUR
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="eurCurrency">EUR currency</param>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination</param>
    /// <returns>Task with the price and the error message if not allowed</returns>
    public virtual async Task<(decimal? Price, string Error)> GetPriceAsync(FnacDartyAccount account, Currency eurCurrency, Product product, ProductAttributeCombination combination)
    {
        if (eurCurrency is null)
            return (null, "EUR currency is not configured in nopCommerce");

        if (product is null)
            return (null, "The product is not available");

        var price = product.Price;

        if (combination is not null)
        {
            // An overridden price replaces the product price and skips the attribute adjustments
            // entirely.
            if (combination.OverriddenPrice.HasValue)
            {
                price = combination.OverriddenPrice.Value;
            }
            else if (!string.IsNullOrEmpty(combination.AttributesXml))
            {
                var attributeValues = await _productAttributeParser.ParseProductAttributeValuesAsync(combination.AttributesXml);

                // Percentage adjustments are taken from the base product price, not the running
                // total. For example, price 20 with +10% and +1.50 gives 20 + 2 + 1.50 = 23.50.
                foreach (var attributeValue in attributeValues)
                    price += attributeValue.PriceAdjustmentUsePercentage
                        ? product.Price * attributeValue.PriceAdjustment / 100
                        : attributeValue.PriceAdjustment;
            }
        }

        // A markup of 10 multiplies the price by 1.10, so 23.50 becomes 25.85 before conversion.
        price *= decimal.One + account.PriceMarkupPercent / 100;
        price = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(price, eurCurrency);
        // Rounds to cents with midpoints away from zero after conversion, so 10.125 becomes 10.13.
        price = Math.Round(price, 2, MidpointRounding.AwayFromZero);

        // Out-of-range prices give a null price plus a message formatted with the invariant
        // culture. The message includes the rounded price and both limits.
        return price < FnacDartyDefaults.MinPrice || price > FnacDartyDefaults.MaxPrice
            ? (null, string.Format(CultureInfo.InvariantCulture, "Price {0:N2} EUR is outside the Fnac Darty allowed range ({1}-{2})", price, FnacDartyDefaults.MinPrice, FnacDartyDefaults.MaxPrice))
            : (price, null);
    }

    /// <summary>
    /// Gets stock to send
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination</param>
    /// <param name="isCombinationRow">Whether the offer is a dedicated combination row</param>
    /// <returns>Task with the quantity</returns>
    public virtual async Task<int> GetStockAsync(FnacDartyAccount account, Product product, ProductAttributeCombination combination, bool isCombinationRow)
    {
        // A combination row without its combination sends 0 rather than the product's stock.
        if (!IsAvailable(product) || (isCombinationRow && combination is null))
            return 0;

        // Stock tracked by attributes reads only the combination's quantity, and is 0 without one.
        // Untracked stock uses the account's default stock.
        var quantity = product.ManageInventoryMethod switch
        {
            ManageInventoryMethod.ManageStock => await _productService.GetTotalStockQuantityAsync(product),
            ManageInventoryMethod.ManageStockByAttributes => combination?.StockQuantity ?? 0,
            _ => account.DefaultStock
        };

        // A negative reserve is treated as 0, so it never adds stock.
        quantity -= Math.Max(0, account.StockReserve);

        // A MaxStock of 0 or less means no cap.
        if (account.MaxStock > 0)
            quantity = Math.Min(quantity, account.MaxStock);

        // Stock 10, reserve 3 and MaxStock 5 give 7, then 5. A result below zero is sent as 0.
        return Math.Clamp(quantity, 0, FnacDartyDefaults.MaxQuantity);
    }

    /// <summary>
    /// Gets the raw stock quantity
    /// </summary>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination</param>
    /// <returns>Task with the stock</returns>
    public virtual async Task<int?> GetAvailableStockAsync(Product product, ProductAttributeCombination combination)
    {
        // Unlike GetStockAsync, this applies no reserve, cap or availability check, and returns
        // null when stock is not tracked.
        return product.ManageInventoryMethod switch
        {
            ManageInventoryMethod.ManageStock => await _productService.GetTotalStockQuantityAsync(product),
            ManageInventoryMethod.ManageStockByAttributes => combination?.StockQuantity,
            _ => null
        };
    }

    #endregion
}

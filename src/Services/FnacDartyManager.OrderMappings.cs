/*
 * Maps order-line data to shop entities: the order language, and the product and attribute
 * combination for each line. Product lookup tries the offer mapping, then the seller reference,
 * then a product created earlier for the Fnac id. Each candidate must be a non-deleted simple
 * product. When none is found, the account's UnknownProductBehaviour picks the outcome: one shared
 * virtual product, skipping the order, or a new unpublished product per item.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    /// <summary>
    /// Resolves the language used to create an imported order.
    /// </summary>
    protected virtual async Task<Language> GetOrderLanguageAsync(int storeId, string? culture)
    {
        // Languages of the store are preferred; if the store has none, every language is used, and
        // having none at all throws.
        var languages = await _languageService.GetAllLanguagesAsync(false, storeId);
        if (!languages.Any())
            languages = await _languageService.GetAllLanguagesAsync();
        if (!languages.Any())
            throw new NopException("No language exists.");

        if (string.IsNullOrWhiteSpace(culture))
            return languages.First();

        // Underscores become hyphens, so "fr_BE" becomes code "fr-BE" with prefix "fr".
        var code = culture.Trim().Replace('_', '-');
        var prefix = code.Split('-')[0];
        // Only languages whose culture equals the prefix or starts with the prefix and a hyphen
        // are kept.
        var matching = languages
            .Where(language => !string.IsNullOrEmpty(language.LanguageCulture) &&
                (language.LanguageCulture.Equals(prefix, StringComparison.InvariantCultureIgnoreCase) ||
                 language.LanguageCulture.StartsWith(prefix + "-", StringComparison.InvariantCultureIgnoreCase))).ToList();

        // Priority is an exact match, then prefix doubled in upper case, then any kept language,
        // then the first language. For "fr_BE" with fr-FR and en-US installed, fr-BE is absent, so
        // fr-FR is chosen through "fr-FR".
        return matching.FirstOrDefault(language =>
            language.LanguageCulture.Equals(code, StringComparison.InvariantCultureIgnoreCase))
            ?? matching.FirstOrDefault(language =>
                   language.LanguageCulture.Equals(prefix + "-" + prefix.ToUpperInvariant(), StringComparison.InvariantCultureIgnoreCase))
            ?? matching.FirstOrDefault()
            ?? languages.First();
    }

    /// <summary>
    /// Only simple, non-deleted products may be used; a null, deleted or grouped product counts as
    /// not found.
    /// </summary>
    protected static bool IsValidOrderProduct(Product? product)
    {
        return product is not null && !product.Deleted && product.ProductType == ProductType.SimpleProduct;
    }

    /// <summary>
    /// Resolves the product in nop from the offers mapping, then from the seller reference; returns no product when nothing matches.
    /// </summary>
    protected virtual async Task<(Product? Product, ProductAttributeCombination? Combination)> FindKnownOrderLineProductAsync(
        FnacDartyAccount account, OrderLineInfo line)
    {
        // A missing seller SKU becomes an empty reference rather than null.
        var reference = line.SellerSku?.Trim() ?? string.Empty;
        var offer = await _offerService.GetOfferByReferenceAsync(account.Id, reference);
        // An offer that IsSkippedProductMarker flags does not supply a product, so lookup
        // continues with the reference search.
        if (offer is not null && !IsSkippedProductMarker(offer))
        {
            var offerProduct = await _productService.GetProductByIdAsync(offer.ProductId);
            if (IsValidOrderProduct(offerProduct))
            {
                // A combination is loaded only for a positive CombinationId; otherwise the line
                // uses the bare product.
                var offerCombination = offer.CombinationId > 0
                    ? await _productAttributeService.GetProductAttributeCombinationByIdAsync(offer.CombinationId)
                    : null;
                // A mapped product that fails IsValidOrderProduct is ignored, and the reference
                // search below still runs.
                return (offerProduct, offerCombination);
            }
        }

        var (referenceProduct, combination) = await FindProductByReferenceAsync(account, reference, false);
        if (IsValidOrderProduct(referenceProduct))
            return (referenceProduct, combination);

        // This finds a product created for the same Fnac id on an earlier import, so repeated
        // orders reuse it instead of creating another.
        if (!string.IsNullOrWhiteSpace(line.ProductFnacId))
        {
            var product = await _productService.GetProductBySkuAsync(FnacDartyDefaults.UnknownProductSkuPrefix + line.ProductFnacId.Trim());
            if (IsValidOrderProduct(product))
                return (product, null);
        }

        return (null, null);
    }

    /// <summary>
    /// Resolves the product of an order line: from the offers mapping, from the seller reference, or from the FnacDarty id;
    /// creates a virtual or unpublished product when the behaviour for unknown products requests it.
    /// </summary>
    protected virtual async Task<(Product? Product, ProductAttributeCombination? Combination)> FindOrderLineProductAsync(
        FnacDartyAccount account, OrderLineInfo line)
    {
        var (knownProduct, combination) = await FindKnownOrderLineProductAsync(account, line);
        if (knownProduct is not null)
            return (knownProduct, combination);

        // Only the two listed behaviours return here; any other value falls through to create a
        // dedicated product for the item.
        switch (account.UnknownProductBehaviour)
        {
            case UnknownProductBehaviour.UseOneVirtualProduct:
                // The shared virtual product is found by its fixed SKU and created with price 0 if
                // it is missing or no longer valid.
                var virtualProduct = await _productService.GetProductBySkuAsync(FnacDartyDefaults.VirtualProductSku);
                if (IsValidOrderProduct(virtualProduct))
                    return (virtualProduct, null);

                virtualProduct = CreateUnpublishedProduct(FnacDartyDefaults.VirtualProductSku, FnacDartyDefaults.VirtualProductName, 0);
                await _productService.InsertProductAsync(virtualProduct);

                return (virtualProduct, null);

            // A pair of nulls tells the caller there is no product, so it can skip the order.
            case UnknownProductBehaviour.SkipOrder:
                return (null, null);
        }

        // The Fnac id is preferred for the SKU because the lookup above searches by it; the seller
        // SKU is used only when the id is blank.
        var sku = string.IsNullOrWhiteSpace(line.ProductFnacId) ? line.SellerSku?.Trim() : line.ProductFnacId.Trim();
        // Without a product name the name is derived from the SKU, for example "Fnac Darty 123",
        // or just "Fnac Darty" when both identifiers are blank.
        var name = string.IsNullOrWhiteSpace(line.ProductName)
            ? ("Fnac Darty " + sku).Trim()
            : line.ProductName!.Trim();

        // The new product takes the line price and the unknown-product prefix on its SKU.
        var product = CreateUnpublishedProduct(FnacDartyDefaults.UnknownProductSkuPrefix + sku, name, line.Price);
        await _productService.InsertProductAsync(product);

        await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Debug,
            $"Virtual product created for SKU {line.SellerSku} / Fnac id {line.ProductFnacId}, the product {name}.",
            productId: product.Id, ean: line.SellerSku);

        return (product, null);
    }

    /// <summary>
    /// Creates an unpublished virtual product used for order lines of unknown products.
    /// </summary>
    protected static Product CreateUnpublishedProduct(string sku, string name, decimal price)
    {
        var utcNow = DateTime.UtcNow;

        // The product is unpublished and does not manage stock, so it stays hidden from the
        // storefront and orders never touch inventory; SKU and name are cut to 400 characters.
        return new Product
        {
            ProductType = ProductType.SimpleProduct,
            VisibleIndividually = true,
            Sku = CommonHelper.EnsureMaximumLength(sku, 400),
            Name = CommonHelper.EnsureMaximumLength(name, 400),
            Published = false,
            Price = price,
            OrderMinimumQuantity = 1,
            OrderMaximumQuantity = 10000,
            LowStockActivity = LowStockActivity.Nothing,
            ManageInventoryMethod = ManageInventoryMethod.DontManageStock,
            IsShipEnabled = true,
            CreatedOnUtc = utcNow,
            UpdatedOnUtc = utcNow
        };
    }
}

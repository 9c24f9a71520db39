/*
 * Maps a key received from the marketplace back to a nopCommerce product and, where it names one,
 * an attribute combination. The lookup field follows the account's ProductKey: GTIN, manufacturer
 * part number, product id, or SKU for any other value. For the GTIN, MPN and SKU keys, products
 * are searched before combinations, and a combination match returns its parent product. A key that
 * matches nothing gives (null, null).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    #region Order mapping

    /// <summary>
    /// Resolves the nop product and (optional) variant targeted by an offer.
    /// Matching depends on the account's product key: GTIN, manufacturer part
    /// number, product id, or the SKU by default. Products are tried first,
    /// then attribute combinations.
    /// </summary>
    private async Task<(Product Product, ProductAttributeCombination Variant)> ResolveOfferTargetAsync(
        string key, FnacDartyAccount account)
    {
        // Gtin, ManufacturerPartNumber and Id are handled in the switch, and every other
        // ProductKey value falls through to the SKU lookup.
        switch (account.ProductKey)
        {
            case ProductKey.Gtin:
            {
                // Try the normalized EAN's candidates plus the raw key.
                var canonical = FnacDartyOfferBuilder.NormalizeEan(key);
                // If normalization fails, only the raw key is tried. The raw key is always
                // appended, and Distinct removes the repeats.
                var candidates = (canonical != null
                        ? FnacDartyOfferBuilder.GetGtinCandidates(canonical)
                        : new List<string>(1) { key })
                    .Append(key)
                    .Distinct()
                    .ToArray();

                // Deleted products are excluded, and when several products share a candidate GTIN
                // the lowest id wins.
                var product = await _productRepository.Table
                    .Where(p => !p.Deleted && candidates.Contains(p.Gtin))
                    .OrderBy(p => p.Id)
                    .FirstOrDefaultAsync();

                if (product != null)
                    return (product, null);

                // Combinations are matched on the same candidates, lowest id first, without the
                // deleted filter applied to products.
                var gtinVariant = await _productAttributeCombinationRepository.Table
                    .Where(c => candidates.Contains(c.Gtin))
                    .OrderBy(c => c.Id)
                    .FirstOrDefaultAsync();
                if (gtinVariant == null)
                    return (null, null);

                var gtinParent = await _productService.GetProductByIdAsync(gtinVariant.ProductId);
                return (gtinParent, gtinVariant);
            }
            case ProductKey.ManufacturerPartNumber:
            {
                // Exact match on the product's MPN first, then on an attribute combination's.
                var mpnProduct = await _productRepository.Table
                    .Where(p => !p.Deleted && p.ManufacturerPartNumber == key)
                    .OrderBy(p => p.Id)
                    .FirstOrDefaultAsync();
                if (mpnProduct != null)
                    return (mpnProduct, null);

                var mpnVariant = await _productAttributeCombinationRepository.Table
                    .Where(c => c.ManufacturerPartNumber == key)
                    .OrderBy(c => c.Id)
                    .FirstOrDefaultAsync();
                if (mpnVariant == null)
                    return (null, null);

                var mpnParent = await _productService.GetProductByIdAsync(mpnVariant.ProductId);
                return (mpnParent, mpnVariant);
            }
            case ProductKey.Id:
            {
                // The key must parse as an invariant-culture integer. Any other text gives (null,
                // null), and combinations are never searched for this key type.
                if (int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture,
                        out var productId))
                {
                    var product = await _productService.GetProductByIdAsync(productId);
                    return (product, null);
                }

                return (null, null);
            }
        }

        // Default: the product's own SKU, then any attribute combination's.
        var skuProduct = await _productService.GetProductBySkuAsync(key);
        if (skuProduct != null)
            return (skuProduct, null);

        var variant = await _productAttributeService.GetProductAttributeCombinationBySkuAsync(key);
        if (variant == null)
            return (null, null);

        var parent = await _productService.GetProductByIdAsync(variant.ProductId);
        return (parent, variant);
    }
    #endregion
}

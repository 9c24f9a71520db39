/*
 * Batch-loads the products and attribute combinations that a list of offers refers to, returning
 * each set keyed by id for per-offer lookup without further queries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    private async Task<(Dictionary<int, Product> products, Dictionary<int, ProductAttributeCombination> combinations)>
        LoadReferencedEntitiesAsync(IList<FnacDartyOffer> offers)
    {
        var productIds = offers.Select(offer => offer.ProductId).Distinct().ToArray();
        var products = (await _productService.GetProductsByIdsAsync(productIds))
            .ToDictionary(product => product.Id);

        // Offers with a combination id of zero or less are skipped, so they add only their
        // product.
        var combinationIds = offers
            .Where(offer => offer.CombinationId > 0)
            .Select(offer => offer.CombinationId)
            .Distinct()
            .ToArray();

        // When no offer names a combination, the repository is not queried and an empty dictionary
        // is returned.
        var combinations = combinationIds.Any()
            ? (await _productAttributeCombinationRepository.Table
                    .Where(combination => combinationIds.Contains(combination.Id))
                    .ToListAsync())
                .ToDictionary(combination => combination.Id)
            : new Dictionary<int, ProductAttributeCombination>();

        return (products, combinations);
    }
}

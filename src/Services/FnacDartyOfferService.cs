using System.Linq.Expressions;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// CRUD and search for the plugin-owned FnacDartyOffer table.
/// </summary>
public class FnacDartyOfferService
{
    #region Fields

    protected readonly IRepository<FnacDartyOffer> _offerRepository;
    protected readonly IRepository<Product> _productRepository;
    protected readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    protected readonly IRepository<ProductCategory> _productCategoryRepository;
    protected readonly IStoreMappingService _storeMappingService;

    #endregion

    #region Ctor

    public FnacDartyOfferService(IRepository<FnacDartyOffer> offerRepository,
        IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductCategory> productCategoryRepository,
        IStoreMappingService storeMappingService)
    {
        _offerRepository = offerRepository;
        _productRepository = productRepository;
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _productCategoryRepository = productCategoryRepository;
        _storeMappingService = storeMappingService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets an offer by identifier.
    /// </summary>
    public virtual async Task<FnacDartyOffer> GetOfferByIdAsync(int id)
    {
        return id > 0 ? await _offerRepository.GetByIdAsync(id) : null;
    }

    /// <summary>
    /// Gets offers by identifiers.
    /// </summary>
    public virtual async Task<IList<FnacDartyOffer>> GetOffersByIdsAsync(IList<int> ids)
    {
        if (ids is not { Count: > 0 })
            return [];

        var distinctIds = ids.Distinct().ToArray();
        return await _offerRepository.Table
            .Where(offer => distinctIds.Contains(offer.Id))
            .ToListAsync();
    }

    /// <summary>
    /// Gets the offer for the given combination within a Fnac account, or null if none.
    /// </summary>
    public virtual async Task<FnacDartyOffer> GetOfferAsync(int accountId, int productId, int combinationId)
    {
        return await _offerRepository.Table
            .FirstOrDefaultAsync(offer => offer.AccountId == accountId && offer.ProductId == productId
                && offer.CombinationId == combinationId);
    }

    /// <summary>
    /// Gets the offer imported under the given Fnac EAN (catalogue reference), or null if none.
    /// </summary>
    public virtual async Task<FnacDartyOffer> GetOfferByEanAsync(int accountId, string ean)
    {
        return string.IsNullOrWhiteSpace(ean) ? null
            : await _offerRepository.Table
                .FirstOrDefaultAsync(offer => offer.AccountId == accountId && offer.Ean == ean.Trim());
    }

    /// <summary>
    /// Gets the offer imported under the given Fnac <c>ref_vendeur</c> (sub_ref_1), or null if none.
    /// </summary>
    public virtual async Task<FnacDartyOffer> GetOfferByReferenceAsync(int accountId, string reference)
    {
        return string.IsNullOrWhiteSpace(reference) ? null
            : await _offerRepository.Table
                .FirstOrDefaultAsync(offer => offer.AccountId == accountId && offer.Reference == reference.Trim());
    }

    /// <summary>
    /// Gets the offers imported under any of the given Fnac <c>ref_vendeur</c> (sub_ref_1) references.
    /// </summary>
    public virtual async Task<IList<FnacDartyOffer>> GetOffersByReferencesAsync(int accountId,
        IList<string> references)
    {
        var values = references?
            .Where(reference => !string.IsNullOrWhiteSpace(reference))
            .Select(reference => reference.Trim())
            .Distinct()
            .ToArray() ?? [];
        if (values.Length == 0)
            return [];

        var result = new List<FnacDartyOffer>();
        foreach (var chunk in values.Chunk(500))
        {
            var offers = await _offerRepository.Table
                .Where(offer => offer.AccountId == accountId && chunk.Contains(offer.Reference))
                .ToListAsync();
            result.AddRange(offers);
        }

        return result;
    }

    /// <summary>
    /// Gets the offers imported under any of the given Fnac <c>ean</c> (catalogue reference) values.
    /// </summary>
    public virtual async Task<IList<FnacDartyOffer>> GetOffersByEansAsync(int accountId, IList<string> eans)
    {
        var values = eans?
            .Where(ean => !string.IsNullOrWhiteSpace(ean))
            .Select(ean => ean.Trim())
            .Distinct()
            .ToArray() ?? [];
        return values.Length == 0 ? []
            : await _offerRepository.Table
                .Where(offer => offer.AccountId == accountId && values.Contains(offer.Ean))
                .ToListAsync();
    }

    /// <summary>
    /// Gets a product's offers, limited to an account when an account identifier is supplied.
    /// </summary>
    public virtual async Task<IList<FnacDartyOffer>> GetOffersByProductAsync(int productId, int accountId = 0)
    {
        var query = _offerRepository.Table.Where(offer => offer.ProductId == productId);
        if (accountId > 0)
            query = query.Where(offer => offer.AccountId == accountId);

        return await query.OrderBy(offer => offer.AccountId).ThenBy(offer => offer.CombinationId).ToListAsync();
    }

    /// <summary>
    /// Inserts an offer.
    /// </summary>
    public virtual async Task InsertOfferAsync(FnacDartyOffer offer)
    {
        await _offerRepository.InsertAsync(offer);
    }

    /// <summary>
    /// Updates an offer (and stamps its update date).
    /// </summary>
    public virtual async Task UpdateOfferAsync(FnacDartyOffer offer)
    {
        offer.UpdatedOnUtc = DateTime.UtcNow;
        await _offerRepository.UpdateAsync(offer);
    }

    /// <summary>
    /// Deletes an offer.
    /// </summary>
    public virtual async Task DeleteOfferAsync(FnacDartyOffer offer)
    {
        await _offerRepository.DeleteAsync(offer);
    }

    /// <summary>
    /// Searches offers, optionally filtered by status, free text, and the mapped product's category, with
    /// paging. The category filter joins the mapped product's categories, so an offer
    /// whose product sits in the selected category matches even if the offer itself does not carry it.
    /// </summary>
    public virtual async Task<IPagedList<FnacDartyOffer>> SearchOffersAsync(int accountId,
        int? statusId = null, string searchText = null, int? categoryId = null,
        int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _offerRepository.Table.Where(offer => offer.AccountId == accountId);
        if (statusId.HasValue)
            query = query.Where(offer => offer.StatusId == statusId.Value);

        if (categoryId.HasValue)
        {
            var productCategories = _productCategoryRepository.Table
                .Where(item => item.CategoryId == categoryId.Value);
            query = query.Where(offer => productCategories.Any(item => item.ProductId == offer.ProductId));
        }

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var text = searchText.Trim();
            var products = _productRepository.Table.Where(product => product.Name.Contains(text));
            query = query.Where(offer => offer.Ean.Contains(text) || offer.Reference.Contains(text)
                || offer.OfferFnacId.Contains(text) || products.Any(product => product.Id == offer.ProductId));
        }

        return await query.OrderBy(offer => offer.ProductId).ThenBy(offer => offer.CombinationId)
            .ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Gets pending offers due for upload.
    /// </summary>
    public virtual async Task<IList<FnacDartyOffer>> GetOffersToUploadAsync(int accountId, DateTime utcNow, int maxCount)
    {
        return await _offerRepository.Table
            .Where(offer => offer.AccountId == accountId && offer.BatchId == null
                && (offer.StatusId == (int)FnacDartyOfferStatus.Pending || (offer.StatusId == (int)FnacDartyOfferStatus.Error && (offer.NextAttemptOnUtc == null
                    || offer.NextAttemptOnUtc <= utcNow))))
            .OrderBy(offer => offer.Id)
            .Take(maxCount)
            .ToListAsync();
    }

    /// <summary>
    /// Gets active offers whose product changed after the offer was submitted, or that were never submitted.
    /// </summary>
    public virtual async Task<IList<FnacDartyOffer>> GetChangedOffersAsync(int accountId, int maxCount)
    {
        return await _offerRepository.Table
            .Join(_productRepository.Table, offer => offer.ProductId, product => product.Id,
                (offer, product) => new { offer, product })
            .Where(item => item.offer.AccountId == accountId && item.offer.BatchId == null
                && item.offer.StatusId == (int)FnacDartyOfferStatus.Active
                && (item.offer.SubmittedOnUtc == null || item.product.UpdatedOnUtc > item.offer.SubmittedOnUtc))
            .OrderBy(item => item.offer.Id)
            .Select(item => item.offer)
            .Take(maxCount)
            .ToListAsync();
    }

    /// <summary>
    /// Gets pending batch identifiers in the order they were last sent.
    /// </summary>
    public virtual async Task<IList<string>> GetPendingBatchIdsAsync(int accountId, int maxCount)
    {
        var batches = await _offerRepository.Table
            .Where(offer => offer.AccountId == accountId && offer.BatchId != null)
            .GroupBy(offer => offer.BatchId)
            .Select(group => new { BatchId = group.Key, SentOnUtc = group.Min(offer => offer.BatchSentOnUtc) })
            .ToListAsync();

        return batches.OrderBy(batch => batch.SentOnUtc).Select(batch => batch.BatchId).Take(maxCount).ToList();
    }

    /// <summary>
    /// Gets offers belonging to a Fnac batch.
    /// </summary>
    public virtual async Task<IList<FnacDartyOffer>> GetOffersByBatchIdAsync(int accountId, string batchId)
    {
        return string.IsNullOrWhiteSpace(batchId) ? []
            : await _offerRepository.Table.Where(offer => offer.AccountId == accountId && offer.BatchId == batchId)
                .ToListAsync();
    }

    /// <summary>
    /// Gets active offers whose stock and price state must be checked.
    /// </summary>
    public virtual async Task<IList<FnacDartyOffer>> GetActiveOffersAsync(int accountId)
    {
        return await _offerRepository.Table
            .Where(offer => offer.AccountId == accountId && offer.StatusId == (int)FnacDartyOfferStatus.Active)
            .ToListAsync();
    }

    /// <summary>
    /// Indicates whether any active offer has never had its status checked, or was last checked before
    /// the given time.
    /// </summary>
    public virtual async Task<bool> IsCataloguePassDueAsync(int accountId, DateTime checkedBeforeUtc)
    {
        return await _offerRepository.Table.AnyAsync(offer =>
            offer.AccountId == accountId && offer.StatusId == (int)FnacDartyOfferStatus.Active
                && (offer.LastStatusCheckUtc == null || offer.LastStatusCheckUtc < checkedBeforeUtc));
    }

    /// <summary>
    /// Gets active offers without a pending batch, after the given identifier, for Stock/Price upload.
    /// </summary>
    public virtual async Task<IList<FnacDartyOffer>> GetPriceStockOffersAsync(int accountId, int afterId, int count)
    {
        return await _offerRepository.Table
            .Where(offer => offer.AccountId == accountId && offer.Id > afterId && offer.BatchId == null
                && offer.StatusId == (int)FnacDartyOfferStatus.Active)
            .OrderBy(offer => offer.Id)
            .Take(count)
            .ToListAsync();
    }

    /// <summary>
    /// Gets offer counts grouped by account and status.
    /// </summary>
    public virtual async Task<IList<(int AccountId, FnacDartyOfferStatus Status, int Count)>> GetStatusCountsAsync()
    {
        var counts = await _offerRepository.Table
            .GroupBy(offer => new { offer.AccountId, offer.StatusId })
            .Select(group => new
            {
                group.Key.AccountId,
                group.Key.StatusId,
                Count = group.Count()
            })
            .ToListAsync();

        return counts.Select(item => (item.AccountId, (FnacDartyOfferStatus)item.StatusId, item.Count)).ToList();
    }

    /// <summary>
    /// Gets mapped product identifiers that have no offer for the account yet, for automatic offer creation.
    /// </summary>
    public virtual async Task<IList<int>> GetProductIdsToListAsync(FnacDartyAccount account, int maxCount)
    {
        var combinations = _productAttributeCombinationRepository.Table
            .Where(item => item.Gtin != null && item.Gtin != string.Empty);
        var products = _productRepository.Table
            .Where(item => !item.Deleted && item.Published && item.VisibleIndividually
                && item.ProductTypeId == (int)ProductType.SimpleProduct
                && (item.Gtin != null && item.Gtin != string.Empty || combinations.Any(combination =>
                    combination.ProductId == item.Id)));
        products = await _storeMappingService.ApplyStoreMapping(products, account.StoreId);

        var offers = _offerRepository.Table.Where(offer => offer.AccountId == account.Id);
        products = products.Where(item => !offers.Any(offer => offer.ProductId == item.Id));

        return await products.OrderBy(product => product.Id).Select(product => product.Id).Take(maxCount).ToListAsync();
    }

    /// <summary>
    /// Gets products by identifiers.
    /// </summary>
    public virtual async Task<IList<Product>> GetProductsByIdsAsync(IList<int> ids)
    {
        if (ids is not { Count: > 0 })
            return [];

        var distinctIds = ids.Distinct().ToArray();
        return await _productRepository.Table
            .Where(product => distinctIds.Contains(product.Id))
            .ToListAsync();
    }

    /// <summary>
    /// Gets product attribute combinations by identifiers.
    /// </summary>
    public virtual async Task<IList<ProductAttributeCombination>> GetCombinationsByIdsAsync(IList<int> ids)
    {
        if (ids is not { Count: > 0 })
            return [];

        var distinctIds = ids.Distinct().ToArray();
        return await _productAttributeCombinationRepository.Table
            .Where(combination => distinctIds.Contains(combination.Id))
            .ToListAsync();
    }

    /// <summary>
    /// Gets which of the given product identifiers already have an offer for the account.
    /// </summary>
    public virtual async Task<IList<int>> GetOfferedProductIdsAsync(int accountId, IList<int> productIds)
    {
        if (productIds is not { Count: > 0 })
            return [];

        var distinctIds = productIds.Distinct().ToArray();
        return await _offerRepository.Table
            .Where(offer => offer.AccountId == accountId && distinctIds.Contains(offer.ProductId))
            .Select(offer => offer.ProductId)
            .Distinct()
            .ToListAsync();
    }

    /// <summary>
    /// Marks failed offers in an account for another upload attempt and returns the retried count.
    /// </summary>
    public virtual async Task<int> RetryFailedOffersAsync(int accountId)
    {
        var offers = await _offerRepository.Table.Where(offer => offer.AccountId == accountId
            && (offer.StatusId == (int)FnacDartyOfferStatus.Error || offer.StatusId == (int)FnacDartyOfferStatus.Abandoned)).ToListAsync();

        foreach (var offer in offers)
        {
            offer.Status = FnacDartyOfferStatus.Pending;
            offer.Attempts = 0;
            offer.NextAttemptOnUtc = null;
            offer.UpdatedOnUtc = DateTime.UtcNow;
        }

        if (offers.Any())
            await _offerRepository.UpdateAsync(offers);

        return offers.Count;
    }

    #endregion
}

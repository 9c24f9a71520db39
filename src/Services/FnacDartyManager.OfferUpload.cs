using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// Synchronises the nopCommerce catalogue with the Fnac Darty marketplace
/// </summary>
public partial class FnacDartyManager
{
    #region Methods

    /// <summary>
    /// Loads the source products (and the combinations backing the linked EANs) of the given offers
    /// </summary>
    /// <param name="offers">Offers</param>
    /// <returns>Dictionaries of the products and the combinations, indexed by their id</returns>
    protected virtual async Task<(Dictionary<int, Product> Products, Dictionary<int, ProductAttributeCombination> Combinations)> LoadOfferProductsAsync(
        IList<FnacDartyOffer> offers)
    {
        var productIds = offers.Select(offer => offer.ProductId).Where(id => id > 0).Distinct().ToList();
        var combinationIds = offers.Select(offer => offer.CombinationId).Where(id => id > 0).Distinct().ToList();

        var products = await _offerService.GetProductsByIdsAsync(productIds);
        var combinations = await _offerService.GetCombinationsByIdsAsync(combinationIds);

        return (products.ToDictionary(product => product.Id), combinations.ToDictionary(combination => combination.Id));
    }

    /// <summary>
    /// Uploads the pending offers (their initial creation or their updates)
    /// </summary>
    /// <param name="account">Fnac Darty account</param>
    /// <param name="offers">Offers to create or update</param>
    /// <param name="result">Synchronization result</param>
    protected virtual async Task UploadOfferRowsAsync(
        FnacDartyAccount account,
        IList<(FnacDartyOffer Offer, bool Forced)> offers,
        FnacDartyRunResult result)
    {
        if (!offers.Any())
            return;

        //the updates are built per product/combination
        var (products, combinations) = await LoadOfferProductsAsync(offers.Select(item => item.Offer).ToList());

        var eurCurrency = await _offerBuilder.GetEurCurrencyAsync();

        var batch = new List<(FnacDartyOffer Offer, OfferUpdate Update, string DataHash)>();

        //a re-created offer on the marketplace re-uses its EAN : process the old ones before the new ones
        foreach (var (offer, forced) in offers.OrderBy(item => item.Offer.Id))
        {
            result.Processed++;

            try
            {
                var preparedUpdate = await PrepareOfferUploadAsync(account, offer,
                    products.GetValueOrDefault(offer.ProductId),
                    combinations.GetValueOrDefault(offer.CombinationId),
                    eurCurrency, forced);

                switch (preparedUpdate)
                {
                    case { Update: null, DataError: true }:
                        //the offer data could not be built (probably a wrong price) - already handled
                        result.Failed++;
                        break;

                    case { Update: { } update, DataHash: var dataHash }:
                        batch.Add((offer, update, dataHash));
                        break;

                    default:
                        //not eligible, the offer has been marked to be re-evaluated later
                        result.Skipped++;
                        break;
                }
            }
            catch (Exception exception)
            {
                result.Failed++;
                await FailOfferAsync(account, offer, exception.Message, exception.ToString(), true);
            }
        }

        if (!batch.Any())
            return;

        //upload the batch (the Offers * preference is used : creation and updates in a single API call)
        var (response, batchId) = await _fnacDartyHttpClient.UpdateOffersAsync(account, batch.Select(item => item.Update).ToList());

        if (!response.IsSuccess)
        {
            result.Failed += batch.Count;

            foreach (var (offer, _, _) in batch)
                await FailOfferAsync(account, offer, response.Error, null, false);

            await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                $"{batch.Count} offer(s) could not be uploaded - {response.Error}", response.FormatDetails(), 0, 0, null);

            return;
        }

        var utcNow = DateTime.UtcNow;

        //from here on the offers are considered as pending : they will stay on the queue
        //until their submission is confirmed (sufficient) through the batch results
        foreach (var (offer, update, dataHash) in batch)
        {
            //do not downgrade an already published offer; a withdrawn one is removed
            if (update.Treatment is not null)
                offer.Status = FnacDartyOfferStatus.Removed;
            else if (offer.Status != FnacDartyOfferStatus.Active)
                offer.Status = FnacDartyOfferStatus.Submitted;

            offer.BatchId = batchId;
            offer.BatchSentOnUtc = utcNow;
            offer.DataHash = dataHash;
            offer.LastPrice = update.Price;
            offer.LastStock = update.Quantity;

            offer.Attempts = 0;
            offer.NextAttemptOnUtc = null;
            offer.LastError = null;
            offer.SubmittedOnUtc = utcNow;

            await _offerService.UpdateOfferAsync(offer);
        }

        result.Succeeded += batch.Count;

        await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Information,
            $"{batch.Count} offer(s) uploaded - batch {batchId}", response.FormatDetails(), 0, 0, batchId);
    }
    /// <summary>
    /// Prepares the data to upload for an offer
    /// </summary>
    /// <param name="account">Fnac Darty account</param>
    /// <param name="offer">Offer</param>
    /// <param name="product">Source product</param>
    /// <param name="combination">Source combination</param>
    /// <param name="eurCurrency">Euro currency</param>
    /// <param name="force">Whether to force the upload even if nothing changed</param>
    /// <returns>Offer update and data hash to upload (null when nothing must be uploaded, a result without update when the data could not be built)</returns>
    protected virtual async Task<(OfferUpdate Update, string DataHash, bool DataError)?> PrepareOfferUploadAsync(
        FnacDartyAccount account,
        FnacDartyOffer offer,
        Product product,
        ProductAttributeCombination combination,
        Currency eurCurrency,
        bool force)
    {
        //the local EAN could not be resolved : nothing can be uploaded for this product
        if (IsSkippedProductMarker(offer))
        {
            await SkipOfferAsync(account, offer, offer.LastError ?? "No valid EAN for this product");
            return null;
        }

        var reason = await GetIneligibilityReasonAsync(account, product);

        //the linked combination has been removed
        if (string.IsNullOrEmpty(reason) && offer.CombinationId > 0 && combination is null)
            reason = "The combination has been removed";

        if (!string.IsNullOrEmpty(reason))
        {
            //no longer eligible : remove the offer when it has already been uploaded,
            //give it back to the queue when it had never been uploaded yet
            if (IsOfferedOnFnacDarty(offer))
            {
                offer.NextAttemptOnUtc = null;
                offer.SubmittedOnUtc = DateTime.UtcNow;
                offer.LastError = CommonHelper.EnsureMaximumLength(reason, 4000);

                await _offerService.UpdateOfferAsync(offer);

                if (force)
                    await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Warning,
                        $"Offer {GetOfferText(offer)} removed ({reason})",
                        null, 0, offer.ProductId, offer.Ean);

                return (FnacDartyOfferBuilder.BuildDeleteOffer(offer), null, false);
            }

            await SkipOfferAsync(account, offer, reason);

            return null;
        }

        //linked eans can only be used once at a time : if a removal has been processed since the queue
        //building (or by a concurrent call), the shared ean may be free again : reuse it
        if (offer.Ean.StartsWith(FnacDartyDefaults.LinkedEanPrefix, StringComparison.InvariantCultureIgnoreCase))
        {
            var currentEan = _offerBuilder.GetEan(product, combination);

            if (!string.IsNullOrEmpty(currentEan) && await _offerService.GetOfferByEanAsync(account.Id, currentEan) is null)
                offer.Ean = currentEan;
        }

        var hash = FnacDartyOfferBuilder.ComputeDataHash(account, offer);

        //nothing changed since the last successful upload
        if (!force && offer.Status == FnacDartyOfferStatus.Active &&
            string.Equals(offer.DataHash, hash, StringComparison.InvariantCultureIgnoreCase))
        {
            offer.SubmittedOnUtc = DateTime.UtcNow;
            await _offerService.UpdateOfferAsync(offer);

            return null;
        }

        var (price, priceError) = await _offerBuilder.GetPriceAsync(account, eurCurrency, product, combination);

        int? stock = await _offerBuilder.GetStockAsync(account, product, combination, offer.CombinationId > 0);

        //do not send the price or the stock the marketplace does not keep in charge
        if (offer.Status == FnacDartyOfferStatus.Active && !account.UploadPrices && offer.LastPrice.HasValue)
            price = offer.LastPrice;

        if (offer.Status == FnacDartyOfferStatus.Active && !account.UploadStock && offer.LastStock.HasValue)
            stock = offer.LastStock;

        if (!price.HasValue)
        {
            await FailOfferAsync(account, offer, "Cannot compute the price : " + priceError, null, true);

            return (null, null, true);
        }

        return (FnacDartyOfferBuilder.BuildOffer(account, offer, price.Value, stock), hash, false);
    }

    /// <summary>
    /// Transfers the information of an offer of the marketplace catalogue to a local offer
    /// </summary>
    /// <param name="offer">Local offer</param>
    /// <param name="info">Information of the offer from the marketplace</param>
    protected static void ApplyCatalogueOffer(FnacDartyOffer offer, OfferInfo info)
    {
        offer.OfferFnacId = string.IsNullOrWhiteSpace(info.OfferFnacId) ? offer.OfferFnacId : info.OfferFnacId.Trim();
        offer.ProductFnacId = string.IsNullOrWhiteSpace(info.ProductFnacId) ? offer.ProductFnacId : info.ProductFnacId.Trim();

        offer.ProductUrl = string.IsNullOrWhiteSpace(info.ProductUrl)
            ? offer.ProductUrl
            : CommonHelper.EnsureMaximumLength(info.ProductUrl.Trim(), 400);

        offer.LastStatusCheckUtc = DateTime.UtcNow;

        //the offer is part of the marketplace catalogue : nothing more to send, unless
        //the batch result has not been processed yet (the downloaded catalogue is not necessarily up to date)
        if ((offer.Status == FnacDartyOfferStatus.Submitted && string.IsNullOrEmpty(offer.BatchId))
            || offer.Status == FnacDartyOfferStatus.Removed)
        {
            offer.Status = FnacDartyOfferStatus.Active;
            offer.LastError = null;
        }

        //forget the last uploaded price/stock when they differ from the marketplace values
        if (offer.Status == FnacDartyOfferStatus.Active &&
            (info.Price != offer.LastPrice || info.Quantity != offer.LastStock))
        {
            offer.LastPrice = null;
            offer.LastStock = null;
        }
    }

    /// <summary>
    /// Marks an offer as removed from the marketplace (no longer present in the catalogue or the feed)
    /// </summary>
    /// <param name="offer">Offer</param>
    protected virtual async Task MarkOfferNotFoundAsync(FnacDartyOffer offer)
    {
        offer.Status = FnacDartyOfferStatus.Removed;
        offer.LastError = "The offer is not referenced on the marketplace";
        offer.DataHash = null;
        offer.LastPrice = null;
        offer.LastStock = null;
        offer.LastStatusCheckUtc = DateTime.UtcNow;

        await _offerService.UpdateOfferAsync(offer);
    }

    /// <summary>
    /// Checks the status of the submitted batches of an account and processes their results
    /// (the offers reaching the "sufficient" status go online)
    /// </summary>
    /// <param name="account">Fnac Darty account</param>
    /// <param name="batchIds">Batch identifiers (all the pending batches of the account when ignored)</param>
    protected virtual async Task ProcessBatchResultsAsync(FnacDartyAccount account, IList<string> batchIds = null)
    {
        //concurrent results processing would process a same batch (and its notifications) multiple times
        await _batchResultsLock.WaitAsync();
        try
        {
            batchIds ??= await _offerService.GetPendingBatchIdsAsync(account.Id, FnacDartyDefaults.MaxBatchChecksPerRun);

            foreach (var batchId in batchIds.Where(id => !string.IsNullOrEmpty(id)).Distinct().Take(FnacDartyDefaults.MaxBatchChecksPerRun))
            {
                try
                {
                    await ProcessBatchResultAsync(account, batchId);
                }
                catch (Exception exception)
                {
                    await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                        $"The batch {batchId} could not be processed : {exception.Message}",
                        exception.ToString(), 0, 0, batchId);
                }
            }
        }
        finally
        {
            _batchResultsLock.Release();
        }
    }
    #endregion
}

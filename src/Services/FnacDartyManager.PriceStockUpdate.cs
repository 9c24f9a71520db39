/*
 * Works out the current euro price and stock for marketplace offers and sends the changed ones in
 * one batch. UpdateFnacPricesAsync either makes a single pass over a given offer list, or pages
 * through stored offers from a per-account cursor, so that the next run resumes where this one
 * reached maxUpdates. Each offer's computed values are compared with the last values sent, and
 * only changed offers are collected, or all of them when force is set. Skipped and failed offers
 * are counted in the run result and logged. After a successful send, each offer stores the batch
 * id and the sent values, which become the baseline for the next comparison.
 */
using System.Globalization;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    #region Fields
    /// <summary>
    /// Holds, per account id, the UTC time the missing-euro warning was last logged, so that
    /// warning is written at most once a day per account. The field is static, so it is shared by
    /// all manager instances for the life of the process.
    /// </summary>
    private static readonly Dictionary<int, DateTime> _currencyWarningDates = [];
    /// <summary>
    /// Holds, per account id, the offer id from which the next paged run resumes; a missing entry
    /// or 0 means start from the beginning.
    /// </summary>
    private static readonly Dictionary<int, int> _nextPriceStockOfferIds = [];

    #endregion

    #region Methods
    public async Task UpdateFnacPricesAsync(FnacDartyAccount account, IList<FnacDartyOffer>? offers, int maxUpdates, bool force, FnacDartyRunResult result)
    {
        var updates = new List<(FnacDartyOffer Offer, OfferUpdate Update, bool PriceChanged, bool StockChanged)>();
        var skippedOffers = new List<string>();

        Currency currency = await _offerBuilder.GetEurCurrencyAsync();
        string? warning = null;
        if (account.UploadPrices && currency == null)
            warning = "la devise d'Euro est requise mais absente";

        // The cursor only applies when offers are loaded from the store; an explicit list is
        // always processed from its start.
        var nextOfferId = offers == null ? _nextPriceStockOfferIds.GetValueOrDefault(account.Id) : 0 ;
        var lastOfferId = nextOfferId;
        while (updates.Count < maxUpdates)
        {
            IList<FnacDartyOffer> selectedOffers = offers ?? await _offerService.GetPriceStockOffersAsync(account.Id, nextOfferId, FnacDartyDefaults.OffersPageSize * 5);
            if (!selectedOffers.Any())
                break;

            // Moves the cursor to the highest id in this page, so the next fetch continues past
            // everything already read.
            nextOfferId = selectedOffers.Max(offer => offer.Id);

            var (productsByIds, combinationsByIds) = await LoadOfferProductsAsync(selectedOffers);

            foreach (var offer in selectedOffers)
            {
                if (updates.Count >= maxUpdates)
                    break;
                // Records the last offer actually examined, so a stop in mid-page at maxUpdates
                // can resume from there rather than from the end of the page.
                lastOfferId = offer.Id;

                try
                {
                    Product? product = productsByIds.GetValueOrDefault(offer.ProductId);
                    ProductAttributeCombination? combination = combinationsByIds.GetValueOrDefault(offer.CombinationId);

                    decimal? fnacPrice = null;
                    bool priceExists = true;
                    // When the euro currency is missing, fnacPrice stays null and priceExists
                    // stays true, so offers can still be sent for a stock change alone.
                    if (account.UploadPrices && currency != null)
                    {
                        (decimal? priceEur, string priceError) = await _offerBuilder.GetPriceAsync(account, currency, product!, combination);
                        fnacPrice = priceEur;
                        if (!fnacPrice.HasValue)
                        {
                            priceExists = false;
                            skippedOffers.Add(GetOfferText(offer) + ", le prix n'a pas pu être calculé : " + priceError);
                        }
                    }

                    int? stock = account.UploadStock ? await _offerBuilder.GetStockAsync(account, product!, combination, offer.CombinationId > 0) : null;

                    // An offer qualifies when its price did not fail to compute and either the
                    // price or the stock differs from the last sent value, or force is set.
                    // Example: LastPrice 10, price 10, LastStock 3, stock 5 gives a stock-only
                    // update.
                    if (priceExists && (
                        fnacPrice.HasValue && (force || offer.LastPrice != fnacPrice) ||
                        stock.HasValue && (force || offer.LastStock != stock)
                    ))
                    {
                        // The update needs both a price and a quantity, so the unchanged side
                        // falls back to the last sent value; if that was never sent, the offer is
                        // skipped.
                        decimal? priceToUse = fnacPrice ?? offer.LastPrice;
                        int? stockToUse = stock ?? offer.LastStock;
                        if (!priceToUse.HasValue || !stockToUse.HasValue)
                        {
                            skippedOffers.Add(GetOfferText(offer) + ", le prix ou le stock sont absents alors qu'il faut mettre à jour "
                                + (priceToUse.HasValue ? "le stock" : "le prix") + " (valeur absente)");
                            continue;
                        }
                        // The two flags record separately whether price and stock changed; they
                        // only feed the counts in the summary log.
                        updates.Add((offer, FnacDartyOfferBuilder.BuildOffer(account, offer, priceToUse.Value, stockToUse.Value), fnacPrice.HasValue && (force || offer.LastPrice != fnacPrice), stock.HasValue && (force || offer.LastStock != stock)));
                    }
                }
                catch (Exception exception)
                {
                    // A failure on one offer is counted and logged, and the loop carries on with
                    // the next offer.
                    result.Failed++;

                    await _logService.LogAsync(
                        account,
                        FnacDartyLogType.PriceStock,
                        FnacDartyLogLevel.Error,
                        "L'offre " + GetOfferText(offer) + " a échoué : " + exception.Message,
                        exception.ToString(),
                        0,
                        offer.ProductId,
                        offer.Ean);
                }

            }

            if (offers != null)
                break;
        }

        // The cursor is kept only when the quota was reached, otherwise it is reset to 0. Example:
        // with maxUpdates 100 and 100 updates collected, the next run starts from the last offer
        // examined.
        if (offers == null)
            _nextPriceStockOfferIds[account.Id] = updates.Count >= maxUpdates ? lastOfferId : 0;

        if (!string.IsNullOrEmpty(warning) && (!_currencyWarningDates.TryGetValue(account.Id, out DateTime lastWarning) ||  lastWarning < DateTime.UtcNow.AddDays(-1)))
        {
            _currencyWarningDates[account.Id] = DateTime.UtcNow;
            await _logService.LogAsync(account, FnacDartyLogType.PriceStock, FnacDartyLogLevel.Warning, warning);
        }
        if (skippedOffers.Any())
        {
            // Every skipped offer is counted, but the log details list only the first 500 reasons.
            result.Skipped += skippedOffers.Count;
            await _logService.LogAsync(
                account,
                FnacDartyLogType.PriceStock,
                FnacDartyLogLevel.Warning,
                $"{skippedOffers.Count} offres non mise à jour car des données des variantes sont incorrectes",
                string.Join(Environment.NewLine, skippedOffers.Take(500)));
        }

        if (updates.Any())
        {
            result.Processed += updates.Count;
            (FnacDartyResponse response, string batchId) = await _fnacDartyHttpClient.UpdateOffersAsync(account, updates.Select(item => item.Update).ToList());
            // All updates go in one request, so a single response decides whether every offer is
            // counted as failed or as succeeded.
            if (!response.IsSuccess)
            {
                result.Failed += updates.Count;
                await _logService.LogAsync(
                    account,
                    FnacDartyLogType.PriceStock,
                    FnacDartyLogLevel.Error,
                    $"La transmission de {updates.Count} offres a échoué : {response.Error}",
                    response.FormatDetails());
            }
            else
            {
                DateTime sentOn = DateTime.UtcNow;
                foreach ((FnacDartyOffer offer, OfferUpdate offerUpdate, _, _) in updates)
                {
                    offer.BatchId = batchId;
                    offer.BatchSentOnUtc = sentOn;
                    offer.LastPrice = offerUpdate.Price;
                    offer.LastStock = offerUpdate.Quantity;
                    await _offerService.UpdateOfferAsync(offer);
                }

                result.Succeeded += updates.Count;
                await _logService.LogAsync(
                    account,
                    FnacDartyLogType.PriceStock,
                    FnacDartyLogLevel.Information,
                    string.Format(CultureInfo.InvariantCulture, "{0} offres ont été transmises ({2} avec un prix et {3} avec un stock) : {1}",
                        updates.Count, batchId, updates.Count(item => item.PriceChanged), updates.Count(item => item.StockChanged)),
                    response.FormatDetails(),
                    0,
                    0,
                    batchId);
            }
        }
    }
    #endregion
}

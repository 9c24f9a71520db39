/*
 * Reconciles the result of an offer batch sent to the marketplace with the local offer rows, and
 * maps a marketplace seller reference back to a nopCommerce product or combination.
 * ProcessBatchResultAsync loads the offers tagged with a batch id and fetches the batch status.
 * While the batch is still pending, it leaves the offers alone until the oldest send passes a
 * timeout, then releases them. Otherwise it matches each offer to the per-offer report by trimmed
 * reference, clears its batch tag and records acceptance, refusal or failure.
 * FindProductByReferenceAsync strips the account prefix and tries the key as a whole, then as a
 * variant key; CheckProductReferenceAsync accepts a candidate only when it is a valid order
 * product and, optionally, mapped to the account store.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Services.Catalog;
using System.Globalization;
using System.Text.RegularExpressions;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    protected virtual async Task ProcessBatchResultAsync(FnacDartyAccount account, string batchId)
    {
        // With no offer carrying this batch id there is nothing to reconcile, and the method
        // returns before any HTTP call.
        var offers = await _offerService.GetOffersByBatchIdAsync(account.Id, batchId);
        if (!offers.Any())
            return;

        // When the status call fails, the offers keep their BatchId, so a later run asks for the
        // same batch again.
        var (response, batch) = await _fnacDartyHttpClient.GetBatchStatusAsync(account, batchId);
        if (!response.IsSuccess)
        {
            await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                $"Le lot {batchId} est introuvable ou inaccessible : {response.Error}",
                response.FormatDetails(), batchId: batchId);
            return;
        }

        var now = DateTime.UtcNow;

        if (batch.Status == FnacDartyDefaults.BatchStatusActive ||
            batch.Status == FnacDartyDefaults.BatchStatusRunning)
        {
            // This waits for the oldest send in the batch. If every BatchSentOnUtc is null, the
            // fallback is now, the test holds and the method returns. With a six-hour timeout, a
            // batch sent two hours ago is left untouched.
            if ((offers.Min(offer => offer.BatchSentOnUtc) ?? now) >= now.Add(-FnacDartyDefaults.PendingBatchTimeout))
                return;

            foreach (var offer in offers)
            {
                // Clearing the batch tag and send time releases the offer without marking it
                // failed, so it can be picked up again.
                offer.BatchId = null;
                offer.BatchSentOnUtc = null;
                await _offerService.UpdateOfferAsync(offer);
            }

            await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                $"Lot {batchId} est resté en état {batch.Status} au-delà de " +
                $"{FnacDartyDefaults.PendingBatchTimeout.TotalHours} heures, il a été repris " +
                $"avec les {offers.Count} offres concernées.",
                response.FormatDetails(), batchId: batchId);
            return;
        }

        // Per-offer reports are keyed by trimmed SKU, case-insensitively, and the first entry wins
        // on duplicates, so "ABC " and "abc" collapse into one key. Entries with an empty SKU are
        // dropped.
        var reported = batch.Offers
            .Where(item => !string.IsNullOrEmpty(item.SellerSku))
            .GroupBy(item => item.SellerSku.Trim(), StringComparer.InvariantCultureIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(),
                StringComparer.InvariantCultureIgnoreCase);
        // A batch counts as fatal when its status is fatal, or when it is in error with no
        // per-offer report. Only then do unreported offers receive the batch-level error below.
        var isFatal = batch.Status == FnacDartyDefaults.BatchStatusFatal ||
            (batch.Status == FnacDartyDefaults.BatchStatusError && !reported.Any());
        var batchErrors = FnacXml.FormatErrors(batch.Errors);
        var accepted = 0;
        var failed = 0;
        var details = response.FormatDetails();

        foreach (var offer in offers)
        {
            // A null reference becomes an empty key, which cannot match because empty SKUs were
            // dropped, so status stays null.
            reported.TryGetValue(offer.Reference?.Trim() ?? string.Empty, out var status);

            // The batch tag is cleared before branching, and every branch below saves the offer,
            // so each offer leaves the batch whatever its outcome.
            offer.BatchId = null;
            offer.BatchSentOnUtc = null;

            string error = null;

            // A failed report first uses only its non-warning errors. If that text is empty, the
            // fallback below joins the report status with all errors, and the separator keeps the
            // result non-empty.
            if (status?.IsFailed == true)
                error = FnacXml.FormatErrors(status.Errors.Where(apiError => !apiError.IsWarning));

            if (status?.IsFailed == true && string.IsNullOrEmpty(error))
                error = (status.Status + " - " + FnacXml.FormatErrors(status.Errors)).Trim();

            // An offer missing from the report gets an error only in a fatal batch. In any other
            // batch it falls through as accepted.
            if (status == null && isFatal)
                error = $"Lot {batchId} en erreur : {(string.IsNullOrEmpty(batchErrors) ? batch.Status : batchErrors)}";

            // For a removed offer, only the cleared batch tag is saved. Any error is logged as a
            // warning, and the offer is counted neither as accepted nor as failed.
            if (offer.Status == FnacDartyOfferStatus.Removed)
            {
                await _offerService.UpdateOfferAsync(offer);

                if (!string.IsNullOrEmpty(error))
                    await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Warning,
                        $"Retrait de l'offre {GetOfferText(offer)} non confirmé au catalogue : " + error,
                        details, productId: offer.ProductId, ean: offer.Ean);

                continue;
            }

            if (!string.IsNullOrEmpty(error))
            {
                failed++;

                // An active offer stays active; its error is stored, and its last sent price and
                // stock are forgotten.
                if (offer.Status == FnacDartyOfferStatus.Active)
                {
                    // The error text is cut to 4000 characters before it is stored.
                    offer.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
                    offer.LastPrice = null;
                    offer.LastStock = null;
                    await _offerService.UpdateOfferAsync(offer);

                    await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                        $"Mise à jour de l'offre {GetOfferText(offer)} refusée : " + error,
                        details, productId: offer.ProductId, ean: offer.Ean);
                }
                else
                    await FailOfferAsync(account, offer, error, details, true);
            }
            else
            {
                accepted++;
                // An accepted offer can still carry warnings, so LastError keeps all formatted
                // errors of its report. It is null when the offer was not reported, and an empty
                // result is normalised to null just below.
                offer.LastError = status == null ? null :
                    CommonHelper.EnsureMaximumLength(FnacXml.FormatErrors(status.Errors), 4000);
                if (string.IsNullOrEmpty(offer.LastError))
                    offer.LastError = null;

                // The marketplace ids are overwritten only when the report supplies a non-blank
                // value.
                if (!string.IsNullOrWhiteSpace(status?.OfferFnacId))
                    offer.OfferFnacId = status.OfferFnacId.Trim();

                if (!string.IsNullOrWhiteSpace(status?.ProductFnacId))
                    offer.ProductFnacId = status.ProductFnacId.Trim();

                // Promoting the offer to Active also resets LastStatusCheckUtc.
                if (offer.Status != FnacDartyOfferStatus.Active)
                {
                    offer.Status = FnacDartyOfferStatus.Active;
                    offer.LastStatusCheckUtc = null;
                }

                // Acceptance resets the retry counter and the next retry time.
                offer.Attempts = 0;
                offer.NextAttemptOnUtc = null;
                await _offerService.UpdateOfferAsync(offer);
            }
        }

        // The summary is logged at Error level if any offer failed. Removed offers are not part of
        // either count.
        await _logService.LogAsync(account, FnacDartyLogType.Offer,
            failed > 0 ? FnacDartyLogLevel.Error : FnacDartyLogLevel.Information,
            $"Lot {batchId} vérifié ({batch.Status}) : {accepted} offre(s) acceptée(s), {failed} en erreur.",
            details, batchId: batchId);
    }

    /// <summary>
    /// Returns (null, null) for a blank reference, a reference without the account prefix, or an
    /// empty key once the prefix is removed. With prefix "FD-", " fd-123 " becomes key "123".
    /// </summary>
    protected virtual async Task<(Product Product, ProductAttributeCombination Combination)> FindProductByReferenceAsync(
        FnacDartyAccount account, string reference, bool checkStore = true)
    {
        if (string.IsNullOrWhiteSpace(reference))
            return (null, null);

        var key = reference.Trim();
        var prefix = account.ReferencePrefix?.Trim() ?? string.Empty;

        if (!string.IsNullOrEmpty(prefix))
        {
            // The prefix test ignores case, and only the prefix length is cut off the trimmed
            // reference.
            if (!key.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                return (null, null);

            key = key[prefix.Length..];
        }

        if (string.IsNullOrEmpty(key))
            return (null, null);

        var (product, combination) = await ResolveOfferTargetAsync(key, account);
        // The first attempt resolves the whole key and keeps the result only if the product passes
        // validity and, when requested, the store check.
        if (await CheckProductReferenceAsync(account, product, checkStore))
            return (product, combination);

        var combinationMatch = VariantReferenceRegex().Match(key);
        // Fallback: when the variant pattern matches, its combinationId group must parse as an
        // invariant-culture integer.
        if (combinationMatch.Success && int.TryParse(combinationMatch.Groups["combinationId"].Value,
            NumberStyles.Integer,
            CultureInfo.InvariantCulture,
            out var combinationId))
        {
            // The product is resolved from the pattern's key group alone, and the combination that
            // goes with it is ignored.
            var (keyProduct, _) = await ResolveOfferTargetAsync(combinationMatch.Groups["key"].Value, account);
            if (await CheckProductReferenceAsync(account, keyProduct, checkStore))
            {
                var productCombination = await _productAttributeService
                    .GetProductAttributeCombinationByIdAsync(combinationId);
                // The combination is returned only if it belongs to the product resolved from the
                // key group; any other case falls through to (null, null).
                if (productCombination?.ProductId == keyProduct.Id)
                    return (keyProduct, productCombination);
            }
        }

        return (null, null);
    }

    /// <summary>
    /// Checks that a product resolved from a reference can be used: it exists, is not deleted, is a simple product
    /// and, when requested, is available in the account store
    /// </summary>
    protected virtual async Task<bool> CheckProductReferenceAsync(FnacDartyAccount account, Product product, bool checkStore)
    {
        // The store mapping is consulted only for a valid product and only when checkStore is
        // true.
        return IsValidOrderProduct(product) && (!checkStore || await _storeMappingService.AuthorizeAsync(product, account.StoreId));
    }
}

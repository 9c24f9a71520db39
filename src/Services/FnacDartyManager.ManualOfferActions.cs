/*
 * Runs the manual admin actions on marketplace offers: enqueuing products, uploading offers at
 * once, refreshing their state from the FnacDarty catalogue, and removing them. The upload,
 * refresh and remove actions first check the licence. They then wait a bounded time for the offer
 * lock that they share, and give up with IsBusy set if they cannot get it. Offers are grouped by
 * account, because each marketplace request is sent for one account. Upload and refresh first
 * settle any in-flight batches and reload the offers before acting on them. UploadProductNowAsync
 * chains an enqueue with an upload, and every action reports its counters and errors through a
 * FnacDartyRunResult.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Data;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// Represents a manager of FnacDarty
/// </summary>
public partial class FnacDartyManager
{
    #region Methods

    /// <summary>
    /// Enqueues offers at FnacDarty for the products according to the account settings
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    /// <param name="productIds">Product identifiers</param>
    /// <returns>Number of enqueued offers positions and the list of per-product errors</returns>
    public virtual async Task<(int queued, IList<string> errors)> EnqueueProductsAsync(int accountId, IList<int> productIds)
    {
        // An unknown account returns a zero count and a single error before any product is loaded.
        var account = await _accountService.GetAccountByIdAsync(accountId);
        if (account is null)
            return (0, new List<string> { "FnacDarty account is not defined" });

        var queued = 0;
        var errors = new List<string>();

        // Duplicate ids are removed so that each product is processed once per call.
        foreach (var product in await _productService.GetProductsByIdsAsync(productIds.Distinct().ToArray()))
        {
            // With requeue set, SaveOfferRowAsync resets existing rows so they are sent again.
            // Active rows lose their hash, and rows in any status other than Submitted go back to
            // Pending.
            var (offers, productErrors) = await EnqueueProductAsync(account, product, requeue: true);

            // Counts products, not offer rows. A product with three combinations that all saved
            // adds 1.
            queued += offers.Any() ? 1 : 0;
            errors.AddRange(productErrors);
        }

        // All per-product errors go into one warning log entry, one error per line, and are also
        // returned to the caller.
        if (errors.Any())
            await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Warning,
                $"{errors.Count} error(s) enqueuing offers", string.Join(Environment.NewLine, errors));

        return (queued, errors);
    }

    /// <summary>
    /// Uploads immediately the specified offers, through the manual action queue
    /// </summary>
    /// <param name="offerIds">Offer identifiers</param>
    /// <returns>Result of the operation</returns>
    public virtual async Task<FnacDartyRunResult> UploadOffersNowAsync(IList<int> offerIds)
    {
        var result = new FnacDartyRunResult();

        var offers = await _offerService.GetOffersByIdsAsync(offerIds);
        // An empty or unknown selection returns an empty result without checking the licence or
        // taking the lock.
        if (!offers.Any())
            return result;

        // The licence is checked before the lock is taken, so a licence failure never holds up
        // other manual runs.
        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
        {
            result.Errors.Add(licenseError);
            return result;
        }

        // Waits at most ManualRunWait for the offer lock shared with the refresh and remove
        // actions. On timeout nothing is touched and the caller sees IsBusy.
        if (!await _offerLock.WaitAsync(FnacDartyDefaults.ManualRunWait))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            foreach (var (account, accountOffers) in await GroupByAccountAsync(offers))
            {
                //process in-flight batches first, so that already submitted offers are not submitted twice
                await ProcessBatchResultsAsync(account, accountOffers.Select(offer => offer.BatchId)
                    .Where(id => !string.IsNullOrEmpty(id)).ToList());

                // reload, the batch results job may have changed their state
                var freshOffers = await _offerService.GetOffersByIdsAsync(accountOffers.Select(offer => offer.Id).ToList());
                // Each row is flagged as forced so that UploadOfferRowsAsync sends it even when
                // its data has not changed.
                var toSend = new List<(FnacDartyOffer offer, bool forced)>();

                foreach (var offer in freshOffers)
                {
                    // An offer still carrying a batch id after batch processing is still in
                    // flight. It is counted as skipped rather than submitted a second time.
                    if (!string.IsNullOrEmpty(offer.BatchId))
                    {
                        result.Skipped++;
                        continue;
                    }

                    if (offer.Status == FnacDartyOfferStatus.Active)
                    {
                        //force an update, even when the offer data did not change. The hash is reset
                        offer.DataHash = null;
                        offer.SubmittedOnUtc = null;
                    }
                    else
                    {
                        // Any offer that is not Active is put back to Pending with zero attempts
                        // and no scheduled retry, so the retry limit starts over.
                        offer.Status = FnacDartyOfferStatus.Pending;
                        offer.Attempts = 0;
                        offer.NextAttemptOnUtc = null;
                    }

                    // The reset is saved before the size check and the upload, so it persists even
                    // when this account's rows end up not being sent.
                    await _offerService.UpdateOfferAsync(offer);
                    toSend.Add((offer, forced: true));
                }

                // The cap applies per account and is all-or-nothing. For example, with a cap of
                // 100 and 120 rows, nothing is sent and Skipped grows by 120, although the rows
                // stay reset in the database.
                if (toSend.Count > FnacDartyDefaults.MaxRowsPerAdminRequest)
                {
                    result.Skipped += toSend.Count;
                    continue;
                }

                // UploadOfferRowsAsync adds its outcomes to the same result object.
                await UploadOfferRowsAsync(account, toSend, result);
            }
        }
        finally
        {
            // Released in finally so that an exception in any account group cannot leave the lock
            // held for later manual or queued runs.
            _offerLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Uploads immediately the offers of a product, enqueuing them first
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    /// <param name="productId">Product identifier</param>
    /// <returns>Result of the operation</returns>
    public virtual async Task<FnacDartyRunResult> UploadProductNowAsync(int accountId, int productId)
    {
        // The enqueue count is discarded. Its errors are kept and merged into the upload result
        // below.
        var (_, errors) = await EnqueueProductsAsync(accountId, new List<int> { productId });

        // Removed rows and skipped-product marker rows are dropped so that only real offers of the
        // product reach the upload.
        var offers = (await _offerService.GetOffersByProductAsync(productId, accountId))
            .Where(offer => offer.Status != FnacDartyOfferStatus.Removed && !IsSkippedProductMarker(offer)).ToList();

        var result = await UploadOffersNowAsync(offers.Select(offer => offer.Id).ToList());

        // Enqueue errors are added after the upload, so the result reports both stages, and the
        // upload's own errors come first.
        foreach (var error in errors)
            result.Errors.Add(error);

        return result;
    }

    /// <summary>
    /// Refreshes the state of the specified offers, reading the offer catalogue of FnacDarty
    /// </summary>
    /// <param name="offerIds">Offer identifiers</param>
    /// <returns>Result of the operation</returns>
    public virtual async Task<FnacDartyRunResult> RefreshOffersNowAsync(IList<int> offerIds)
    {
        var result = new FnacDartyRunResult();

        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
        {
            result.Errors.Add(licenseError);
            return result;
        }

        // Marker rows are excluded and the list is cut at MaxRowsPerAdminRequest. Unlike the
        // upload, the ids beyond the cap are left out instead of skipping the whole account group.
        var offers = (await _offerService.GetOffersByIdsAsync(offerIds))
            .Where(offer => !IsSkippedProductMarker(offer)).Take(FnacDartyDefaults.MaxRowsPerAdminRequest).ToList();
        // Skipped counts every requested id that was not kept. For example, 5 ids with one unknown
        // id and one marker row give 5 - 3 = 2.
        result.Skipped = offerIds.Count - offers.Count;

        if (!await _offerLock.WaitAsync(FnacDartyDefaults.ManualRunWait))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            foreach (var (account, accountOffers) in await GroupByAccountAsync(offers))
            {
                //process in-flight batches first
                await ProcessBatchResultsAsync(account, accountOffers.Select(offer => offer.BatchId)
                    .Where(id => !string.IsNullOrEmpty(id)).ToList());

                //reload, the batch results job may have changed their state
                var freshOffers = await _offerService.GetOffersByIdsAsync(accountOffers.Select(offer => offer.Id).ToList());

                foreach (var offer in freshOffers)
                {
                    result.Processed++;

                    try
                    {
                        // Looks the offer up in the marketplace catalogue by its reference, one
                        // request per offer.
                        var (response, page) = await _fnacDartyHttpClient.QueryOffersAsync(account, 1, 1, offer.Reference);
                        if (!response.IsSuccess)
                        {
                            result.Failed++;
                            await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                                $"Refresh failed for offer {GetOfferText(offer)}: {response.Error}", response.FormatDetails(),
                                0, offer.ProductId, offer.Ean);
                            continue;
                        }

                        // The catalogue item must carry the offer reference as its seller SKU,
                        // compared after trimming and ignoring case. Any other item returned is
                        // treated as not found.
                        var item = page.Items.FirstOrDefault(item =>
                            string.Equals(item.SellerSku?.Trim(), offer.Reference, StringComparison.InvariantCultureIgnoreCase));

                        if (item is not null)
                        {
                            // The catalogue state is copied onto the local record and saved, which
                            // counts as a success.
                            ApplyCatalogueOffer(offer, item);
                            await _offerService.UpdateOfferAsync(offer);
                            result.Succeeded++;
                            continue;
                        }

                        // A missing item only matters for an offer believed to be live, meaning
                        // Submitted or Active with no batch pending. Such an offer is marked not
                        // found and logged, while any other missing offer is just skipped.
                        if (string.IsNullOrEmpty(offer.BatchId) &&
                            offer.Status is FnacDartyOfferStatus.Submitted or FnacDartyOfferStatus.Active)
                        {
                            await MarkOfferNotFoundAsync(offer);
                            await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Warning,
                                $"Offer {GetOfferText(offer)} is no longer visible on FnacDarty, it will be re-submitted",
                                response.FormatDetails(), 0, offer.ProductId, offer.Ean);
                            result.Succeeded++;
                        }
                        else
                        {
                            result.Skipped++;
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failure on one offer is logged and counted, and the loop continues
                        // with the next offer.
                        result.Failed++;
                        await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                            $"Refresh failed for offer {GetOfferText(offer)}: {exception.Message}", exception.ToString(),
                            0, offer.ProductId, offer.Ean);
                    }
                }
            }
        }
        finally
        {
            _offerLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Removes the specified offers at FnacDarty
    /// </summary>
    /// <param name="offerIds">Offer identifiers</param>
    /// <returns>Result of the operation</returns>
    public virtual async Task<FnacDartyRunResult> RemoveOffersAsync(IList<int> offerIds)
    {
        var result = new FnacDartyRunResult();

        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
        {
            result.Errors.Add(licenseError);
            return result;
        }

        var allOffers = await _offerService.GetOffersByIdsAsync(offerIds);
        // Offers already Removed are excluded before the cap, and the excluded ones count toward
        // Skipped below.
        var offers = allOffers.Where(offer => offer.Status != FnacDartyOfferStatus.Removed)
            .Take(FnacDartyDefaults.MaxRowsPerAdminRequest).ToList();
        result.Skipped = offerIds.Count - offers.Count;

        if (!await _offerLock.WaitAsync(FnacDartyDefaults.ManualRunWait))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            foreach (var (account, accountOffers) in await GroupByAccountAsync(offers))
            {
                var toDelete = new List<FnacDartyOffer>();

                foreach (var offer in accountOffers)
                {
                    result.Processed++;

                    if (!IsOfferedOnFnacDarty(offer) || IsSkippedProductMarker(offer))
                    {
                        //never offered marketplace offers, just remove the local record
                        offer.Status = FnacDartyOfferStatus.Removed;
                        offer.NextAttemptOnUtc = null;
                        await _offerService.UpdateOfferAsync(offer);
                        result.Succeeded++;
                        continue;
                    }

                    // Only offers live on the marketplace go into the delete request for this
                    // account.
                    toDelete.Add(offer);
                }

                if (!toDelete.Any())
                    continue;

                // All rows of the account go in one request built by BuildDeleteOffer, and the
                // marketplace returns a batch id for it.
                var (requestResponse, batchId) = await _fnacDartyHttpClient
                    .UpdateOffersAsync(account, toDelete.Select(FnacDartyOfferBuilder.BuildDeleteOffer).ToList());

                // If the request fails, no row is marked removed. Each row keeps its status and
                // gets the error text, truncated to 4000 characters, and all of them count as
                // failed.
                if (!requestResponse.IsSuccess)
                {
                    result.Failed += toDelete.Count;
                    foreach (var offer in toDelete)
                    {
                        var error = $"Remove error: {requestResponse.Error}";
                        offer.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
                        await _offerService.UpdateOfferAsync(offer);
                    }

                    await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                        $"{toDelete.Count} offer(s) could not be removed: {requestResponse.Error}", requestResponse.FormatDetails());
                    continue;
                }

                // One timestamp is shared by every row of the batch.
                var utcNow = DateTime.UtcNow;

                foreach (var offer in toDelete)
                {
                    // Rows are marked Removed at once and tied to the batch id, so later batch
                    // result processing can match the outcome to them. The hash, last price,
                    // stock, error and attempt state from the earlier listing are cleared.
                    offer.Status = FnacDartyOfferStatus.Removed;
                    offer.BatchId = batchId;
                    offer.BatchSentOnUtc = utcNow;
                    offer.DataHash = null;
                    offer.LastPrice = null;
                    offer.LastStock = null;
                    offer.LastError = null;
                    offer.Attempts = 0;
                    offer.NextAttemptOnUtc = null;

                    await _offerService.UpdateOfferAsync(offer);
                }

                result.Succeeded += toDelete.Count;

                // The log entry lists the offer references and is tagged with the batch id.
                await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Information,
                    $"{toDelete.Count} offer(s) removed, batch {batchId}, EANs: {string.Join(", ", toDelete.Select(offer => offer.Reference))}",
                    requestResponse.FormatDetails(), 0, 0, batchId);
            }
        }
        finally
        {
            _offerLock.Release();
        }

        return result;
    }

    #endregion
}

/*
 * Pushes pending offers to the marketplace and keeps the local offer table in line with the
 * marketplace catalogue. UploadOffersAsync holds a process-wide semaphore for the whole run and
 * checks the licence. For each active account, it settles finished batches and queues automatic
 * offers. It then uploads due offers, topped up with changed ones, and may trigger a catalogue
 * pass. RunCataloguePassAsync reads the marketplace offers page by page. It refreshes rows whose
 * reference is known, and links unknown references to products by inserting new active rows. Only
 * after reading every page does it flag unseen active offers as missing. GroupByAccountAsync pairs
 * offers with their active accounts.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    #region Utilities

    /// <summary>
    /// Returns the counters and the error of the failed page, if any. The seen set collects the ids
    /// of every row refreshed or linked during this pass, and the removal step uses it.
    /// </summary>
    protected virtual async Task<(int Refreshed, int Linked, int Removed, int Unknown, string Error)> RunCataloguePassAsync(FnacDartyAccount account)
    {
        var refreshed = 0;
        var linked = 0;
        var removed = 0;
        var unknown = 0;
        var complete = false;
        string error = null;
        var lines = new List<string>();
        var seen = new HashSet<int>();
        var page = 1;

        // Paging stops at MaxOfferPagesPerPass even if the marketplace reports more pages.
        while (page <= FnacDartyDefaults.MaxOfferPagesPerPass)
        {
            var (response, result) = await _fnacDartyHttpClient.QueryOffersAsync(account,
                page,
                FnacDartyDefaults.OffersPageSize);

            // A failed page stops the loop with complete still false, so no offer is flagged
            // missing on a partial read.
            if (!response.IsSuccess)
            {
                error = response.Error;
                await _logService.LogAsync(account,
                    FnacDartyLogType.Offer,
                    FnacDartyLogLevel.Warning,
                    $"Catalogue Fnac Marketplace page {page} non lue : {response.Error}",
                    response.FormatDetails());

                break;
            }

            // Marketplace items without a seller SKU are ignored.
            var infos = result.Items.Where(i => !string.IsNullOrWhiteSpace(i.SellerSku)).ToList();

            // One lookup per page loads the local rows for all trimmed SKUs on that page.
            var localOffers = await _offerService.GetOffersByReferencesAsync(account.Id,
                infos.Select(i => i.SellerSku.Trim()).ToList());

            // Local rows are keyed by reference case-insensitively, and the first row wins on
            // duplicates.
            var rows = localOffers
                .GroupBy(x => x.Reference, StringComparer.InvariantCultureIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase);

            foreach (var info in infos)
            {
                var reference = info.SellerSku.Trim();

                // For a known reference, the row is refreshed from the marketplace values and
                // counted as refreshed.
                if (rows.TryGetValue(reference, out var row))
                {
                    ApplyCatalogueOffer(row, info);

                    await _offerService.UpdateOfferAsync(row);

                    seen.Add(row.Id);
                    refreshed++;

                    continue;
                }

                // An unknown reference is resolved to a store-mapped product. Failing that, it is
                // counted as unknown and listed in the log details.
                var (product, combination) = await FindProductByReferenceAsync(account, reference,
                    checkStore: true);

                if (product == null)
                {
                    unknown++;

                    lines.Add(
                        $"Offre marketplace sans fiche nopCommerce : référence {reference}, produit \"{info.ProductName}\" (FnacId {info.ProductFnacId}).");

                    continue;
                }

                // Any offer row for the same account, product and combination, with 0 standing for
                // no combination, blocks a new link.
                var existingOffer = await _offerService.GetOfferAsync(account.Id, product.Id, combination?.Id ?? 0);

                // Un marqueur peut exister pour un produit déjà relié par SKU/EAN : le retirer.
                if (IsSkippedProductMarker(existingOffer))
                {
                    await _offerService.DeleteOfferAsync(existingOffer);
                    existingOffer = null;
                }

                // Une déclaration existe déjà pour ce produit :
                // ne pas la doubler par une liaison catalogue.
                if (existingOffer != null)
                {
                    unknown++;

                    lines.Add(
                        $"Offre marketplace sans fiche nopCommerce : référence {reference}, produit \"{info.ProductName}\" (nop#{product.Id}), déclaration déjà présente {existingOffer.Reference}");

                    continue;
                }

                // The product EAN is used unless it is empty or another offer of the account
                // already uses it. Otherwise a value is built from LinkedEanPrefix plus the
                // marketplace offer id, or the reference when that id is null, and cut to 50
                // characters.
                var ean = _offerBuilder.GetEan(product, combination);

                if (string.IsNullOrEmpty(ean) ||
                    await _offerService.GetOfferByEanAsync(account.Id, ean) != null)
                {
                    ean = CommonHelper.EnsureMaximumLength(
                        FnacDartyDefaults.LinkedEanPrefix + (info.OfferFnacId ?? reference), 50);
                }

                var utcNow = DateTime.UtcNow;

                // The linked row starts as Active, with no data hash and no submission time,
                // because it was found online rather than sent.
                row = new FnacDartyOffer
                {
                    AccountId = account.Id,
                    ProductId = product.Id,
                    CombinationId = combination?.Id ?? 0,
                    Ean = ean,
                    Reference = reference,
                    Status = FnacDartyOfferStatus.Active,
                    DataHash = null,
                    SubmittedOnUtc = null,
                    CreatedOnUtc = utcNow,
                    UpdatedOnUtc = utcNow
                };

                ApplyCatalogueOffer(row, info);

                // Last price and stock take the marketplace values, which are the ones currently
                // published.
                row.LastPrice = info.Price;
                row.LastStock = info.Quantity;

                await _offerService.InsertOfferAsync(row);

                // Storing the new row under its reference means a repeated SKU later on the same
                // page refreshes this row instead of inserting a second one.
                rows[reference] = row;

                // The row id is read after the insert.
                seen.Add(row.Id);
                linked++;
            }

            // The pass is complete when the current page reaches TotalPaging or an empty page
            // comes back. With three pages in total, reading page 3 completes it.
            if (page >= result.TotalPaging || !result.Items.Any())
            {
                complete = true;

                break;
            }

            page++;
        }

        // Removal runs only after a full read. It skips offers seen in this pass, offers still
        // tagged with a batch, and offers submitted or updated within the grace period.
        if (complete)
        {
            var utcNow = DateTime.UtcNow;
            var graceUtc = utcNow.Add(-FnacDartyDefaults.NewOfferGracePeriod);
            var activeOffers = await _offerService.GetActiveOffersAsync(account.Id);

            foreach (var offer in activeOffers)
            {
                if (seen.Contains(offer.Id) || !string.IsNullOrEmpty(offer.BatchId))
                {
                    continue;
                }

                // A null SubmittedOnUtc makes its comparison false, so it does not hold the offer
                // back on its own.
                if (offer.SubmittedOnUtc > graceUtc || offer.UpdatedOnUtc > graceUtc)
                {
                    continue;
                }

                await MarkOfferNotFoundAsync(offer);

                removed++;

                lines.Add($"{GetOfferText(offer)} : offre marketplace absente du portail, nop#{offer.ProductId}.");
            }
        }
        else if (string.IsNullOrEmpty(error))
        {
            lines.Add($"Catalogue supérieur à {FnacDartyDefaults.MaxOfferPagesPerPass * FnacDartyDefaults.OffersPageSize} offres : passe reportée.");
        }

        // The log level is Warning after a page error, Information when offers are unknown or
        // missing, and Debug otherwise. The details keep at most 1000 lines.
        await _logService.LogAsync(account,
            FnacDartyLogType.Offer,
            !string.IsNullOrEmpty(error)
                ? FnacDartyLogLevel.Warning
                : unknown > 0 || removed > 0
                    ? FnacDartyLogLevel.Information
                    : FnacDartyLogLevel.Debug,
            $"Catalogue Fnac Marketplace : {refreshed} offre(s) rafraîchie(s), {linked} liée(s), {removed} absente(s), {unknown} inconnue(s).",
            lines.Any() ? string.Join(Environment.NewLine, lines.Take(1000)) : null);

        return (refreshed, linked, removed, unknown, error);
    }

    /// <summary>
    /// Offers whose account is not among the active accounts are dropped. Groups follow the order
    /// in which each account first appears in the list.
    /// </summary>
    protected virtual async Task<IList<(FnacDartyAccount Account, IList<FnacDartyOffer> Offers)>> GroupByAccountAsync(IList<FnacDartyOffer> offers)
    {
        var groups = new List<(FnacDartyAccount Account, IList<FnacDartyOffer> Offers)>();

        var accounts = (await GetActiveAccountsAsync(null, null))
            .ToDictionary(account => account.Id);

        foreach (var group in offers.GroupBy(offer => offer.AccountId))
        {
            if (accounts.TryGetValue(group.Key, out var account))
            {
                groups.Add((account, group.ToList()));
            }
        }

        return groups;
    }

    #endregion

    #region Methods

    /// <summary>
    /// With waitForRun false, the lock wait is zero, so a concurrent run returns at once with
    /// IsBusy set. Otherwise it waits up to ManualRunWait.
    /// </summary>
    public virtual async Task<FnacDartyRunResult> UploadOffersAsync(int? accountId = null, bool waitForRun = false)
    {
        var result = new FnacDartyRunResult();

        if (!await _offerLock.WaitAsync(waitForRun ? FnacDartyDefaults.ManualRunWait : TimeSpan.Zero))
        {
            result.IsBusy = true;

            return result;
        }

        try
        {
            // A licence error stops the run before any account is processed; the finally block
            // still releases the lock.
            var licenseError = await CheckLicenseAsync();

            if (!string.IsNullOrEmpty(licenseError))
            {
                result.Errors.Add(licenseError);

                return result;
            }

            var settings = await LoadSettingsAsync();

            foreach (var account in await GetActiveAccountsAsync(accountId, null))
            {
                try
                {
                    // Settling batch results first clears the batch tag of finished offers before
                    // the selection below reads them.
                    await ProcessBatchResultsAsync(account, null);

                    if (account.OfferMode == OfferMode.Automatic)
                    {
                        await EnqueueAutomaticAsync(account);
                    }

                    // The limit is at least 1 even when OffersPerRun is zero or negative.
                    var limit = Math.Max(1, settings.OffersPerRun);

                    var pendingOffers = await _offerService.GetOffersToUploadAsync(account.Id, DateTime.UtcNow, limit);

                    // Due offers go first, flagged Forced. Changed offers fill the rest, unforced
                    // and skipped by id if already selected. With a limit of 50 and 30 due offers,
                    // up to 20 changed offers are added.
                    var offers = pendingOffers
                        .Select(offer => (Offer: offer, Forced: true))
                        .ToList();

                    if (offers.Count < limit)
                    {
                        var changedOffers = await _offerService.GetChangedOffersAsync(account.Id, limit - offers.Count);

                        offers.AddRange(changedOffers
                            .Where(offer => offers.All(item => item.Offer.Id != offer.Id))
                            .Select(offer => (Offer: offer, Forced: false)));
                    }

                    await UploadOfferRowsAsync(account, offers, result);

                    var utcNow = DateTime.UtcNow;

                    // An in-memory timestamp per account throttles the stored due check. The first
                    // run after startup always reaches that check.
                    var due = !_lastCataloguePassTimes.TryGetValue(account.Id, out var lastPassUtc) ||
                        lastPassUtc < utcNow.Add(-FnacDartyDefaults.MinCataloguePassInterval);

                    if (due)
                    {
                        due = await _offerService.IsCataloguePassDueAsync(account.Id,
                            utcNow.Add(-FnacDartyDefaults.CataloguePassInterval));
                    }

                    if (due)
                    {
                        // The timestamp is set before the pass runs, so a pass that throws is not
                        // retried until MinCataloguePassInterval has passed.
                        _lastCataloguePassTimes[account.Id] = utcNow;

                        await RunCataloguePassAsync(account);
                    }
                }
                catch (Exception exception)
                {
                    // A failure on one account is recorded and logged, and the loop moves on to
                    // the next account.
                    result.Errors.Add(account.Name + " : " + exception.Message);

                    await _logService.LogAsync(account,
                        FnacDartyLogType.Offer,
                        FnacDartyLogLevel.Error,
                        "Envoi des offres Fnac Marketplace du compte " + account.Name + " en échec : " + exception.Message,
                        exception.ToString());
                }
            }
        }
        finally
        {
            // Releasing in finally frees the lock on every exit, including the licence return.
            _offerLock.Release();
        }

        return result;
    }

    #endregion
}

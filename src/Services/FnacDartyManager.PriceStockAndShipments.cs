using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    #region Orders

    /// <summary>
    /// Re-queues the selected orders for a fresh import pass: skipped or failed records that
    /// have no NopCommerce order yet are deleted with their lines, so the next import picks them up again.
    /// </summary>
    /// <returns>Count of orders re-queued.</returns>
    public virtual async Task<int> RetryImportAsync(IList<int> recordIds)
    {
        var queued = 0;

        foreach (var record in await _fnacDartyOrderService.GetByIdsAsync(recordIds))
        {
            // Only orders without a NopCommerce order yet can be re-imported.
            if (record.OrderId > 0)
            {
                continue;
            }

            // A failed import counts right along with a skipped one.
            switch (record.ImportStatus)
            {
                case FnacDartyOrderImportStatus.Skipped:
                case FnacDartyOrderImportStatus.Failed:
                    await _fnacDartyOrderService.DeleteAsync(record);
                    queued++;
                    break;
            }
        }

        return queued;
    }

    /// <summary>
    /// Deletes the personal data of imported orders past the retention period (GDPR): the
    /// billing and shipping addresses of the NopCommerce order are cleared and the import
    /// record is stamped as cleaned.
    /// </summary>
    public virtual async Task DeletePersonalDataAsync()
    {
        var settings = await LoadSettingsAsync();
        if (settings.PiiRetentionDays <= 0)
        {
            // Retention disabled: nothing stored gets automatically deleted.
            return;
        }

        // One batch per run: the next run picks up what is left.
        var cutoff = DateTime.UtcNow.AddDays(-settings.PiiRetentionDays);
        var records = await _fnacDartyOrderService.GetOrdersForPiiCleanupAsync(cutoff, FnacDartyDefaults.PiiCleanupBatchSize);
        if (!records.Any())
        {
            return;
        }

        foreach (var record in records)
        {
            var order = await _orderService.GetOrderByIdAsync(record.OrderId);
            if (order != null)
            {
                await WipeAddressAsync(order.BillingAddressId);
                await WipeAddressAsync(order.ShippingAddressId);
            }

            record.PiiDeletedOnUtc = DateTime.UtcNow;
            await _fnacDartyOrderService.UpdateAsync(record);
        }

        await _logService.LogAsync(null, FnacDartyLogType.General, FnacDartyLogLevel.Information,
            $"GDPR: anonymised personal data on {records.Count} order(s) older than {settings.PiiRetentionDays} day(s).");
    }

    #endregion

    #region Price & Stock

    /// <summary>Pushes price/stock to Fnac for every account with pending offers.</summary>
    /// <param name="accountId">Target account (<c>null</c> = all active accounts with offer updates on).</param>
    /// <param name="waitForRun">Whether to wait for a run in progress (manual actions).</param>
    public virtual async Task<FnacDartyRunResult> SyncPriceStockAsync(int? accountId = null, bool waitForRun = false)
    {
        var result = new FnacDartyRunResult();
        if (!await _priceStockLock.WaitAsync(waitForRun ? FnacDartyDefaults.ManualRunWait : TimeSpan.Zero))
        {
            result.IsBusy = true;

            return result;
        }

        try
        {
            var license = await CheckLicenseAsync();
            if (!string.IsNullOrEmpty(license))
            {
                result.Errors.Add(license);

                return result;
            }

            var settings = await LoadSettingsAsync();
            var accounts = await GetActiveAccountsAsync(accountId, account => account.UploadPrices || account.UploadStock);

            foreach (var account in accounts)
            {
                try
                {
                    // Pick up the outcomes of earlier uploads first.
                    await ProcessBatchResultsAsync(account, null);

                    await UpdateFnacPricesAsync(account, null, Math.Max(1, settings.PriceStockPerRun), false, result);
                }
                catch (Exception ex)
                {
                    result.Errors.Add(account.Name + ": " + ex.Message);
                    await _logService.LogAsync(account, FnacDartyLogType.PriceStock, FnacDartyLogLevel.Error,
                        $"Price/stock update failed for {account.Name}: {ex.Message}", ex.ToString());
                }
            }
        }
        finally
        {
            _priceStockLock.Release();
        }

        return result;
    }

    /// <summary>Pushes immediate price/stock for specific offers (admin action).</summary>
    public virtual async Task<FnacDartyRunResult> SyncPriceStockNowAsync(IList<int> offerIds)
    {
        var result = new FnacDartyRunResult();

        var license = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(license))
        {
            result.Errors.Add(license);

            return result;
        }

        var offers = (await _offerService.GetOffersByIdsAsync(offerIds))
            .Where(offer => offer.Status == FnacDartyOfferStatus.Active)
            .Take(FnacDartyDefaults.MaxRowsPerAdminRequest)
            .ToList();

        result.Skipped = offerIds.Count - offers.Count;
        if (!await _priceStockLock.WaitAsync(FnacDartyDefaults.ManualRunWait))
        {
            result.IsBusy = true;

            return result;
        }

        try
        {
            foreach (var group in await GroupByAccountAsync(offers))
            {
                var (account, accountOffers) = group;
                if (!account.UploadPrices && !account.UploadStock)
                {
                    result.Errors.Add($"{account.Name}: price and stock updates are disabled.");

                    continue;
                }

                // "Force" must not ride on a batch still unsettled at Fnac: the outcomes of the
                // offers' batches are picked up first, and offers still in a batch are skipped.
                await ProcessBatchResultsAsync(account, accountOffers
                    .Select(offer => offer.BatchId)
                    .Where(id => !string.IsNullOrEmpty(id))
                    .ToList());

                var pending = (await _offerService.GetOffersByIdsAsync(accountOffers.Select(offer => offer.Id).ToList()))
                    .Where(offer => offer.Status == FnacDartyOfferStatus.Active && string.IsNullOrEmpty(offer.BatchId))
                    .ToList();

                result.Skipped += accountOffers.Count - pending.Count;
                if (pending.Any())
                {
                    await UpdateFnacPricesAsync(account, pending, pending.Count, true, result);
                }
            }
        }
        finally
        {
            _priceStockLock.Release();
        }

        return result;
    }

    #endregion

    #region Shipments

    /// <summary>Tracking number of a shipment, trimmed and bounded to the Fnac limit.</summary>
    protected static string GetTrackingNumber(Shipment shipment)
    {
        return string.IsNullOrWhiteSpace(shipment?.TrackingNumber)
            ? null
            : CommonHelper.EnsureMaximumLength(shipment.TrackingNumber.Trim(),
                FnacDartyDefaults.MaxTrackingNumberLength);
    }

    protected virtual async Task FailShipmentAsync(FnacDartyOrder record, string error)
    {
        var settings = await LoadSettingsAsync();
        record.ShipmentAttempts++;
        record.LastError = CommonHelper.EnsureMaximumLength(error, 4000);

        if (record.ShipmentAttempts >= Math.Max(1, settings.MaxAttempts))
        {
            record.ShipmentStatus = FnacDartyShipmentStatus.Abandoned;
            record.NextShipmentAttemptOnUtc = null;

            // Worth saying in the order's own history: an abandoned shipment is the one
            // fulfilment failure the owner only finds out about by looking for it.
            await AddOrderNoteAsync(record.OrderId,
                $"⚠️ Fnac: shipment abandoned after {record.ShipmentAttempts} attempt(s) — {error}. The shipment tracker no longer retries this one; fulfil, cancel or refund it on Fnac and reset its status here if it still has to be sent.");
        }
        else
        {
            record.ShipmentStatus = FnacDartyShipmentStatus.Failed;
            record.NextShipmentAttemptOnUtc = DateTime.UtcNow.Add(GetRetryDelay(record.ShipmentAttempts));
        }

        await _fnacDartyOrderService.UpdateAsync(record);
    }

    /// <summary>
    /// Queues shipments instead of calling Fnac synchronously, so the order/shipment processing flow
    /// does not wait for the marketplace. Sending happens asynchronously later; only a tracking number
    /// set late on lines already confirmed as shipped is sent at once.
    /// </summary>
    public virtual async Task QueueShipmentAsync(Shipment shipment)
    {
        if (shipment is not { ShippedDateUtc: not null })
        {
            return;
        }

        var record = await _fnacDartyOrderService.GetByOrderIdAsync(shipment.OrderId);
        if (record == null || record.ImportStatus != FnacDartyOrderImportStatus.Imported
            || record.ShipmentStatus == FnacDartyShipmentStatus.NotRequired)
        {
            return;
        }

        var account = await _accountService.GetAccountByIdAsync(record.AccountId);
        if (account is not { UploadShipments: true })
        {
            return;
        }

        record.ShipmentStatus = FnacDartyShipmentStatus.Pending;
        record.ShipmentAttempts = 0;
        record.NextShipmentAttemptOnUtc = null;

        await _fnacDartyOrderService.UpdateAsync(record);

        await AddTrackingInfoToFnacDartyOrderAsync(shipment);
    }

    /// <summary>Sends the pending Fnac shipments for every account (or one account).</summary>
    /// <param name="accountId">Target account (<c>null</c> = all).</param>
    /// <param name="waitForRun">Whether to wait for a run in progress (manual actions).</param>
    public virtual async Task<FnacDartyRunResult> SendShipmentsAsync(int? accountId = null, bool waitForRun = false)
    {
        var result = new FnacDartyRunResult();
        if (!await _shipmentLock.WaitAsync(waitForRun ? FnacDartyDefaults.ManualRunWait : TimeSpan.Zero))
        {
            result.IsBusy = true;

            return result;
        }

        try
        {
            var license = await CheckLicenseAsync();
            if (!string.IsNullOrEmpty(license))
            {
                result.Errors.Add(license);

                return result;
            }

            var accounts = await GetActiveAccountsAsync(accountId, account => account.UploadShipments);

            foreach (var account in accounts)
            {
                try
                {
                    var records = await _fnacDartyOrderService
                        .GetOrdersForShipmentAsync(account.Id, DateTime.UtcNow, FnacDartyDefaults.ShipmentBatchSize);

                    foreach (var record in records)
                    {
                        result.Processed++;
                        try
                        {
                            var (confirmed, failure) = await TryShipAsync(record, account);
                            if (!string.IsNullOrEmpty(failure))
                            {
                                result.Failed++;

                                continue;
                            }

                            if (confirmed > 0)
                            {
                                result.Succeeded++;
                            }
                            else
                            {
                                result.Skipped++;
                            }
                        }
                        catch (Exception exception)
                        {
                            result.Failed++;
                            await FailShipmentAsync(record, exception.Message);
                            await _logService.LogAsync(account, FnacDartyLogType.Shipment, FnacDartyLogLevel.Error,
                                $"Shipment {record.FnacOrderId} failed: {exception.Message}", exception.ToString(),
                                record.OrderId, 0, record.FnacOrderId);
                        }
                    }
                }
                catch (Exception exception)
                {
                    result.Errors.Add(account.Name + ": " + exception.Message);
                    await _logService.LogAsync(account, FnacDartyLogType.Shipment, FnacDartyLogLevel.Error,
                        $"Shipment sending failed for {account.Name}: {exception.Message}", exception.ToString());
                }
            }
        }
        finally
        {
            _shipmentLock.Release();
        }

        return result;
    }

    /// <summary>Sends the selected shipment rows right away (admin action).</summary>
    public virtual async Task<FnacDartyRunResult> SendShipmentsNowAsync(IList<int> recordIds)
    {
        var result = new FnacDartyRunResult();

        var license = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(license))
        {
            result.Errors.Add(license);

            return result;
        }

        var records = (await _fnacDartyOrderService.GetByIdsAsync(recordIds))
            .Where(record => record.OrderId > 0 && record.ImportStatus == FnacDartyOrderImportStatus.Imported && record.ShipmentStatus != FnacDartyShipmentStatus.NotRequired)
            .Take(FnacDartyDefaults.MaxRowsPerAdminRequest)
            .ToList();

        result.Skipped = recordIds.Count - records.Count;
        if (!await _shipmentLock.WaitAsync(FnacDartyDefaults.ManualRunWait))
        {
            result.IsBusy = true;

            return result;
        }

        try
        {
            var accounts = (await GetActiveAccountsAsync(null, null)).ToDictionary(account => account.Id);
            foreach (var record in records)
            {
                // Records of disabled (or deleted) accounts are skipped.
                if (!accounts.TryGetValue(record.AccountId, out var account))
                {
                    result.Skipped++;
                    continue;
                }

                result.Processed++;

                // A manual "try again" should not hit the attempt cap left by earlier runs.
                record.ShipmentAttempts = 0;

                try
                {
                    var (confirmed, failure) = await TryShipAsync(record, account);
                    if (!string.IsNullOrEmpty(failure))
                    {
                        result.Failed++;
                        result.Errors.Add($"{record.FnacOrderId}: {failure}");

                        continue;
                    }

                    if (confirmed > 0)
                    {
                        result.Succeeded++;
                    }
                    else
                    {
                        result.Skipped++;
                    }
                }
                catch (Exception exception)
                {
                    result.Failed++;
                    result.Errors.Add($"{record.FnacOrderId}: {exception.Message}");
                    await FailShipmentAsync(record, exception.Message);
                }
            }
        }
        finally
        {
            _shipmentLock.Release();
        }

        return result;
    }

    #endregion
}

/*
 * Pulls marketplace orders for each account and, depending on each order's marketplace state,
 * records it, accepts it or creates a nopCommerce order for it. ImportOrdersAsync takes a
 * semaphore, checks the license and calls ImportAccountOrdersAsync for each selected account. That
 * method pages through orders from the account cursor onward, hands each one with its stored
 * record to ProcessOrderAsync, then runs ReconcileOrdersAsync, which re-queries due tracked orders
 * by id and feeds them back to ProcessOrderAsync. All counters and errors go into the one shared
 * FnacDartyRunResult.
 */
using System.Globalization;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    #region Order import - process each order info and insert or update the nop order.

    /// <summary>
    /// Processes one Fnac order info and imports, accepts or updates the matching nopCommerce order.
    /// </summary>
    /// <param name="account">Fnac account.</param>
    /// <param name="info">Fnac order info.</param>
    /// <param name="record">Existing tracking record, if any.</param>
    /// <param name="result">Import run result.</param>
    /// <returns>True when processing failed and should be written off.</returns>
    protected virtual async Task<bool> ProcessOrderAsync(FnacDartyAccount account, OrderInfo info, FnacDartyOrder record, FnacDartyRunResult result)
    {
        // A blank id is dropped before Processed is counted, so it changes no counter and is never
        // reported as a failure.
        if (string.IsNullOrWhiteSpace(info.OrderId))
            return false;

        // The trimmed id is used for logging and for the lookup in the catch block.
        var fnacOrderId = info.OrderId.Trim();
        var state = info.State;
        result.Processed++;

        try
        {
            // Once a nopCommerce order exists, the state branches below are bypassed and only the
            // existing order is updated.
            if (record?.ImportStatus == FnacDartyOrderImportStatus.Imported && record.OrderId > 0)
            {
                await UpdateImportedOrderAsync(account, record, info);
                result.Succeeded++;
                return false;
            }

            // A Skipped record is sticky: later runs only refresh its state and last-seen time and
            // never try to import it again.
            if (record?.ImportStatus == FnacDartyOrderImportStatus.Skipped)
            {
                record.FnacState = state;
                record.LastSeenOnUtc = DateTime.UtcNow;
                await _fnacDartyOrderService.UpdateAsync(record);
                result.Skipped++;

                return false;
            }

            // The start-date filter applies only when both dates are known, so an order without a
            // creation date is never filtered out here.
            if (account.ImportOrdersFromUtc.HasValue && info.CreatedAtUtc.HasValue && info.CreatedAtUtc.Value < account.ImportOrdersFromUtc.Value)
            {
                // The date is formatted with the invariant culture, so the stored message reads
                // the same under any server culture.
                await SaveOrderRecordAsync(account, record, info, FnacDartyOrderImportStatus.Skipped, 0, FnacDartyShipmentStatus.NotRequired,
                    $"Order created before the account orders start date ({account.ImportOrdersFromUtc.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}).");
                result.Skipped++;

                return false;
            }

            if (state == FnacDartyDefaults.OrderStateCreated)
            {
                // No record is saved here, so an order still in the Created state is offered again
                // on every run until auto-accept is turned on or its state moves on.
                if (!account.AutoAcceptOrders)
                {
                    result.Skipped++;
                    return false;
                }

                var (orderRecord, errored) = await AcceptOrderAsync(account, info, record);
                if (errored)
                    result.Failed++;
                else if (orderRecord == null)
                    result.Skipped++;
                else
                    result.Succeeded++;

                // The accept outcome is passed straight up: a null record with no error counts as
                // skipped, and only an error counts as a failure.
                return errored;
            }

            if (state == FnacDartyDefaults.OrderStateAccepted)
            {
                // The first time an order is seen as Accepted, a record and its lines are stored;
                // later sightings only refresh the state and lines and count as skipped.
                if (record?.ImportStatus != FnacDartyOrderImportStatus.Accepted)
                {
                    record = await SaveOrderRecordAsync(account, record, info, FnacDartyOrderImportStatus.Accepted);
                    await SaveOrderLinesAsync(record, info);
                    result.Succeeded++;
                }
                else
                {
                    record.FnacState = state;
                    record.LastSeenOnUtc = DateTime.UtcNow;
                    await _fnacDartyOrderService.UpdateAsync(record);
                    await SaveOrderLinesAsync(record, info);
                    result.Skipped++;
                }

                return false;
            }

            if (state == FnacDartyDefaults.OrderStateToShip || state == FnacDartyDefaults.OrderStateShipped
                || state == FnacDartyDefaults.OrderStateNotReceived || state == FnacDartyDefaults.OrderStateReceived)
            {
                // TryCreateOrderAsync returns the record with its new status, and that status
                // alone picks the counter and whether the caller sees a failure.
                record = await TryCreateOrderAsync(account, record, info);
                switch (record.ImportStatus)
                {
                    case FnacDartyOrderImportStatus.Imported:
                        result.Succeeded++;
                        return false;

                    case FnacDartyOrderImportStatus.Skipped:
                        await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Warning,
                            $"Fnac order {fnacOrderId}: {record.LastError}", null, 0, 0, fnacOrderId);
                        result.Skipped++;
                        return false;

                    // Any status other than Imported or Skipped is treated as an error and returns
                    // true, which stops the account cursor from advancing.
                    default:
                        await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Error,
                            $"Fnac order {fnacOrderId}: {record.LastError}", null, 0, 0, fnacOrderId);
                        result.Failed++;
                        return true;
                }
            }

            record = await SaveOrderRecordAsync(account, record, info, FnacDartyOrderImportStatus.Skipped, 0, FnacDartyShipmentStatus.NotRequired,
                $"{state}: unsupported Fnac order state.");
            await SaveOrderLinesAsync(record, info);

            await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Information,
                $"Fnac order {fnacOrderId}: skipped unsupported state {state}.", null, 0, 0, fnacOrderId);
            result.Skipped++;

            return false;
        }
        catch (Exception exception)
        {
            result.Failed++;

            // The record is reloaded from storage because the local one may be stale or never
            // saved when the exception hit.
            var existing = await _fnacDartyOrderService.GetByFnacOrderIdsAsync(account.Id, [fnacOrderId]);
            var current = existing.Values.FirstOrDefault();
            // A record already linked to a nopCommerce order keeps its status and only gets the
            // error text, so a failed update never downgrades an imported order.
            if (current?.OrderId > 0)
            {
                current.LastError = CommonHelper.EnsureMaximumLength($"Processing failed: {exception.Message}", 4000);
                await _fnacDartyOrderService.UpdateAsync(current);
                await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Error,
                    $"Fnac order {fnacOrderId}: processing failed: {exception.Message}",
                    exception.ToString(), current.OrderId, 0, fnacOrderId);
            }
            else
            {
                // Without a linked order, the record is saved as Failed. When current is null, a
                // new record is created.
                await SaveOrderRecordAsync(account, current, info, FnacDartyOrderImportStatus.Failed, 0, FnacDartyShipmentStatus.NotRequired,
                    exception.Message);
                await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Error,
                    $"Fnac order {fnacOrderId}: {exception.Message}", exception.ToString(), 0, 0, fnacOrderId);
            }

            return true;
        }
    }

    /// <summary>
    /// Re-reads tracked orders that are due for reconciliation and processes them again.
    /// </summary>
    /// <param name="account">Fnac account.</param>
    /// <param name="result">Import run result.</param>
    protected virtual async Task ReconcileOrdersAsync(FnacDartyAccount account, FnacDartyRunResult result)
    {
        // GetOrdersToReconcileAsync receives a threshold of now minus ReconciliationAge and at
        // most MaxReconciliationsPerRun records are processed.
        var orders = await _fnacDartyOrderService.GetOrdersToReconcileAsync(account.Id,
             DateTime.UtcNow.Add(-FnacDartyDefaults.ReconciliationAge), FnacDartyDefaults.MaxReconciliationsPerRun);

        // Records are queried in groups no larger than MaxOrderIdsPerQuery, and each group is
        // asked for one page of that same size.
        foreach (var chunk in orders.Chunk(FnacDartyDefaults.MaxOrderIdsPerQuery))
        {
            var (response, ordersPage) = await _fnacDartyHttpClient.QueryOrdersAsync(account, null, 1, FnacDartyDefaults.MaxOrderIdsPerQuery,
                chunk.Select(record => record.FnacOrderId).ToList());

            if (!response.IsSuccess)
            {
                // On a failed query, each record in the group is saved again unchanged and the
                // group is skipped. The next group is still tried.
                foreach (var record in chunk)
                    await _fnacDartyOrderService.UpdateAsync(record);

                await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Error,
                    $"Order reconciliation failed: {response.Error}", response.FormatDetails());

                continue;
            }

            // Orders are keyed by trimmed id, ignoring case. If the same id appears twice, only
            // the first is kept, so the dictionary build never throws on duplicates.
            var infos = ordersPage.Items.Where(item => !string.IsNullOrWhiteSpace(item.OrderId))
                .GroupBy(item => item.OrderId.Trim(), StringComparer.InvariantCultureIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase);

            foreach (var record in chunk)
            {
                if (infos.TryGetValue(record.FnacOrderId, out var info))
                {
                    // The failure flag returned here is ignored, so errors during reconciliation
                    // never hold back the account cursor.
                    await ProcessOrderAsync(account, info, record, result);
                }
                else
                {
                    // An order missing from the response still gets its last-seen time moved
                    // forward. It gets an order note and a warning log but no status change.
                    record.LastSeenOnUtc = DateTime.UtcNow;
                    await _fnacDartyOrderService.UpdateAsync(record);
                    await AddOrderNoteAsync(record.OrderId,
                        $"Order {record.FnacOrderId} could not be found in the Fnac API during reconciliation. It may have been removed.");

                    await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Warning,
                        $"Fnac order {record.FnacOrderId} could not be found during reconciliation.",
                        response.FormatDetails(), record.OrderId, 0, record.FnacOrderId);
                }
            }
        }
    }

    /// <summary>
    /// Imports the recent Fnac orders of one account and advances the account import cursor.
    /// The cursor only moves forward once a full run finishes without any failed order.
    /// </summary>
    /// <param name="account">Fnac account.</param>
    /// <param name="result">Import run result.</param>
    protected virtual async Task ImportAccountOrdersAsync(FnacDartyAccount account, FnacDartyRunResult result)
    {
        // The start time is taken before any query, so orders created while the run is going on
        // still fall after the cursor saved at the end.
        var runStartUtc = DateTime.UtcNow;
        var hadErrors = false;

        // Overlap window so orders created just around the cursor are never missed.
        var fromUtc = (account.LastOrdersSyncUtc ?? account.ImportOrdersFromUtc ?? account.CreatedOnUtc).Add(-FnacDartyDefaults.OrdersOverlap);

        // Never look back further than the maximum orders age.
        var oldestAllowedUtc = runStartUtc.Add(-FnacDartyDefaults.MaxOrdersAge);
        // The cursor is clamped, so a long-idle account starts at runStartUtc minus MaxOrdersAge
        // rather than at its old cursor.
        if (fromUtc < oldestAllowedUtc)
            fromUtc = oldestAllowedUtc;

        // MaxOrderPagesPerRun caps the page count, so one run cannot page forever.
        for (var page = 1; page <= FnacDartyDefaults.MaxOrderPagesPerRun; page++)
        {
            var (response, ordersPage) = await _fnacDartyHttpClient.QueryOrdersAsync(account, fromUtc, page, FnacDartyDefaults.OrdersPageSize, null);
            // A failed page query stops paging for this account but still lets reconciliation run.
            // hadErrors keeps the cursor where it was.
            if (!response.IsSuccess)
            {
                hadErrors = true;
                result.Errors.Add($"{account.Name}: orders query failed: {response.Error}");
                await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Error,
                    $"Orders query failed: {response.Error}", response.FormatDetails());

                break;
            }

            var infos = ordersPage.Items.Where(item => !string.IsNullOrWhiteSpace(item.OrderId)).ToList();
            // Stored records are fetched for the whole page at once, and each order is then
            // matched by its trimmed id.
            var records = await _fnacDartyOrderService.GetByFnacOrderIdsAsync(account.Id, infos.Select(item => item.OrderId.Trim()).ToList());

            foreach (var info in infos)
            {
                records.TryGetValue(info.OrderId.Trim(), out var record);
                if (await ProcessOrderAsync(account, info, record, result))
                    hadErrors = true;
            }

            // Paging stops on the last reported page or an empty page. With a TotalPaging of 3,
            // pages 1 to 3 are read and the loop breaks after page 3.
            if (page >= ordersPage.TotalPaging || !infos.Any())
                break;

            // Reached only when more pages remain after the last allowed page. When the last
            // allowed page is also the final one, the break above exits first and no error is
            // flagged.
            if (page == FnacDartyDefaults.MaxOrderPagesPerRun)
                hadErrors = true; // Safety net reached - keep the cursor so the next run continues the paging.
        }

        // Reconciliation runs even after a failed page query, and its outcome never affects the
        // cursor.
        await ReconcileOrdersAsync(account, result);

        if (!hadErrors)
        {
            // The cursor becomes this run's start time, not the time the run finished.
            account.LastOrdersSyncUtc = runStartUtc;
            await _accountService.UpdateAccountAsync(account);
        }
    }

    /// <summary>
    /// Imports new Fnac/Darty orders for all active accounts with order import enabled.
    /// </summary>
    /// <param name="accountId">Restricts the run to one account; null processes all accounts.</param>
    /// <param name="waitForRun">True waits for a concurrently running import (manual run); false skips when busy (scheduled run).</param>
    /// <returns>Import run result.</returns>
    public virtual async Task<FnacDartyRunResult> ImportOrdersAsync(int? accountId = null, bool waitForRun = false)
    {
        var result = new FnacDartyRunResult();

        // A zero timeout makes a scheduled run return at once as busy. A manual run waits up to
        // ManualRunWait instead.
        if (!await _orderImportLock.WaitAsync(waitForRun ? FnacDartyDefaults.ManualRunWait : TimeSpan.Zero))
        {
            result.IsBusy = true;
            return result;
        }

        // The lock is released only in this finally, which is entered only after the wait
        // succeeded, so a busy return never releases a lock it does not hold.
        try
        {
            var licenseError = await CheckLicenseAsync();
            // A license error ends the run before any account is read. The lock is still released
            // by the finally.
            if (!string.IsNullOrEmpty(licenseError))
            {
                result.Errors.Add(licenseError);
                return result;
            }

            var accounts = await GetActiveAccountsAsync(accountId, account => account.ImportOrders);
            foreach (var account in accounts)
            {
                // An exception from one account is logged and recorded, and the loop goes on with
                // the next account. That account's cursor is left unchanged because the update at
                // the end of ImportAccountOrdersAsync is never reached.
                try
                {
                    await ImportAccountOrdersAsync(account, result);
                }
                catch (Exception exception)
                {
                    result.Errors.Add($"{account.Name}: {exception.Message}");
                    await _logService.LogAsync(account, FnacDartyLogType.OrderImport, FnacDartyLogLevel.Error,
                        $"Orders import failed for account {account.Name}: {exception.Message}", exception.ToString());
                }
            }
        }
        finally
        {
            _orderImportLock.Release();
        }

        return result;
    }

    #endregion
}

/*
 * Runs a manual catalogue pass for one account. It first checks that the account has credentials
 * and that the licence check passes, then takes the shared offer lock so that only one update runs
 * at a time. Inside the lock it handles pending batch results before the pass itself. Every
 * failure comes back as a tuple with zero counts and a message rather than as an exception.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Services.Catalog;
using Nop.Services.ExportImport;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    /// <summary>
    /// Runs one complete catalogue pass for the given account and returns the numbers of refreshed, linked, removed and unknown offers, and the error.
    /// </summary>
    public virtual async Task<(int Refreshed, int Linked, int Removed, int Unknown, string Error)> CataloguePassAsync(int accountId)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);
        if (account is null || !FnacDartyAccountService.HasCredentials(account))
            return (0, 0, 0, 0, "FnacDarty credentials are not configured.");

        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
            return (0, 0, 0, 0, licenseError);

        // A false result means the lock was not obtained within ManualRunWait; this return sits
        // outside the try, so the finally never releases a lock it does not hold.
        if (!await _offerLock.WaitAsync(FnacDartyDefaults.ManualRunWait))
            return (0, 0, 0, 0, "An update is already running");

        try
        {
            await ProcessBatchResultsAsync(account);

            // The time is stored before the pass runs, so a pass that throws still counts as the
            // latest attempt.
            _lastCataloguePassTimes[account.Id] = DateTime.UtcNow;
            return await RunCataloguePassAsync(account);
        }
        catch (Exception exception)
        {
            await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                "Error while updating catalogue: " + exception.Message, exception.ToString());
            // Exceptions are logged with their full text and turned into the error field, so
            // callers only need to inspect the tuple.
            return (0, 0, 0, 0, exception.Message);
        }
        finally
        {
            _offerLock.Release();
        }
    }
}

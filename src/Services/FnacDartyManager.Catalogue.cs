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
    /// Runs one complete catalogue pass for the given account and returns the number of imported offers, entries sent and errors.
    /// </summary>
    public virtual async Task<(int Imported, int Sent, int Errors, int OperationsCount, string Message)> CataloguePassAsync(int accountId)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);
        if (account is null || !FnacDartyAccountService.HasCredentials(account))
            return (0, 0, 0, 0, "FnacDarty credentials are not configured.");

        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
            return (0, 0, 0, 0, licenseError);

        if (!await adr.WaitAsync(FnacDartyDefaults.ManualRunWait))
            return (0, 0, 0, 0, "An update is already running");

        try
        {
            await ProcessBatchResultsAsync(account);

            c[account.Id] = DateTime.UtcNow;
            return await RunCataloguePassAsync(account);
        }
        catch (Exception exception)
        {
            await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                "Error while updating catalogue: " + exception.Message, exception.ToString());
            return (0, 0, 0, 0, exception.Message);
        }
        finally
        {
            adr.Release();
        }
    }
}

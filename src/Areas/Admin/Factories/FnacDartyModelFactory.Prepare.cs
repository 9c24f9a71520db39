using System.Globalization;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Services;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Factories;

/// <summary>
/// Builds view models for the Fnac.com Darty admin area - preparation methods
/// </summary>
public partial class FnacDartyModelFactory
{
    #region Methods

    /// <summary>
    /// Prepare the select items of the available Fnac.com Darty accounts
    /// </summary>
    /// <param name="items">Select items to populate</param>
    /// <param name="accountId">Currently selected account identifier</param>
    /// <returns>Currently selected account identifier</returns>
    public virtual async Task<int> PrepareAccountsAsync(IList<SelectListItem> items, int accountId)
    {
        var accounts = await _accountService.GetAllAccountsAsync();

        if (!accounts.Any(account => account.Id == accountId))
            accountId = accounts.FirstOrDefault(account => account.Active)?.Id ?? accounts.FirstOrDefault()?.Id ?? 0;

        var inactiveLabel = await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}Accounts.StatusInactive");
        var sandboxLabel = await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}Account.UseSandboxEnv");

        foreach (var account in accounts)
        {
            var text = GetAccountDisplayName(account);
            if (account.UseSandbox)
                text += " - " + sandboxLabel;
            if (!account.Active)
                text += " - " + inactiveLabel;

            items.Add(new SelectListItem(text, account.Id.ToString(), account.Id == accountId));
        }

        return accountId;
    }

    /// <summary>
    /// Prepare the select items of an account search filter, with an "all" item first
    /// </summary>
    /// <param name="items">Select items to populate</param>
    /// <param name="selectedId">Currently selected account identifier; 0 for all</param>
    public virtual async Task PrepareAccountFilterAsync(IList<SelectListItem> items, int selectedId)
    {
        items.Add(new SelectListItem(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Common.All"), "0"));
        await PrepareAccountsAsync(items, selectedId);
        foreach (var item in items)
            item.Selected = item.Value == selectedId.ToString();
    }

    /// <summary>
    /// Prepare the select items of an enum search filter, with an "all" item first
    /// </summary>
    /// <typeparam name="TEnum">Enum type</typeparam>
    /// <param name="items">Select items to populate</param>
    /// <param name="selectedId">Currently selected value; 0 for all</param>
    public virtual async Task PrepareEnumFilterAsync<TEnum>(IList<SelectListItem> items, int selectedId) where TEnum : struct, Enum
    {
        items.Add(new SelectListItem(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Common.All"), "0"));
        foreach (var item in await default(TEnum).ToSelectListAsync(false))
            items.Add(new SelectListItem(item.Text, item.Value, item.Value == selectedId.ToString()));
    }

    /// <summary>
    /// Prepare the offer model
    /// </summary>
    /// <param name="offer">Fnac.com Darty offer</param>
    /// <param name="product">Related product</param>
    /// <returns>Offer model</returns>
    public virtual async Task<OfferModel> PrepareOfferModelAsync(FnacDartyOffer offer, Product product)
    {
        return new OfferModel
        {
            Id = offer.Id,
            AccountId = offer.AccountId,
            ProductId = offer.ProductId,
            ProductName = product?.Name ?? $"#{offer.ProductId}",
            CombinationId = offer.CombinationId,
            Ean = offer.Ean,
            Reference = offer.Reference,
            OfferFnacId = offer.OfferFnacId,
            ProductFnacId = offer.ProductFnacId,
            ProductUrl = offer.ProductUrl,
            StatusId = offer.StatusId,
            Status = await _localizationService.GetLocalizedEnumAsync(offer.Status),
            BatchId = offer.BatchId,
            BatchSentOn = offer.BatchSentOnUtc.HasValue ? await _dateTimeHelper.ConvertToUserTimeAsync(offer.BatchSentOnUtc.Value, DateTimeKind.Utc) : null,
            LastPrice = offer.LastPrice.HasValue ? $"{offer.LastPrice.Value.ToString("0.00", CultureInfo.InvariantCulture)} {FnacDartyDefaults.CurrencyCode}" : null,
            LastStock = offer.LastStock,
            LastError = offer.LastError,
            Attempts = offer.Attempts,
            NextAttemptOn = offer.NextAttemptOnUtc.HasValue && offer.Status == FnacDartyOfferStatus.Error ? await _dateTimeHelper.ConvertToUserTimeAsync(offer.NextAttemptOnUtc.Value, DateTimeKind.Utc) : null,
            SubmittedOn = offer.SubmittedOnUtc.HasValue ? await _dateTimeHelper.ConvertToUserTimeAsync(offer.SubmittedOnUtc.Value, DateTimeKind.Utc) : null,
            LastStatusCheck = offer.LastStatusCheckUtc.HasValue ? await _dateTimeHelper.ConvertToUserTimeAsync(offer.LastStatusCheckUtc.Value, DateTimeKind.Utc) : null,
            UpdatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(offer.UpdatedOnUtc, DateTimeKind.Utc)
        };
    }

    /// <summary>
    /// Get the label of a delivery mode code
    /// </summary>
    /// <param name="code">Delivery mode code</param>
    /// <returns>Delivery mode label, or null if not defined</returns>
    public virtual async Task<string> GetDeliveryModeNameAsync(int? code)
    {
        if (!code.HasValue)
            return null;

        return FnacDartyDefaults.DeliveryModes.ContainsKey(code.Value)
            ? await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}DeliveryMode.{code.Value}")
            : code.Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Format a manager run result
    /// </summary>
    /// <param name="result">Run result</param>
    /// <param name="resourceName">Localization resource with format placeholders for the processed, succeeded, failed and skipped counts</param>
    /// <returns>Notification text and success flag</returns>
    public virtual async Task<(string Text, bool Success)> FormatRunResultAsync(FnacDartyRunResult result, string resourceName)
    {
        if (result.IsBusy)
            return (await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}StatusPage.RunBusy"), false);

        var text = string.Format(await _localizationService.GetResourceAsync(resourceName), result.Processed, result.Succeeded, result.Failed, result.Skipped);

        if (result.Errors.Any())
            text += Environment.NewLine + string.Join(Environment.NewLine, result.Errors);

        return (text, result.Failed == 0 && !result.Errors.Any());
    }

    #endregion
}

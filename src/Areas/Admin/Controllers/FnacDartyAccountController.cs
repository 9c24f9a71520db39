/*
 * Admin pages for Fnac Darty accounts: a paged grid, create and edit forms, deletion, and an
 * optional connection test after saving. The GET actions build an AccountModel from an entity
 * through PrepareModelAsync, which also fills the dropdown lists. The POST actions check that the
 * store exists and that the model is valid, then copy the form onto the entity with
 * MapModelToAccountAsync before inserting or updating it. When the "save-test" button was used,
 * TestConnectionAsync runs on the saved account and the user lands on the Edit page. Results are
 * reported through admin notifications built from localized resources.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Controllers;

/// <summary>
/// Controleur admin des compte(s) Fnac Darty (liste, CRUD, connexion, test de connexion)
/// </summary>
public class FnacDartyAccountController : BaseAdminController
{
    #region Fields

    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IStoreService _storeService;
    /// <summary>
    /// Loads, lists, inserts, updates and deletes the account entities used by every action below.
    /// </summary>
    protected readonly FnacDartyAccountService _accountService;
    /// <summary>
    /// Used only by the grid, to get offer counts grouped by account and status.
    /// </summary>
    protected readonly FnacDartyOfferService _offerService;
    /// <summary>
    /// Used only by TestConnectionAsync to run the remote connection check.
    /// </summary>
    protected readonly FnacDartyManager _fnacDartyManager;

    #endregion

    #region Ctor

    public FnacDartyAccountController(IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStoreService storeService,
        FnacDartyAccountService accountService,
        FnacDartyOfferService offerService,
        FnacDartyManager fnacDartyManager)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeService = storeService;
        _accountService = accountService;
        _offerService = offerService;
        _fnacDartyManager = fnacDartyManager;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Prepare the key/value lists (select lists etc.) of the account model
    /// </summary>
    /// <param name="model">Account model</param>
    protected async Task PrepareListsAsync(AccountModel model)
    {
        //stores
        foreach (var store in await _storeService.GetAllStoresAsync())
            model.AvailableStores.Add(new SelectListItem(store.Name, store.Id.ToString()));

        //business constants
        model.AvailableMarketplaces = (await FnacDartyMarketplace.Fnac.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        // ToSelectListAsync lists every value of the enum type, as on the marketplace line above.
        // The member it is called on only picks the type, and false stops that member from being
        // marked selected, so the view selects from the model's id.
        model.AvailableOfferModes = (await OfferMode.Manual.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        model.AvailableProductKeys = (await ProductKey.Sku.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        model.AvailableUnknownProductBehaviours = (await UnknownProductBehaviour.CreateUnpublishedProduct.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();

        //product states, refund reasons
        foreach (var state in FnacDartyDefaults.ProductStates.Keys)
            model.AvailableProductStates.Add(new SelectListItem(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.ProductState.{state}"), state.ToString()));
        // Each refund reason string is also the option value, and its label comes from the
        // "<prefix>.RefundReason.<reason>" resource. Product states above use the dictionary keys
        // in the same way.
        foreach (var reason in FnacDartyDefaults.RefundReasons)
            model.AvailableRefundReasons.Add(new SelectListItem(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.RefundReason.{reason}"), reason));
    }

    /// <summary>
    /// Prepare the account model
    /// </summary>
    /// <param name="account">Account</param>
    /// <returns>Account model</returns>
    protected async Task<AccountModel> PrepareModelAsync(FnacDartyAccount account)
    {
        // The stored API key is never put on the model; only HasApiKey tells the view whether one
        // exists. UTC dates are converted to the current user's time zone, and a missing date
        // stays null.
        var model = new AccountModel
        {
            Id = account.Id,
            Name = account.Name,
            Active = account.Active,
            StoreId = account.StoreId,
            DisplayOrder = account.DisplayOrder,
            MarketplaceId = account.MarketplaceId,
            PartnerId = account.PartnerId,
            ShopId = account.ShopId,
            HasApiKey = !string.IsNullOrEmpty(account.ApiKey),
            UseSandbox = account.UseSandbox,
            CustomApiUrl = account.CustomApiUrl,
            ApiVersion = account.ApiVersion,
            CarrierCodes = account.CarrierCodes,
            OfferModeId = account.OfferModeId,
            ProductKeyId = account.ProductKeyId,
            ReferencePrefix = account.ReferencePrefix,
            ProductState = account.ProductState,
            OfferDescription = account.OfferDescription,
            LogisticTypeId = account.LogisticTypeId,
            TimeToShip = account.TimeToShip,
            UploadPrices = account.UploadPrices,
            PriceMarkupPercent = account.PriceMarkupPercent,
            UploadStock = account.UploadStock,
            StockReserve = account.StockReserve,
            MaxStock = account.MaxStock,
            DefaultStock = account.DefaultStock,
            ImportOrders = account.ImportOrders,
            ImportOrdersFrom = account.ImportOrdersFromUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(account.ImportOrdersFromUtc.Value, DateTimeKind.Utc)
                : null,
            LastOrdersSync = account.LastOrdersSyncUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(account.LastOrdersSyncUtc.Value, DateTimeKind.Utc)
                : null,
            AutoAcceptOrders = account.AutoAcceptOrders,
            RefuseWhenOutOfStock = account.RefuseWhenOutOfStock,
            UseOneCustomerForAllOrders = account.UseOneCustomerForAllOrders,
            VirtualCustomerEmail = account.VirtualCustomerEmail,
            UnknownProductBehaviourId = account.UnknownProductBehaviourId,
            RefundOnCancel = account.RefundOnCancel,
            RefundReason = account.RefundReason,
            DispatchCountryCode = account.DispatchCountryCode,
            UploadShipments = account.UploadShipments,
            DefaultCarrierCode = account.DefaultCarrierCode,
            CarrierMapping = account.CarrierMapping
        };

        // Lists are filled last. The same call is reused on failed posts, because select lists are
        // not posted back with the form.
        await PrepareListsAsync(model);

        return model;
    }

    /// <summary>
    /// Copy the posted model values on the account (used on create and edit)
    /// </summary>
    /// <param name="model">Posted model</param>
    /// <param name="account">Account to update</param>
    protected async Task MapModelToAccountAsync(AccountModel model, FnacDartyAccount account)
    {
        // Values are normalised as they are copied: text is trimmed, most optional text falls back
        // to string.Empty, and coded choices are checked against a known set. For example, a
        // MarketplaceId not defined in FnacDartyMarketplace becomes that enum's zero value.
        account.Name = model.Name?.Trim();
        account.Active = model.Active;
        account.StoreId = model.StoreId;
        account.DisplayOrder = model.DisplayOrder;

        //marketplace connection
        account.Marketplace = Enum.IsDefined(typeof(FnacDartyMarketplace), model.MarketplaceId)
            ? (FnacDartyMarketplace)model.MarketplaceId
            : default(FnacDartyMarketplace);
        // PartnerId and ShopId, like Name, stay null when nothing is posted, unlike the optional
        // text fields below that fall back to string.Empty.
        account.PartnerId = model.PartnerId?.Trim();
        account.ShopId = model.ShopId?.Trim();

        //the API key is only updated when a new one is typed (never displayed afterwards)
        if (!string.IsNullOrWhiteSpace(model.ApiKey))
            account.ApiKey = model.ApiKey.Trim();

        account.UseSandbox = model.UseSandbox;
        // A blank custom URL is stored as string.Empty rather than null.
        account.CustomApiUrl = model.CustomApiUrl?.Trim() ?? string.Empty;

        //work mode / product matching
        account.OfferModeId = model.OfferModeId;
        account.ProductKeyId = model.ProductKeyId;
        account.ReferencePrefix = model.ReferencePrefix?.Trim() ?? string.Empty;

        //offer export
        account.ProductState = FnacDartyDefaults.ProductStates.ContainsKey(model.ProductState)
            ? model.ProductState
            : FnacDartyDefaults.ProductStateNew;
        // The product state set just above must be a key of ProductStates; any other posted state
        // is replaced by ProductStateNew.
        account.OfferDescription = model.OfferDescription?.Trim() ?? string.Empty;
        account.LogisticTypeId = model.LogisticTypeId?.Trim() ?? string.Empty;
        account.TimeToShip = model.TimeToShip;
        account.UploadPrices = model.UploadPrices;
        account.PriceMarkupPercent = model.PriceMarkupPercent;
        account.UploadStock = model.UploadStock;
        account.StockReserve = model.StockReserve;
        account.MaxStock = model.MaxStock;
        account.DefaultStock = model.DefaultStock;

        //orders import
        account.ImportOrders = model.ImportOrders;
        // A posted date is read in the current user's time zone and converted to UTC. With no date
        // posted, the stored value is kept, and an account with none yet starts from the current
        // UTC time, so the field is never left null.
        account.ImportOrdersFromUtc = model.ImportOrdersFrom.HasValue
            ? _dateTimeHelper.ConvertToUtcTime(model.ImportOrdersFrom.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync())
            : account.ImportOrdersFromUtc ?? DateTime.UtcNow;
        account.AutoAcceptOrders = model.AutoAcceptOrders;
        account.RefuseWhenOutOfStock = model.RefuseWhenOutOfStock;
        account.UseOneCustomerForAllOrders = model.UseOneCustomerForAllOrders;
        // A blank email falls back to DefaultVirtualCustomerEmail, so the field is never stored
        // empty.
        account.VirtualCustomerEmail = string.IsNullOrWhiteSpace(model.VirtualCustomerEmail)
            ? FnacDartyDefaults.DefaultVirtualCustomerEmail
            : model.VirtualCustomerEmail.Trim();
        account.UnknownProductBehaviourId = model.UnknownProductBehaviourId;

        //cancellations, shipments
        account.RefundOnCancel = model.RefundOnCancel;
        // Only reasons listed in RefundReasons are kept; any other posted text becomes
        // DefaultRefundReason.
        account.RefundReason = FnacDartyDefaults.RefundReasons.Contains(model.RefundReason) ? model.RefundReason : FnacDartyDefaults.DefaultRefundReason;
        // Country codes are stored trimmed and upper-case, e.g. " fr " becomes "FR"; null becomes
        // string.Empty.
        account.DispatchCountryCode = model.DispatchCountryCode?.Trim().ToUpperInvariant() ?? string.Empty;
        account.UploadShipments = model.UploadShipments;
        // A blank default carrier falls back to FnacDartyDefaults.DefaultCarrierCode; a typed one
        // is trimmed and upper-cased.
        account.DefaultCarrierCode = string.IsNullOrWhiteSpace(model.DefaultCarrierCode) ? FnacDartyDefaults.DefaultCarrierCode : model.DefaultCarrierCode.Trim().ToUpperInvariant();
        // The mapping text is stored as typed apart from trimming; no parsing or checking happens
        // here.
        account.CarrierMapping = model.CarrierMapping?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Test the account connection and notify the result
    /// </summary>
    /// <param name="account">Account</param>
    protected async Task TestConnectionAsync(FnacDartyAccount account)
    {
        // The manager returns basic connection info, an error text and a warning text together; a
        // non-empty error means the test failed.
        var (info, error, warning) = await _fnacDartyManager.TestConnectionAsync(account);
        if (!string.IsNullOrEmpty(error))
        {
            // The error text fills the resource's first placeholder. Returning here means info is
            // never read on failure.
            _notificationService.ErrorNotification(string.Format(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.AccountEdit.ConnectionFailed"), error));
            return;
        }

        // The success resource takes five positional values in this order: marketplace, API
        // version, offer count, carrier count and running batches.
        _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.AccountEdit.ConnectionSuccess"),
            info.Marketplace, info.ApiVersion, info.OffersCount, info.CarriersCount, info.RunningBatches));
        // A warning is shown only together with a success message, never after a failure.
        if (!string.IsNullOrEmpty(warning))
            _notificationService.WarningNotification(warning);
    }

    #endregion

    #region Account

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public IActionResult List()
    {
        var model = new AccountSearchModel();
        // Sets the grid's default page size before the view renders the empty search model; rows
        // are loaded later through AccountList.
        model.SetGridPageSize();

        return View($"{FnacDartyDefaults.ViewPath}/Account/List.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> AccountList(AccountSearchModel searchModel)
    {
        // All accounts are loaded and then paged in memory from the search model's page settings.
        var accounts = (await _accountService.GetAllAccountsAsync(false)).ToPagedList(searchModel);

        //offer counts per account/status, and stores, shared by all grid rows
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);
        // Counts for every account are fetched in one call and then filtered per row, rather than
        // queried once per account.
        var counts = await _offerService.GetStatusCountsAsync();

        var model = await new AccountListModel().PrepareToGridAsync(searchModel, accounts, () =>
        {
            return accounts.SelectAwait(async account =>
            {
                // Rows for this account, ordered by status value, so the text lists statuses in
                // enum order.
                var offerCounts = counts
                    .Where(item => item.AccountId == account.Id)
                    .OrderBy(item => item.Status);

                var statusCounts = new List<string>();
                foreach (var count in offerCounts)
                {
                    var statusName = await _localizationService.GetLocalizedEnumAsync(count.Status);
                    // An account with 3 offers in one status and 1 in another shows "<status1>
                    // (3), <status2> (1)"; one with no offers shows an empty string.
                    statusCounts.Add($"{statusName} ({count.Count})");
                }

                return new AccountModel
                {
                    Id = account.Id,
                    Name = account.Name,
                    Active = account.Active,
                    StoreName = stores.GetValueOrDefault(account.StoreId),
                    Marketplace = await _localizationService.GetLocalizedEnumAsync(account.Marketplace),
                    UseSandbox = account.UseSandbox,
                    OfferMode = await _localizationService.GetLocalizedEnumAsync(account.OfferMode),
                    OfferCounts = string.Join(", ", statusCounts),
                    ImportOrders = account.ImportOrders,
                    LastOrdersSync = account.LastOrdersSyncUtc.HasValue
                        ? await _dateTimeHelper.ConvertToUserTimeAsync(account.LastOrdersSyncUtc.Value, DateTimeKind.Utc)
                        : null,
                    DisplayOrder = account.DisplayOrder
                };
            });
        });

        return Json(model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Create()
    {
        //prepare default values
        var stores = await _storeService.GetAllStoresAsync();
        // Default values for a new account, passed through the same model preparation as Edit. The
        // first store is preselected, or 0 when there are no stores, which the POST store check
        // then rejects.
        var model = await PrepareModelAsync(new FnacDartyAccount
        {
            Active = true,
            StoreId = stores.FirstOrDefault()?.Id ?? 0,
            Marketplace = FnacDartyMarketplace.Fnac,
            UseSandbox = false,
            OfferMode = OfferMode.Manual,
            ProductKey = ProductKey.Sku,
            ProductState = FnacDartyDefaults.ProductStateNew,
            UploadPrices = true,
            UploadStock = true,
            ImportOrders = true,
            ImportOrdersFromUtc = DateTime.UtcNow,
            AutoAcceptOrders = true,
            RefuseWhenOutOfStock = true,
            UseOneCustomerForAllOrders = true,
            VirtualCustomerEmail = FnacDartyDefaults.DefaultVirtualCustomerEmail,
            UnknownProductBehaviour = UnknownProductBehaviour.CreateUnpublishedProduct,
            RefundOnCancel = true,
            RefundReason = FnacDartyDefaults.DefaultRefundReason,
            UploadShipments = true,
            DefaultCarrierCode = FnacDartyDefaults.DefaultCarrierCode
        });

        return View($"{FnacDartyDefaults.ViewPath}/Account/Create.cshtml", model);
    }

    /// <summary>
    /// FormValueRequired lets this action match only when one of the three submit buttons posted.
    /// ParameterBasedOnFormName sets continueEditing to true when the "save-continue" button was
    /// used.
    /// </summary>
    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [FormValueRequired("save", "save-continue", "save-test")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Create(AccountModel model, bool continueEditing, IFormCollection form)
    {
        //validate the store
        if (await _storeService.GetStoreByIdAsync(model.StoreId) == null)
            ModelState.AddModelError(nameof(model.StoreId), await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Account.StoreRequired"));

        // Returning the view without mapping leaves nothing saved; the lists are rebuilt because
        // they are not part of the post.
        if (!ModelState.IsValid)
        {
            await PrepareListsAsync(model);
            return View($"{FnacDartyDefaults.ViewPath}/Account/Create.cshtml", model);
        }

        //create the account
        var now = DateTime.UtcNow;
        // Both timestamps start equal. Mapping then fills every editable field, including the
        // ImportOrdersFromUtc fallback to now.
        var account = new FnacDartyAccount { CreatedOnUtc = now, UpdatedOnUtc = now };
        await MapModelToAccountAsync(model, account);
        await _accountService.InsertAccountAsync(account);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Account.Created"));

        //test the connection when requested
        if (form.ContainsKey("save-test"))
        {
            // "save-test" is checked before continueEditing, so a test always ends on the Edit
            // page. The redirect uses the Id the account holds after InsertAccountAsync.
            await TestConnectionAsync(account);
            return RedirectToAction("Edit", new { id = account.Id });
        }

        // Plain "save" returns to the grid; "save-continue" reopens the saved account.
        return continueEditing
            ? RedirectToAction("Edit", new { id = account.Id })
            : RedirectToAction("List");
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Edit(int id)
    {
        // An unknown id sends the user back to the list without any notification.
        var account = await _accountService.GetAccountByIdAsync(id);
        if (account == null)
            return RedirectToAction("List");

        var model = await PrepareModelAsync(account);
        return View($"{FnacDartyDefaults.ViewPath}/Account/Edit.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [FormValueRequired("save", "save-continue", "save-test")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Edit(AccountModel model, bool continueEditing, IFormCollection form)
    {
        // The account is reloaded from the posted id; if it no longer exists, nothing is saved and
        // the user returns to the list.
        var account = await _accountService.GetAccountByIdAsync(model.Id);
        if (account == null)
            return RedirectToAction("List");

        //validate the store
        if (await _storeService.GetStoreByIdAsync(model.StoreId) == null)
            ModelState.AddModelError(nameof(model.StoreId), await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Account.StoreRequired"));

        // Validation runs before any mapping, so on error the loaded entity is left unchanged and
        // nothing is saved.
        if (!ModelState.IsValid)
        {
            //keep the read-only values of the existing account on error
            model.HasApiKey = !string.IsNullOrEmpty(account.ApiKey);
            // These values are shown but not edited, so they are copied from the entity back onto
            // the redisplayed model.
            model.ApiVersion = account.ApiVersion;
            model.CarrierCodes = account.CarrierCodes;
            model.LastOrdersSync = account.LastOrdersSyncUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(account.LastOrdersSyncUtc.Value, DateTimeKind.Utc)
                : null;
            await PrepareListsAsync(model);
            return View($"{FnacDartyDefaults.ViewPath}/Account/Edit.cshtml", model);
        }

        // MapModelToAccountAsync does not touch ApiVersion, CarrierCodes, LastOrdersSyncUtc or
        // CreatedOnUtc, so the stored values of these fields are kept through an edit.
        await MapModelToAccountAsync(model, account);
        await _accountService.UpdateAccountAsync(account);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Account.Updated"));

        //test the connection when requested
        if (form.ContainsKey("save-test"))
        {
            // The test runs on the entity just saved, so it uses the new settings and the API key
            // that is now stored.
            await TestConnectionAsync(account);
            return RedirectToAction("Edit", new { id = account.Id });
        }

        return continueEditing
            ? RedirectToAction("Edit", new { id = account.Id })
            : RedirectToAction("List");
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Delete(int id)
    {
        // A missing account is ignored, and the user returns to the list without a message.
        var account = await _accountService.GetAccountByIdAsync(id);
        if (account == null)
            return RedirectToAction("List");

        // Deletion goes through the account service; any handling of the account's offers or
        // orders happens there, not in this controller.
        await _accountService.DeleteAccountAsync(account);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Account.Deleted"));

        return RedirectToAction("List");
    }

    #endregion
}

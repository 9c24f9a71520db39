/*
 * Powers the admin pages for marketplace orders: searching the imported order records, retrying
 * failed imports, sending shipments for selected orders and starting an order import on demand.
 * Every search goes through SearchOrdersAsync, which queries the order service and joins each
 * record with its account, store and store order to build display rows. List renders the first
 * page into the view, and OrderList serves the grid's later page requests. The post actions call
 * the manager, turn its result into a success or error notification, and redirect back to the
 * list.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services;
using Nop.Services.Common;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Controllers;

/// <summary>
/// Admin controller of the marketplace orders: search, retry the import, send the shipments
/// </summary>
public class FnacDartyOrderController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Number of rows of the grid rendered by the list page
    /// </summary>
    protected const int GridPageSize = 25;

    /// <summary>
    /// Converts search dates and record timestamps between UTC and the current user's time zone.
    /// </summary>
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IOrderService _orderService;
    protected readonly IStoreService _storeService;
    protected readonly IWorkContext _workContext;
    /// <summary>
    /// Supplies the accounts used to label rows and to match each record to its account.
    /// </summary>
    protected readonly FnacDartyAccountService _accountService;
    /// <summary>
    /// Runs the imports, retries and shipment sends that the post actions start.
    /// </summary>
    protected readonly FnacDartyManager _fnacDartyManager;
    /// <summary>
    /// Builds the filter lists and formats run results into notification text.
    /// </summary>
    protected readonly FnacDartyModelFactory _modelFactory;
    /// <summary>
    /// Runs the paged search over the marketplace order records.
    /// </summary>
    protected readonly FnacDartyOrderService _fnacDartyOrderService;

    #endregion

    #region Ctor

    public FnacDartyOrderController(IDateTimeHelper dateTimeHelper,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IOrderService orderService,
        IStoreService storeService,
        IWorkContext workContext,
        FnacDartyAccountService accountService,
        FnacDartyManager fnacDartyManager,
        FnacDartyModelFactory modelFactory,
        FnacDartyOrderService fnacDartyOrderService)
    {
        _dateTimeHelper = dateTimeHelper;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _orderService = orderService;
        _storeService = storeService;
        _workContext = workContext;
        _accountService = accountService;
        _fnacDartyManager = fnacDartyManager;
        _modelFactory = modelFactory;
        _fnacDartyOrderService = fnacDartyOrderService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Convert an optional UTC date to the user time
    /// </summary>
    /// <param name="value">UTC date</param>
    /// <returns>User date</returns>
    protected async Task<DateTime?> ToUserTimeAsync(DateTime? value)
    {
        // A null date stays null, so empty columns and unset filters pass through unchanged.
        return value.HasValue ? await _dateTimeHelper.ConvertToUserTimeAsync(value.Value, DateTimeKind.Utc) : null;
    }

    /// <summary>
    /// Convert an optional user date to UTC
    /// </summary>
    /// <param name="value">User date</param>
    /// <returns>UTC date</returns>
    protected async Task<DateTime?> ToUtcTimeAsync(DateTime? value)
    {
        // Uses the current user's time zone, so a date picked in the filter is read as that user's
        // local time.
        return value.HasValue ? _dateTimeHelper.ConvertToUtcTime(value.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()) : null;
    }

    /// <summary>
    /// Search the order records and prepare the models of a page
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Page of records and their models</returns>
    protected async Task<(IPagedList<FnacDartyOrder> Records, IList<FnacDartyOrderModel> Models)> SearchOrdersAsync(FnacDartyOrderSearchModel searchModel, int pageIndex, int pageSize)
    {
        // The "to" date moves forward one day, so the bound becomes midnight after the picked day
        // and records placed later that same day still match. Page index and size are clamped: a
        // page of 0 from OrderList gives index -1, which becomes 0.
        var records = await _fnacDartyOrderService.SearchOrdersAsync(searchModel.AccountId, searchModel.ImportStatusId, searchModel.ShipmentStatusId,
            searchModel.FnacOrderId?.Trim(), searchModel.OrderId ?? 0,
            await ToUtcTimeAsync(searchModel.PlacedFrom), await ToUtcTimeAsync(searchModel.PlacedTo?.AddDays(1)),
            Math.Max(pageIndex, 0), Math.Max(pageSize, 1));

        // Accounts and stores are loaded once into dictionaries rather than per row. A record
        // whose account or store no longer exists gets null from GetValueOrDefault, which leaves
        // its name columns empty.
        var accounts = (await _accountService.GetAllAccountsAsync()).ToDictionary(account => account.Id);
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);

        var models = new List<FnacDartyOrderModel>();
        foreach (var record in records)
        {
            var account = accounts.GetValueOrDefault(record.AccountId);
            // An OrderId of 0 means no store order exists yet, so the lookup is skipped and
            // CustomOrderNumber stays null.
            var order = record.OrderId > 0 ? await _orderService.GetOrderByIdAsync(record.OrderId) : null;
            models.Add(new FnacDartyOrderModel
            {
                Id = record.Id,
                AccountId = record.AccountId,
                AccountName = account is null ? null : FnacDartyModelFactory.GetAccountDisplayName(account),
                FnacOrderId = record.FnacOrderId,
                OrderId = record.OrderId,
                CustomOrderNumber = order?.CustomOrderNumber,
                StoreName = stores.GetValueOrDefault(record.StoreId),
                Marketplace = account is null ? null : FnacDartyManager.GetMarketplaceName(account),
                UseSandbox = account?.UseSandbox ?? false,
                FnacState = record.FnacState,
                OrderPlaced = await ToUserTimeAsync(record.OrderPlacedUtc),
                AcceptedOn = await ToUserTimeAsync(record.AcceptedOnUtc),
                ImportStatusId = record.ImportStatusId,
                ImportStatus = await _localizationService.GetLocalizedEnumAsync(record.ImportStatus),
                ShipmentStatusId = record.ShipmentStatusId,
                ShipmentStatus = await _localizationService.GetLocalizedEnumAsync(record.ShipmentStatus),
                NextShipmentAttemptOn = record.ShipmentStatus == FnacDartyShipmentStatus.Failed ? await ToUserTimeAsync(record.NextShipmentAttemptOnUtc) : null,
                LastError = record.LastError,
                UpdatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(record.UpdatedOnUtc, DateTimeKind.Utc)
            });
        }

        // The paged list is returned with the models because the grid needs its total count and
        // paging data.
        return (records, models);
    }

    /// <summary>
    /// Notify the result of a manager run
    /// </summary>
    /// <param name="result">Run result</param>
    /// <param name="action">Name of the run, suffix of its result resource</param>
    protected async Task NotifyRunResultAsync(FnacDartyRunResult result, string action)
    {
        // The resource key is the prefix plus "RunResult." plus the action, so "ImportOrders"
        // reads the RunResult.ImportOrders resource.
        var (text, success) = await _modelFactory.FormatRunResultAsync(result, $"{TestDataPlugin.AdminResourcePrefix}RunResult.{action}");
        if (success)
            _notificationService.SuccessNotification(text);
        else
            _notificationService.ErrorNotification(text);
    }

    /// <summary>
    /// Go back to the local page the action was posted from, or to the order list
    /// </summary>
    /// <param name="returnUrl">Local URL to return to</param>
    protected IActionResult RedirectBack(string returnUrl)
    {
        // Only a non-empty local URL is followed. An empty or external URL falls back to the order
        // list.
        if (!string.IsNullOrEmpty(returnUrl) && Url.IsLocalUrl(returnUrl))
            return Redirect(returnUrl);

        return RedirectToAction("List");
    }

    #endregion

    #region Methods

    /// <summary>
    /// Renders the first page on the server using the fixed GridPageSize, not the page size chosen
    /// by the grid.
    /// </summary>
    [CheckPermission(FnacDartyPermissionProvider.ManageFnacDarty)]
    public async Task<IActionResult> List(FnacDartyOrderSearchModel searchModel, int pageIndex = 0)
    {
        searchModel.SetGridPageSize();

        // The account filter and both status filters are rebuilt on each request, with the current
        // selection passed in so it stays selected.
        await _modelFactory.PrepareAccountFilterAsync(searchModel.AvailableAccounts, searchModel.AccountId);

        await _modelFactory.PrepareEnumFilterAsync<FnacDartyOrderImportStatus>(searchModel.AvailableImportStatuses, searchModel.ImportStatusId);
        await _modelFactory.PrepareEnumFilterAsync<FnacDartyShipmentStatus>(searchModel.AvailableShipmentStatuses, searchModel.ShipmentStatusId);

        var (records, models) = await SearchOrdersAsync(searchModel, pageIndex, GridPageSize);
        ViewBag.Records = records;
        ViewBag.Rows = models;
        // Whether the search panel starts collapsed is a per-customer setting stored as a generic
        // attribute.
        ViewBag.HideSearchBlock = await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(), FnacDartyDefaults.HideOrderSearchBlock);

        return View($"{FnacDartyDefaults.ViewPath}/Order/List.cshtml", searchModel);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageFnacDarty)]
    public async Task<IActionResult> OrderList(FnacDartyOrderSearchModel searchModel)
    {
        // The grid sends a 1-based Page, so subtracting 1 gives the service's 0-based index.
        var (records, models) = await SearchOrdersAsync(searchModel, searchModel.Page - 1, searchModel.PageSize);
        // The rows are already built, so the factory delegate only wraps each one in a completed
        // ValueTask.
        var model = await new FnacDartyOrderListModel().PrepareToGridAsync(searchModel, records, () => models.SelectAwait(item => ValueTask.FromResult(item)));

        return Json(model);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageFnacDarty)]
    public async Task<IActionResult> RetryImport(ICollection<int> selectedIds)
    {
        // A null selection becomes an empty list, so the manager always receives a list. The count
        // it returns fills the {0} placeholder of the localized message.
        var count = await _fnacDartyManager.RetryImportAsync(selectedIds?.ToList() ?? new List<int>());
        _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Orders.RetryImport.Done"), count));

        return RedirectToAction("List");
    }

    /// <summary>
    /// Needs the separate shipments permission instead of the general order permission.
    /// </summary>
    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageFnacDartyShipments)]
    public async Task<IActionResult> SendShipments(ICollection<int> selectedIds, string returnUrl)
    {
        // Uses the same null-to-empty handling as RetryImport, then returns to the page the form
        // was posted from.
        await NotifyRunResultAsync(await _fnacDartyManager.SendShipmentsNowAsync(selectedIds?.ToList() ?? new List<int>()), "SendShipmentsSelected");
        return RedirectBack(returnUrl);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageFnacDarty)]
    public async Task<IActionResult> ImportNow(int accountId)
    {
        // An accountId of 0 or less is passed as null instead of an id. waitForRun makes the call
        // wait for the run, so the notification shows its actual result.
        await NotifyRunResultAsync(await _fnacDartyManager.ImportOrdersAsync(accountId > 0 ? accountId : null, waitForRun: true), "ImportOrders");
        // Passes accountId in the route so the list keeps that account selected after the
        // redirect.
        return RedirectToAction("List", new { accountId });
    }

    #endregion
}

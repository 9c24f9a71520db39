/*
 * Shows the plugin's activity log records to admins. List renders the first grid page on the
 * server, with the filter lists and the admin's hidden-search flag; LogList answers the grid's
 * later page requests with JSON. Both go through SearchLogsAsync. It turns the filter dates from
 * the admin's time zone into UTC, queries the log service, and builds each row with
 * PrepareLogModelAsync from account and store lookups loaded once per request. Details shows one
 * record through the same row builder, and Clear empties the log.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services;
using Nop.Services.Catalog;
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
/// Admin controller of the activity log of the plugin
/// </summary>
public class FnacDartyLogController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Number of rows of the grid rendered by the list page
    /// </summary>
    protected const int GridPageSize = 25;

    /// <summary>
    /// The order and product services resolve the order number and product name shown for the ids
    /// kept in each record.
    /// </summary>
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IOrderService _orderService;
    protected readonly IProductService _productService;
    protected readonly IStoreService _storeService;
    protected readonly IWorkContext _workContext;
    protected readonly FnacDartyAccountService _accountService;
    protected readonly FnacDartyLogService _logService;
    protected readonly FnacDartyModelFactory _modelFactory;

    #endregion

    #region Ctor

    public FnacDartyLogController(IDateTimeHelper dateTimeHelper,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IOrderService orderService,
        IProductService productService,
        IStoreService storeService,
        IWorkContext workContext,
        FnacDartyAccountService accountService,
        FnacDartyLogService logService,
        FnacDartyModelFactory modelFactory)
    {
        _dateTimeHelper = dateTimeHelper;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _orderService = orderService;
        _productService = productService;
        _storeService = storeService;
        _workContext = workContext;
        _accountService = accountService;
        _logService = logService;
        _modelFactory = modelFactory;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Prepare the model of a log record
    /// </summary>
    /// <param name="log">Log record</param>
    /// <param name="accounts">Accounts by identifier</param>
    /// <param name="stores">Store names by identifier</param>
    /// <returns>Log model</returns>
    protected async Task<LogModel> PrepareLogModelAsync(FnacDartyLog log, Dictionary<int, FnacDartyAccount> accounts, Dictionary<int, string> stores)
    {
        // The account and store come from dictionaries built by the caller. A record whose account
        // or store is not in them gets null names instead of failing.
        var account = accounts.GetValueOrDefault(log.AccountId);
        // The order and product are loaded one query at a time, for each record with a positive
        // id. A 0 id loads nothing, and an entity that is not found leaves the number or name
        // null.
        var order = log.OrderId > 0 ? await _orderService.GetOrderByIdAsync(log.OrderId) : null;
        var product = log.ProductId > 0 ? await _productService.GetProductByIdAsync(log.ProductId) : null;

        return new LogModel
        {
            Id = log.Id,
            AccountName = account is null ? null : FnacDartyModelFactory.GetAccountDisplayName(account),
            StoreName = stores.GetValueOrDefault(log.StoreId),
            LogTypeId = log.LogTypeId,
            LogType = await _localizationService.GetLocalizedEnumAsync(log.LogType),
            LogLevelId = log.LogLevelId,
            LogLevel = await _localizationService.GetLocalizedEnumAsync(log.LogLevel),
            OrderId = log.OrderId,
            CustomOrderNumber = order?.CustomOrderNumber,
            ProductId = log.ProductId,
            ProductName = product?.Name,
            Sku = log.Sku,
            Message = log.Message,
            Details = log.Details,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(log.CreatedOnUtc, DateTimeKind.Utc)
        };
    }

    /// <summary>
    /// Search the log records and prepare the models of a page
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Page of records and their models</returns>
    protected async Task<(IPagedList<FnacDartyLog> Logs, IList<LogModel> Models)> SearchLogsAsync(LogSearchModel searchModel, int pageIndex, int pageSize)
    {
        // The admin's time zone is read once and used for both date bounds.
        var timeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();
        // The "to" date is moved to the start of the next day before conversion, so records made
        // during the chosen day lie before that bound. Missing order and product ids are passed as
        // 0. The page index is clamped to at least 0 and the size to at least 1, so a grid page 0
        // becomes index 0.
        var logs = await _logService.SearchLogsAsync(searchModel.AccountId, searchModel.LogTypeId, searchModel.LogLevelId,
            searchModel.CreatedFrom.HasValue ? _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedFrom.Value, timeZone) : null,
            searchModel.CreatedTo.HasValue ? _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedTo.Value.AddDays(1), timeZone) : null,
            searchModel.OrderId ?? 0, searchModel.ProductId ?? 0, searchModel.SearchText,
            Math.Max(pageIndex, 0), Math.Max(pageSize, 1));

        // The account and store lookups are loaded once per search, not once per row.
        var accounts = (await _accountService.GetAllAccountsAsync()).ToDictionary(account => account.Id);
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);

        var models = new List<LogModel>();
        foreach (var log in logs)
            models.Add(await PrepareLogModelAsync(log, accounts, stores));

        return (logs, models);
    }

    #endregion

    #region Methods

    [CheckPermission(FnacDartyPermissionProvider.ManageFnacDarty)]
    public async Task<IActionResult> List(LogSearchModel searchModel, int pageIndex = 0)
    {
        // Sets the page size on the search model for the client grid; the first page rendered here
        // uses GridPageSize.
        searchModel.SetGridPageSize();

        // Filter lists are filled with the current selection, so the form shows the chosen values.
        await _modelFactory.PrepareAccountFilterAsync(searchModel.AvailableAccounts, searchModel.AccountId);

        await _modelFactory.PrepareEnumFilterAsync<FnacDartyLogType>(searchModel.AvailableLogTypes, searchModel.LogTypeId);
        await _modelFactory.PrepareEnumFilterAsync<FnacDartyLogLevel>(searchModel.AvailableLogLevels, searchModel.LogLevelId);

        // The first page is handed to the view through ViewBag, so rows show before the grid asks
        // for more.
        var (logs, models) = await SearchLogsAsync(searchModel, pageIndex, GridPageSize);
        ViewBag.Logs = logs;
        ViewBag.Rows = models;
        // The hidden state of the search block is a per-admin generic attribute, false when never
        // saved.
        ViewBag.HideSearchBlock = await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(), FnacDartyDefaults.HideLogSearchBlock);

        return View($"{FnacDartyDefaults.ViewPath}/Log/List.cshtml", searchModel);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageFnacDarty)]
    public async Task<IActionResult> LogList(LogSearchModel searchModel)
    {
        // The grid sends a 1-based Page, so page 1 becomes index 0.
        var (logs, models) = await SearchLogsAsync(searchModel, searchModel.Page - 1, searchModel.PageSize);
        // The rows are already built. The item factory only wraps the finished list as an async
        // sequence for PrepareToGridAsync.
        var model = await new LogListModel().PrepareToGridAsync(searchModel, logs, () => models.SelectAwait(item => ValueTask.FromResult(item)));

        return Json(model);
    }

    [CheckPermission(FnacDartyPermissionProvider.ManageFnacDarty)]
    public async Task<IActionResult> Details(int id)
    {
        // An unknown id leads back to the list.
        var log = await _logService.GetLogByIdAsync(id);
        if (log == null)
            return RedirectToAction("List");

        // The detail view reuses the grid's row builder, so it needs the same lookups.
        var accounts = (await _accountService.GetAllAccountsAsync()).ToDictionary(account => account.Id);
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);

        return View($"{FnacDartyDefaults.ViewPath}/Log/Details.cshtml", await PrepareLogModelAsync(log, accounts, stores));
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageFnacDarty)]
    public async Task<IActionResult> Clear()
    {
        // Clears the records through the log service; the current filters play no part.
        await _logService.ClearLogsAsync();
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Log.Cleared"));

        return RedirectToAction("List");
    }

    #endregion
}

/*
 * Serves the plugin's configuration page. The GET action loads the stored settings into a model.
 * PrepareModelAsync then adds what the form does not post back: the log mode list, licence status
 * and trial end, account counts, schedule task states and the admin's hidden-block flags. Saving
 * copies the editable settings back, and re-registers the serial number with the plugin only when
 * it or the store URL differs after trimming. Other actions run one schedule task and wait for it,
 * store a per-admin block preference as a generic attribute, or download or clear the debug trace
 * file. The posting actions report outcomes through admin notifications and then redirect, usually
 * back to Configure.
 */
using System.Globalization;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Logger;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Controllers;

/// <summary>
/// Admin controller of the plugin configuration: settings, licence, schedule tasks, debug trace file
/// </summary>
public class FnacDartyConfigurationController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Services are injected once through the constructor. The TestDataPlugin instance supplies the
    /// licence status and trial end, and registers the serial number.
    /// </summary>
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IScheduleTaskService _scheduleTaskService;
    protected readonly ISettingService _settingService;
    protected readonly IWorkContext _workContext;
    protected readonly FnacDartyAccountService _accountService;
    protected readonly FnacDartyManager _fnacDartyManager;
    protected readonly FnacDartyModelFactory _modelFactory;
    protected readonly TestDataPlugin _plugin;

    #endregion

    #region Ctor

    public FnacDartyConfigurationController(IDateTimeHelper dateTimeHelper,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        IWorkContext workContext,
        FnacDartyAccountService accountService,
        FnacDartyManager fnacDartyManager,
        FnacDartyModelFactory modelFactory,
        TestDataPlugin plugin)
    {
        _dateTimeHelper = dateTimeHelper;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _workContext = workContext;
        _accountService = accountService;
        _fnacDartyManager = fnacDartyManager;
        _modelFactory = modelFactory;
        _plugin = plugin;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the schedule tasks of the plugin with the name of their run button
    /// </summary>
    /// <returns>Tuples of (run button name, task details)</returns>
    protected static IList<(string RunButtonName, (string SystemName, string Type, int Period) Task)> GetTasks()
    {
        // The run button name is also the resource suffix of the task label, the suffix of its
        // run-result text and the case RunTask switches on. A new task needs all three to match.
        return
        [
            ("ImportOrders", FnacDartyDefaults.ImportOrdersTask),
            ("SendShipments", FnacDartyDefaults.SendShipmentsTask),
            ("UploadOffers", FnacDartyDefaults.UploadOffersTask),
            ("SyncPriceStock", FnacDartyDefaults.SyncPriceStockTask)
        ];
    }

    /// <summary>
    /// Gets the generic attribute key of a block preference
    /// </summary>
    /// <param name="name">Preference name</param>
    /// <returns>Generic attribute key, or null when the name is unknown</returns>
    protected static string GetPreferenceKey(string name)
    {
        // Maps the posted preference name to its generic attribute key. nameof ties the accepted
        // names to the constant member names, so the name "HideTasksBlock" yields the value of
        // FnacDartyDefaults.HideTasksBlock. Any other name yields null, and SavePreference then
        // stores nothing.
        return name switch
        {
            nameof(FnacDartyDefaults.HideGeneralBlock) => FnacDartyDefaults.HideGeneralBlock,
            nameof(FnacDartyDefaults.HideTasksBlock) => FnacDartyDefaults.HideTasksBlock,
            nameof(FnacDartyDefaults.HideLicenseBlock) => FnacDartyDefaults.HideLicenseBlock,
            nameof(FnacDartyDefaults.HideOfferSearchBlock) => FnacDartyDefaults.HideOfferSearchBlock,
            nameof(FnacDartyDefaults.HideOrderSearchBlock) => FnacDartyDefaults.HideOrderSearchBlock,
            nameof(FnacDartyDefaults.HideLogSearchBlock) => FnacDartyDefaults.HideLogSearchBlock,
            nameof(FnacDartyDefaults.HideProductBlock) => FnacDartyDefaults.HideProductBlock,
            nameof(FnacDartyDefaults.HideOrderBlock) => FnacDartyDefaults.HideOrderBlock,
            _ => null
        };
    }

    /// <summary>
    /// Prepare the lists, licence, accounts, tasks and block preferences of the configuration model
    /// </summary>
    /// <param name="model">Configuration model</param>
    protected async Task PrepareModelAsync(ConfigurationModel model)
    {
        // The item whose value equals LogModeId as text is marked selected. PrepareModelAsync also
        // runs after a failed post, so the posted log mode keeps its selection.
        foreach (var item in await FnacDartyLogMode.All.ToSelectListAsync(false))
            model.AvailableLogModes.Add(new SelectListItem(item.Text, item.Value, item.Value == model.LogModeId.ToString()));

        //licence
        model.LicenseStatus = await _plugin.GetLicenseStatusAsync();
        // DateTime.MinValue stands for no trial end and leaves TrialPeriodEnd null. Any other UTC
        // value is shifted to the admin's time zone and shown as an invariant yyyy-MM-dd date.
        var trialEnd = await _plugin.GetTrialPeriodEndAsync();
        model.TrialPeriodEnd = trialEnd > DateTime.MinValue
            ? (await _dateTimeHelper.ConvertToUserTimeAsync(trialEnd, DateTimeKind.Utc)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : null;

        //accounts
        var accounts = await _accountService.GetAllAccountsAsync();
        // The total counts all accounts, and the active count only those with Active set.
        model.AccountCount = accounts.Count;
        model.ActiveAccountCount = accounts.Count(account => account.Active);

        //schedule tasks
        foreach (var (runButtonName, details) in GetTasks())
        {
            // Each task is looked up by its type. When none is found, Exists and Enabled are false
            // and the interval falls back to the default period.
            var task = await _scheduleTaskService.GetTaskByTypeAsync(details.Type);
            // The interval is whole minutes, from the seconds by integer division: 3600 gives 60
            // and 90 gives 1. Last start and last success stay null until the task has recorded
            // them; otherwise they are shown in the admin's time zone.
            model.ScheduleTasks.Add(new ScheduleTaskInfoModel
            {
                Name = await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Configuration.Tasks.{runButtonName}"),
                Exists = task != null,
                Enabled = task?.Enabled ?? false,
                IntervalMinutes = (task?.Seconds ?? details.Period) / 60,
                LastStart = task?.LastStartUtc is DateTime lastStart ? await _dateTimeHelper.ConvertToUserTimeAsync(lastStart, DateTimeKind.Utc) : null,
                LastSuccess = task?.LastSuccessUtc is DateTime lastSuccess ? await _dateTimeHelper.ConvertToUserTimeAsync(lastSuccess, DateTimeKind.Utc) : null,
                RunButtonName = runButtonName
            });
        }

        //block preferences of the current admin
        var customer = await _workContext.GetCurrentCustomerAsync();
        // Preferences belong to the current admin customer and read as false when never saved.
        // Only the three blocks of this page are read here; the log and offer list actions read
        // their own search-block keys.
        model.HideGeneralBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, FnacDartyDefaults.HideGeneralBlock);
        model.HideTasksBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, FnacDartyDefaults.HideTasksBlock);
        model.HideLicenseBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, FnacDartyDefaults.HideLicenseBlock);
    }

    #endregion

    #region Methods

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Configure()
    {
        // The settings are loaded fresh on each request and copied field by field into the view
        // model, including the serial number and store URL.
        var settings = await _settingService.LoadSettingAsync<FnacDartyMarketplaceSettings>();
        var model = new ConfigurationModel
        {
            showDebugInfo = settings.showDebugInfo,
            SerialNumber = settings.SerialNumber,
            StoreUrl = settings.StoreUrl,
            LogModeId = settings.LogModeId,
            LogRetentionDays = settings.LogRetentionDays,
            PiiRetentionDays = settings.PiiRetentionDays,
            MaxAttempts = settings.MaxAttempts,
            OffersPerRun = settings.OffersPerRun,
            PriceStockPerRun = settings.PriceStockPerRun
        };
        // Fills the lists and read-only information that the form does not post back.
        await PrepareModelAsync(model);

        return View($"{FnacDartyDefaults.ViewPath}/Configure.cshtml", model);
    }

    [HttpPost]
    [FormValueRequired("save")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // On validation errors the posted values are kept and only the derived parts are rebuilt.
        // The select lists, task states and licence data are not part of the form post.
        if (!ModelState.IsValid)
        {
            await PrepareModelAsync(model);
            return View($"{FnacDartyDefaults.ViewPath}/Configure.cshtml", model);
        }

        var settings = await _settingService.LoadSettingAsync<FnacDartyMarketplaceSettings>();
        // The licence change test treats null as empty and trims only the posted values. So a
        // stored "ABC" against a posted " ABC " is no change, while a stored value with spaces
        // against the same text without them counts as a change.
        var licenceChanged = !string.Equals(settings.SerialNumber ?? string.Empty, model.SerialNumber?.Trim() ?? string.Empty)
            || !string.Equals(settings.StoreUrl ?? string.Empty, model.StoreUrl?.Trim() ?? string.Empty);

        // SerialNumber and StoreUrl are not copied here. Only the settings below are written by
        // SaveSettingAsync.
        settings.showDebugInfo = model.showDebugInfo;
        settings.LogModeId = model.LogModeId;
        settings.LogRetentionDays = model.LogRetentionDays;
        settings.PiiRetentionDays = model.PiiRetentionDays;
        settings.MaxAttempts = model.MaxAttempts;
        settings.OffersPerRun = model.OffersPerRun;
        settings.PriceStockPerRun = model.PriceStockPerRun;
        await _settingService.SaveSettingAsync(settings);
        // The save is confirmed before the licence check, so one post can show both notifications.
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Configuration.Saved"));

        //the serial number and the store URL are saved and checked by the plugin
        if (licenceChanged)
        {
            // Only Active and Trial are reported as success. Every other status shows the same
            // localized text as an error.
            var status = await _plugin.RegisterSerialNumberAsync(model.SerialNumber, model.StoreUrl);
            var text = string.Format(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Configuration.License.Checked"),
                await _localizationService.GetLocalizedEnumAsync(status));
            if (status is LicenseStatus.Active or LicenseStatus.Trial)
                _notificationService.SuccessNotification(text);
            else
                _notificationService.ErrorNotification(text);
        }

        // Redirecting after the post reloads the page through the GET action, which reads the
        // settings back from storage.
        return RedirectToAction("Configure");
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunTask(string runButtonName)
    {
        // Each known button runs its manager job with a null first argument and waits for the run.
        // An unknown name gives a null result, which skips the notification and just returns to
        // the page.
        FnacDartyRunResult result = runButtonName switch
        {
            "ImportOrders" => await _fnacDartyManager.ImportOrdersAsync(null, waitForRun: true),
            "SendShipments" => await _fnacDartyManager.SendShipmentsAsync(null, waitForRun: true),
            "UploadOffers" => await _fnacDartyManager.UploadOffersAsync(null, waitForRun: true),
            "SyncPriceStock" => await _fnacDartyManager.SyncPriceStockAsync(null, waitForRun: true),
            _ => null
        };

        if (result != null)
        {
            // The result text key is the TestDataPlugin admin prefix, then RunResult and the
            // button name, e.g. RunResult.ImportOrders. The factory decides whether the result
            // counts as success.
            var (text, success) = await _modelFactory.FormatRunResultAsync(result, $"{TestDataPlugin.AdminResourcePrefix}RunResult.{runButtonName}");
            if (success)
                _notificationService.SuccessNotification(text);
            else
                _notificationService.ErrorNotification(text);
        }

        return RedirectToAction("Configure");
    }

    /// <summary>
    /// Save a block preference (hidden or shown) of the current admin, then go back to the page
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> SavePreference(string name, bool value, string returnUrl)
    {
        // Unknown names map to a null key, and nothing is saved for them.
        var key = GetPreferenceKey(name);
        if (key != null)
            await _genericAttributeService.SaveAttributeAsync(await _workContext.GetCurrentCustomerAsync(), key, value);

        // Only a non-empty local return URL is followed; any other value falls back to the
        // configuration page.
        if (!string.IsNullOrEmpty(returnUrl) && Url.IsLocalUrl(returnUrl))
            return Redirect(returnUrl);

        return RedirectToAction("Configure");
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> DownloadLogFile()
    {
        // A new logger instance is created per request. The bytes and any read error come back as
        // a pair.
        var logger = new ZENDATRALogger();
        var (content, error) = await logger.ReadAllBytesAsync();
        // When content is present, it is sent as plain text under the logger's file name.
        if (content != null)
            return File(content, "text/plain", logger.GetFileName());

        // Without content, the logger's error text is shown if there is one, otherwise the
        // localized empty-file message.
        _notificationService.WarningNotification(!string.IsNullOrEmpty(error)
            ? error
            : await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Configuration.LogFile.Empty"));

        return RedirectToAction("Configure");
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ClearLogFile()
    {
        // A null or empty error string counts as cleared; any other text is shown as the error.
        var error = await new ZENDATRALogger().ClearLogFileAsync();
        if (string.IsNullOrEmpty(error))
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Configuration.LogFile.Cleared"));
        else
            _notificationService.ErrorNotification(error);

        return RedirectToAction("Configure");
    }

    #endregion
}

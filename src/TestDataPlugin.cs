using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Components;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Marketplace.FnacDarty;

/// <summary>
/// Represents the plugin: install and uninstall, the admin widgets, and the licence and trial period
/// </summary>
public partial class TestDataPlugin : BasePlugin, IWidgetPlugin
{
    #region Constants

    /// <summary>
    /// Length of the trial period in days, counted from the first installation
    /// </summary>
    public const int TrialPeriodDays = 30;

    /// <summary>
    /// Key of the setting holding the date of the first installation; it is kept on uninstall, so a reinstall does not start a new trial
    /// </summary>
    public const string FirstInstallDateSettingKey = "MelveVo.Plugin.Marketplace.FnacDarty.FirstInstallDateUtc";

    /// <summary>
    /// Address of the configuration page
    /// </summary>
    public const string ConfigurationPageUrl = "~/Admin/FnacDartyConfiguration/Configure";

    /// <summary>
    /// Name of the HTTP client calling the licence service
    /// </summary>
    public const string LicenceHttpClientName = "MelveVo.Plugin.Marketplace.FnacDarty.Licence";

    #endregion

    #region Fields

    protected readonly IHttpClientFactory _httpClientFactory;
    protected readonly ILocalizationService _localizationService;
    protected readonly IPermissionService _permissionService;
    protected readonly IScheduleTaskService _scheduleTaskService;
    protected readonly ISettingService _settingService;

    /// <summary>
    /// Answer of the licence service for a serial number and store URL, kept for the lifetime of this instance (one request)
    /// </summary>
    protected (string SerialNumber, string StoreUrl, string ServiceUrl, bool Accepted)? _lastLicenceCheck;

    #endregion

    #region Ctor

    public TestDataPlugin(IHttpClientFactory httpClientFactory,
        ILocalizationService localizationService,
        IPermissionService permissionService,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService)
    {
        _httpClientFactory = httpClientFactory;
        _localizationService = localizationService;
        _permissionService = permissionService;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the four schedule tasks of the plugin
    /// </summary>
    /// <returns>Tuples of (system name, type, period in seconds)</returns>
    protected static IList<(string SystemName, string Type, int Period)> GetTaskDetails()
    {
        return
        [
            FnacDartyDefaults.ImportOrdersTask,
            FnacDartyDefaults.SendShipmentsTask,
            FnacDartyDefaults.UploadOffersTask,
            FnacDartyDefaults.SyncPriceStockTask
        ];
    }

    /// <summary>
    /// Gets the date of the first installation
    /// </summary>
    /// <returns>The date (UTC), or null when the plugin was never installed</returns>
    protected virtual async Task<DateTime?> GetFirstInstallDateAsync()
    {
        var value = await _settingService.GetSettingByKeyAsync<string>(FirstInstallDateSettingKey);
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date))
            return DateTime.SpecifyKind(date, DateTimeKind.Utc);

        return null;
    }

    /// <summary>
    /// Asks the vendor's licence service whether a serial number is valid for a store URL
    /// </summary>
    /// <param name="settings">Plugin settings (serial number, store URL, licence service address)</param>
    /// <returns>True only when the service answers that the serial number is valid</returns>
    protected virtual async Task<bool> IsSerialNumberAcceptedAsync(FnacDartyMarketplaceSettings settings)
    {
        if (string.IsNullOrWhiteSpace(settings.LicenseServiceUrl)
            || !Uri.TryCreate(settings.LicenseServiceUrl, UriKind.Absolute, out var serviceUri)
            || (serviceUri.Scheme != Uri.UriSchemeHttp && serviceUri.Scheme != Uri.UriSchemeHttps))
            return false;

        if (_lastLicenceCheck is { } last && last.SerialNumber == settings.SerialNumber
            && last.StoreUrl == settings.StoreUrl && last.ServiceUrl == settings.LicenseServiceUrl)
            return last.Accepted;

        var accepted = false;
        try
        {
            var client = _httpClientFactory.CreateClient(LicenceHttpClientName);
            client.Timeout = TimeSpan.FromSeconds(15);
            using var response = await client.PostAsJsonAsync(serviceUri, new LicenceCheckRequest(settings.SerialNumber, settings.StoreUrl));
            if (response.IsSuccessStatusCode)
            {
                var answer = await response.Content.ReadFromJsonAsync<LicenceCheckResponse>();
                accepted = answer?.Valid == true;
            }
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or JsonException or NotSupportedException or InvalidOperationException)
        {
            //an unreachable service or an unreadable answer is a refusal
            accepted = false;
        }

        _lastLicenceCheck = (settings.SerialNumber, settings.StoreUrl, settings.LicenseServiceUrl, accepted);

        return accepted;
    }

    /// <summary>
    /// Gets a locale resource, or the given English text when the resource is not installed
    /// </summary>
    /// <param name="key">Resource key</param>
    /// <param name="defaultText">English text</param>
    /// <returns>Text</returns>
    protected virtual async Task<string> GetResourceOrDefaultAsync(string key, string defaultText)
    {
        var text = await _localizationService.GetResourceAsync(key);

        return string.IsNullOrEmpty(text) || string.Equals(text, key, StringComparison.OrdinalIgnoreCase) ? defaultText : text;
    }

    #endregion

    #region Methods

    #region Plugin

    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        return ConfigurationPageUrl;
    }

    /// <summary>
    /// Install the plugin: settings, install date, locale resources, schedule tasks and permissions
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task InstallAsync()
    {
        //the date of the first installation starts the trial period; it stays across uninstall
        if (await GetFirstInstallDateAsync() is null)
            await _settingService.SetSettingAsync(FirstInstallDateSettingKey, DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));

        await _settingService.SaveSettingAsync(new FnacDartyMarketplaceSettings
        {
            showDebugInfo = false,
            LogRetentionDays = 30,
            PiiRetentionDays = 90,
            MaxAttempts = 5,
            OffersPerRun = 500,
            PriceStockPerRun = 1000,
            LogModeId = (int)FnacDartyLogMode.All,
            SerialNumber = string.Empty,
            StoreUrl = string.Empty,
            LicenseServiceUrl = string.Empty
        });

        await _localizationService.AddOrUpdateLocaleResourceAsync(GetLocaleResources()
            .Where(resource => !string.IsNullOrWhiteSpace(resource.Key))
            .ToDictionary(resource => resource.Key, resource => resource.Value, StringComparer.OrdinalIgnoreCase));

        //the existing tasks are read once, so that tasks whose details are equal are each inserted
        var existingTypes = (await _scheduleTaskService.GetAllTasksAsync(true)).Select(task => task.Type).ToHashSet();
        foreach (var (systemName, type, period) in GetTaskDetails())
        {
            if (existingTypes.Contains(type))
                continue;

            await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Name = systemName,
                Type = type,
                Seconds = period,
                Enabled = true,
                LastEnabledUtc = DateTime.UtcNow,
                StopOnError = false
            });
        }

        await _permissionService.InstallPermissionsAsync(new FnacDartyPermissionProvider());

        await base.InstallAsync();
    }

    /// <summary>
    /// Uninstall the plugin: settings, locale resources, schedule tasks and permissions (the date of the first installation stays)
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<FnacDartyMarketplaceSettings>();

        var prefixes = new[] { AdminResourcePrefix, ValidatorResourcePrefix, PanelResourcePrefix, EnumResourcePrefix };
        foreach (var prefix in prefixes)
            await _localizationService.DeleteLocaleResourcesAsync(prefix);
        if (!string.IsNullOrEmpty(FnacDartyDefaults.ResourcePrefix))
            await _localizationService.DeleteLocaleResourcesAsync(FnacDartyDefaults.ResourcePrefix);
        foreach (var key in GetLocaleResources().Keys.Where(key => !string.IsNullOrWhiteSpace(key)
            && !prefixes.Any(prefix => key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))))
        {
            await _localizationService.DeleteLocaleResourcesAsync(key);
        }

        var types = GetTaskDetails().Select(task => task.Type).ToHashSet();
        foreach (var task in (await _scheduleTaskService.GetAllTasksAsync(true)).Where(task => types.Contains(task.Type)).ToList())
            await _scheduleTaskService.DeleteTaskAsync(task);

        await _permissionService.UninstallPermissionsAsync(new FnacDartyPermissionProvider());

        await base.UninstallAsync();
    }

    #endregion

    #region Widgets

    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => true;

    /// <summary>
    /// Gets widget zones where this widget should be rendered
    /// </summary>
    /// <returns>The widget zones</returns>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        return Task.FromResult<IList<string>>(new List<string> { AdminWidgetZones.OrderDetailsBlock, AdminWidgetZones.ProductDetailsBlock });
    }

    /// <summary>
    /// Gets a type of a view component for displaying widget
    /// </summary>
    /// <param name="widgetZone">Name of the widget zone</param>
    /// <returns>View component type</returns>
    public Type GetWidgetViewComponent(string widgetZone)
    {
        if (widgetZone == AdminWidgetZones.OrderDetailsBlock)
            return typeof(FnacDartyOrderPanelViewComponent);

        if (widgetZone == AdminWidgetZones.ProductDetailsBlock)
            return typeof(FnacDartyProductPanelViewComponent);

        return null;
    }

    #endregion

    #region Licence

    /// <summary>
    /// Gets the end of the trial period
    /// </summary>
    /// <returns>The date (UTC); DateTime.MinValue when the plugin was never installed</returns>
    public virtual async Task<DateTime> GetTrialPeriodEndAsync()
    {
        var installDate = await GetFirstInstallDateAsync();

        return installDate?.AddDays(TrialPeriodDays) ?? DateTime.MinValue;
    }

    /// <summary>
    /// Gets the licence status: with a serial number, the answer of the licence service (Active or Expired);
    /// without one, the trial period (Trial or TrialExpired)
    /// </summary>
    /// <returns>The licence status</returns>
    public virtual async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        var settings = await _settingService.LoadSettingAsync<FnacDartyMarketplaceSettings>();

        if (!string.IsNullOrWhiteSpace(settings.SerialNumber))
            return await IsSerialNumberAcceptedAsync(settings) ? LicenseStatus.Active : LicenseStatus.Expired;

        return DateTime.UtcNow < await GetTrialPeriodEndAsync() ? LicenseStatus.Trial : LicenseStatus.TrialExpired;
    }

    /// <summary>
    /// Gets the licence message shown in the system warnings and returned by the gated runs
    /// </summary>
    /// <returns>Null when the licence or the trial period is valid; otherwise the message (plain text)</returns>
    public virtual async Task<string> GetMessageAboutLicenceAsync()
    {
        var status = await GetLicenseStatusAsync();
        var configurationUrl = ConfigurationPageUrl.TrimStart('~');

        return status switch
        {
            LicenseStatus.Expired => string.Format(await GetResourceOrDefaultAsync(PanelResourcePrefix + "Licence.Expired",
                "The licence is not valid: no marketplace run takes place. Enter a valid serial number on the configuration page ({0})."),
                configurationUrl),
            LicenseStatus.TrialExpired => string.Format(await GetResourceOrDefaultAsync(PanelResourcePrefix + "Licence.TrialExpired",
                "The trial period ended on {1}: no marketplace run takes place. Enter a serial number on the configuration page ({0})."),
                configurationUrl, (await GetTrialPeriodEndAsync()).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
            _ => null
        };
    }

    /// <summary>
    /// Saves a serial number and the store URL it is registered for, and checks them with the licence service
    /// </summary>
    /// <param name="serialNumber">Serial number</param>
    /// <param name="storeUrl">Store URL</param>
    /// <returns>The licence status after the check</returns>
    public virtual async Task<LicenseStatus> RegisterSerialNumberAsync(string serialNumber, string storeUrl)
    {
        var settings = await _settingService.LoadSettingAsync<FnacDartyMarketplaceSettings>();
        settings.SerialNumber = serialNumber?.Trim() ?? string.Empty;
        settings.StoreUrl = storeUrl?.Trim() ?? string.Empty;
        await _settingService.SaveSettingAsync(settings);

        _lastLicenceCheck = null;

        return await GetLicenseStatusAsync();
    }

    #endregion

    #endregion

    #region Nested classes

    /// <summary>
    /// Request sent to the licence service
    /// </summary>
    /// <param name="SerialNumber">Serial number</param>
    /// <param name="StoreUrl">Store URL</param>
    public record LicenceCheckRequest(string SerialNumber, string StoreUrl);

    /// <summary>
    /// Answer of the licence service
    /// </summary>
    /// <param name="Valid">Whether the serial number is valid for the store URL</param>
    /// <param name="Message">Reason given by the service</param>
    public record LicenceCheckResponse(bool Valid, string Message);

    #endregion
}

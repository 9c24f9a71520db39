// Part of the stand-in host: loads the plugin descriptor from plugin.json, installs and uninstalls the plugin,
// and points the plugin's licence-service address at this host's stand-in endpoint.
using FnacDarty.Stubs.Licensing;
using MelveVo.Plugin.Marketplace.FnacDarty;
using Microsoft.Extensions.Configuration;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace FnacDarty.Host.Infrastructure;

/// <summary>
/// Does nopCommerce's plugin bookkeeping for the one plugin of this host
/// </summary>
public class PluginHost(IServiceScopeFactory scopeFactory, IConfiguration configuration)
{
    #region Properties

    /// <summary>
    /// Gets the descriptor of the plugin (read from plugin.json)
    /// </summary>
    public PluginDescriptor Descriptor { get; protected set; }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the address of the licence service: configuration "LicenceService:Url", else this host's own stand-in endpoint
    /// </summary>
    protected virtual string GetLicenceServiceUrl()
    {
        var configured = configuration["LicenceService:Url"];
        if (!string.IsNullOrWhiteSpace(configured))
            return configured;

        var hostUrl = (configuration["urls"] ?? configuration["ASPNETCORE_URLS"] ?? "http://localhost:5000")
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .OrderBy(url => url.StartsWith("https", StringComparison.OrdinalIgnoreCase) ? 1 : 0)
            .First()
            .Replace("://*", "://localhost").Replace("://+", "://localhost")
            .Replace("://0.0.0.0", "://localhost").Replace("://[::]", "://localhost");

        return hostUrl.TrimEnd('/') + LicenceServiceStandIn.CheckPath;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads plugin.json and registers the descriptor
    /// </summary>
    public virtual void RegisterDescriptor(IServiceProvider services)
    {
        var path = new[]
        {
            Path.Combine(AppContext.BaseDirectory, "plugin.json"),
            Path.Combine(Path.GetDirectoryName(typeof(TestDataPlugin).Assembly.Location) ?? string.Empty, "plugin.json")
        }.First(File.Exists);

        Descriptor = PluginDescriptor.FromJson(File.ReadAllText(path));
        Descriptor.PluginType = typeof(TestDataPlugin);
        Descriptor.Installed = false;

        ((PluginService)services.GetRequiredService<IPluginService>()).Register(Descriptor);
    }

    /// <summary>
    /// Gets the plugin instance of a scope, with its descriptor
    /// </summary>
    public virtual TestDataPlugin GetPlugin(IServiceProvider scopedServices)
    {
        var plugin = scopedServices.GetRequiredService<TestDataPlugin>();
        plugin.PluginDescriptor = Descriptor;
        return plugin;
    }

    /// <summary>
    /// Gets the view component of a widget zone, or null when the plugin is not installed or does not use the zone
    /// </summary>
    public virtual async Task<Type> GetWidgetViewComponentAsync(IServiceProvider scopedServices, string widgetZone)
    {
        if (Descriptor?.Installed != true)
            return null;

        IWidgetPlugin widgetPlugin = GetPlugin(scopedServices);
        return (await widgetPlugin.GetWidgetZonesAsync()).Contains(widgetZone) ? widgetPlugin.GetWidgetViewComponent(widgetZone) : null;
    }

    /// <summary>
    /// Installs the plugin (InstallAsync), marks it installed and sets the licence-service address
    /// </summary>
    public virtual async Task InstallAsync()
    {
        using var scope = scopeFactory.CreateScope();
        await GetPlugin(scope.ServiceProvider).InstallAsync();
        Descriptor.Installed = true;

        var settingService = scope.ServiceProvider.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<FnacDartyMarketplaceSettings>();
        settings.LicenseServiceUrl = GetLicenceServiceUrl();
        await settingService.SaveSettingAsync(settings);
    }

    /// <summary>
    /// Uninstalls the plugin (UninstallAsync) and marks it not installed
    /// </summary>
    public virtual async Task UninstallAsync()
    {
        using var scope = scopeFactory.CreateScope();
        await GetPlugin(scope.ServiceProvider).UninstallAsync();
        Descriptor.Installed = false;
    }

    #endregion
}

/*
 * Checks the plugin lifecycle, the admin menu, and the trial and licence gates on job runs, each
 * test on a host of its own. GetInstalledStateAsync captures the install state as a tuple so that
 * install, uninstall and reinstall can be compared as whole values. The trial end is forced by
 * rewriting the first-install setting. The licence check is driven through
 * LicenceServiceHostFactory, which serves the host on a real port so the plugin's HTTP call
 * reaches the host's own licence endpoint.
 */
using System.Net;
using System.Net.Sockets;
using MelveVo.Plugin.Marketplace.FnacDarty;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;

namespace FnacDarty.Tests;

/// <summary>
/// Install and uninstall, the licence and trial period, and the admin menu
/// </summary>
public class PluginTests
{
    /// <summary>
    /// A resource key the plugin installs. The lookup counts as found when it returns anything
    /// other than the key itself.
    /// </summary>
    private const string MenuResource = "Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.Name";

    /// <summary>
    /// Returns, as one tuple, the number of scheduled tasks, whether the resource exists, whether
    /// the permission is granted, MaxAttempts and the trial end.
    /// </summary>
    private static Task<(int Tasks, bool Resource, bool Permission, int MaxAttempts, DateTime TrialEnd)> GetInstalledStateAsync(HostFactory factory) =>
        factory.RunAsync(async services =>
        {
            var resource = await services.GetRequiredService<ILocalizationService>().GetResourceAsync(MenuResource);
            var settings = await services.GetRequiredService<ISettingService>().LoadSettingAsync<FnacDartyMarketplaceSettings>();
            // Passing true to GetAllTasksAsync includes hidden tasks, so the count covers every
            // scheduled task.
            return ((await services.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync(true)).Count,
                resource != MenuResource,
                await services.GetRequiredService<IPermissionService>().AuthorizeAsync(FnacDartyPermissionProvider.ManageOffers),
                settings.MaxAttempts,
                await services.GetRequiredService<TestDataPlugin>().GetTrialPeriodEndAsync());
        });

    [Fact]
    public async Task Plugin_installs_uninstalls_and_installs_again_without_a_new_trial()
    {
        using var factory = new HostFactory();

        var installed = await GetInstalledStateAsync(factory);
        // A fresh install has 4 tasks, the resource, the permission, and MaxAttempts of 5.
        Assert.Equal((4, true, true, 5), (installed.Tasks, installed.Resource, installed.Permission, installed.MaxAttempts));
        // The trial ends at install time plus TrialPeriodDays, so it falls within the last day of
        // that window.
        Assert.InRange(installed.TrialEnd, DateTime.UtcNow.AddDays(TestDataPlugin.TrialPeriodDays - 1), DateTime.UtcNow.AddDays(TestDataPlugin.TrialPeriodDays));

        Assert.Equal(HttpStatusCode.Redirect, (await factory.PostFormAsync("/Admin/Plugin/Uninstall")).StatusCode);
        var uninstalled = await GetInstalledStateAsync(factory);
        // After uninstall the tasks, resource and permission are gone, and MaxAttempts loads as 0
        // since the stored settings are removed.
        Assert.Equal((0, false, false, 0), (uninstalled.Tasks, uninstalled.Resource, uninstalled.Permission, uninstalled.MaxAttempts));
        Assert.DoesNotContain("FnacDartyOffer/List", await factory.CreateClient().GetStringAsync("/Admin"));

        await factory.PostFormAsync("/Admin/Plugin/Install");
        var reinstalled = await GetInstalledStateAsync(factory);
        // The whole tuple must match, TrialEnd included, so reinstalling keeps the first install
        // date and does not start a new trial.
        Assert.Equal(installed, reinstalled);
    }

    [Fact]
    public async Task Admin_menu_lists_the_plugin_pages()
    {
        using var factory = new HostFactory();

        var page = await factory.CreateClient().GetStringAsync("/Admin");

        // Each of the five plugin pages must be linked from the admin home page.
        foreach (var url in new[] { "FnacDartyAccount/List", "FnacDartyOffer/List", "FnacDartyOrder/List", "FnacDartyLog/List", "FnacDartyConfiguration/Configure" })
            Assert.Contains("/Admin/" + url, page);
    }

    [Fact]
    public async Task After_the_trial_a_run_returns_the_licence_message_and_the_warning_shows_it()
    {
        using var factory = new HostFactory();
        var client = factory.CreateClient();
        // The warning must be absent before the install date is moved back.
        Assert.DoesNotContain("trial period ended", await client.GetStringAsync("/Admin/Common/Warnings"));

        // Setting the first install date to TrialPeriodDays + 1 days ago, in round-trip "O"
        // format, puts the trial one day past its end.
        await factory.RunAsync(services => services.GetRequiredService<ISettingService>().SetSettingAsync(TestDataPlugin.FirstInstallDateSettingKey,
            DateTime.UtcNow.AddDays(-TestDataPlugin.TrialPeriodDays - 1).ToString("O")));

        // Calling the manager directly returns the licence message among its errors.
        var result = await factory.RunAsync(services => services.GetRequiredService<FnacDartyManager>().ImportOrdersAsync(null, true));
        Assert.Contains(result.Errors, error => error.Contains("trial period ended"));

        // A run started from the page leaves the message on the configuration page and on the
        // warnings page.
        await factory.PostFormAsync("/Admin/FnacDartyConfiguration/RunTask", ("runButtonName", "UploadOffers"));
        Assert.Contains("trial period ended", await client.GetStringAsync("/Admin/FnacDartyConfiguration/Configure"));
        Assert.Contains("trial period ended", await client.GetStringAsync("/Admin/Common/Warnings"));
    }

    [Fact]
    public async Task A_serial_number_is_refused_by_the_licence_service_and_runs_stop()
    {
        using var factory = new LicenceServiceHostFactory();

        // Saves a serial number through the configuration form, with the other required fields
        // valid, so that the plugin checks it with the licence endpoint.
        await factory.PostFormAsync("/Admin/FnacDartyConfiguration/Configure", ("save", "save"),
            ("SerialNumber", "ABCD-1234"), ("StoreUrl", "http://localhost:5080/"), ("LogModeId", "10"), ("LogRetentionDays", "30"),
            ("PiiRetentionDays", "90"), ("MaxAttempts", "5"), ("OffersPerRun", "500"), ("PriceStockPerRun", "1000"));

        await factory.RunAsync(async services =>
        {
            // The endpoint's refusal leaves the licence Expired, and a shipment run then returns
            // the invalid-licence error.
            Assert.Equal(LicenseStatus.Expired, await services.GetRequiredService<TestDataPlugin>().GetLicenseStatusAsync());
            var result = await services.GetRequiredService<FnacDartyManager>().SendShipmentsAsync(null, true);
            Assert.Contains(result.Errors, error => error.Contains("licence is not valid"));
        });
    }

    /// <summary>
    /// The host on a real port, so that the plugin reaches the licence service's stand-in over HTTP
    /// </summary>
    private class LicenceServiceHostFactory : HostFactory
    {
        private readonly int _port;

        /// <summary>
        /// Binding to port 0 on loopback lets the system pick a free port, which is read and
        /// released before Kestrel is started on it.
        /// </summary>
        public LicenceServiceHostFactory()
        {
            using var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // UseKestrel makes the factory serve over a real socket instead of the in-memory test
            // server, so the plugin's HTTP call can reach it.
            UseKestrel(_port);
            // Test clients must target the same port that Kestrel listens on.
            ClientOptions.BaseAddress = new Uri($"http://127.0.0.1:{_port}");
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            base.ConfigureWebHost(builder);
            // Points the licence check at the host's own endpoint on that port.
            builder.UseSetting("LicenceService:Url", $"http://127.0.0.1:{_port}/licence-service/check");
        }
    }
}

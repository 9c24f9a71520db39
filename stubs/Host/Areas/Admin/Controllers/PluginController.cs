// Part of the stand-in host: the local plugins page, with install and uninstall.
using FnacDarty.Host.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Messages;

namespace FnacDarty.Host.Areas.Admin.Controllers;

/// <summary>
/// Local plugins
/// </summary>
[Area("Admin")]
public class PluginController(PluginHost pluginHost, INotificationService notificationService) : Controller
{
    /// <summary>
    /// Shows the plugin descriptor
    /// </summary>
    public IActionResult List()
    {
        ViewBag.ConfigurationUrl = pluginHost.GetPlugin(HttpContext.RequestServices).GetConfigurationPageUrl();
        return View(pluginHost.Descriptor);
    }

    /// <summary>
    /// Installs the plugin
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Install()
    {
        if (!pluginHost.Descriptor.Installed)
        {
            await pluginHost.InstallAsync();
            notificationService.SuccessNotification($"{pluginHost.Descriptor.FriendlyName} installed.");
        }

        return RedirectToAction(nameof(List));
    }

    /// <summary>
    /// Uninstalls the plugin
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Uninstall()
    {
        if (pluginHost.Descriptor.Installed)
        {
            await pluginHost.UninstallAsync();
            notificationService.SuccessNotification($"{pluginHost.Descriptor.FriendlyName} uninstalled.");
        }

        return RedirectToAction(nameof(List));
    }
}

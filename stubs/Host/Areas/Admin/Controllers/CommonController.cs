// Part of the stand-in host: System > Warnings, filled by the consumers of SystemWarningCreatedEvent.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace FnacDarty.Host.Areas.Admin.Controllers;

/// <summary>
/// System pages
/// </summary>
[Area("Admin")]
public class CommonController(IEventPublisher eventPublisher) : Controller
{
    /// <summary>
    /// Lists the system warnings
    /// </summary>
    public async Task<IActionResult> Warnings()
    {
        var warnings = new List<SystemWarningModel>
        {
            new() { Level = SystemWarningLevel.Pass, Text = "Stand-in store: data is kept in memory and reset at each start." }
        };
        await eventPublisher.PublishAsync(new SystemWarningCreatedEvent(warnings));

        return View(warnings);
    }
}

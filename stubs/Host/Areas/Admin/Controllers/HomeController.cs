// Part of the stand-in host: the admin home page (a list of links).
using Microsoft.AspNetCore.Mvc;

namespace FnacDarty.Host.Areas.Admin.Controllers;

/// <summary>
/// Admin home page
/// </summary>
[Area("Admin")]
public class HomeController : Controller
{
    /// <summary>
    /// Shows the links of the stand-in admin
    /// </summary>
    public IActionResult Index() => View();
}

// Stand-in for nopCommerce (Nop.Web.Areas.Admin.Controllers): base of the admin controllers.
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web.Areas.Admin.Controllers;

[Area(AreaNames.ADMIN)]
public abstract class BaseAdminController : Controller
{
    /// <summary>Refusal of an admin page (403)</summary>
    protected virtual IActionResult AccessDeniedView() => StatusCode(403);

    /// <summary>Refusal or failure of a grid/AJAX call: JSON with an error text</summary>
    protected virtual JsonResult ErrorJson(string error) => Json(new { error });
}

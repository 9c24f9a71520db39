// Stand-in for nopCommerce (Nop.Web.Areas.Admin.Controllers): base of the admin controllers.
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web.Areas.Admin.Controllers;

[Area(AreaNames.ADMIN)]
public abstract class BaseAdminController : Controller
{
}

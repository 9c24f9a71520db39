// Stand-in for nopCommerce (Nop.Web.Framework.Mvc.Filters): permission check before an admin action.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Security;

namespace Nop.Web.Framework.Mvc.Filters;

/// <summary>Refuses the action (403) unless the current customer has every listed permission</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class CheckPermissionAttribute(params string[] permissions) : Attribute, IAsyncAuthorizationFilter
{
    public IList<string> Permissions { get; } = permissions ?? [];

    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        var permissionService = context.HttpContext.RequestServices.GetRequiredService<IPermissionService>();
        foreach (var permission in Permissions)
        {
            if (await permissionService.AuthorizeAsync(permission))
                continue;
            context.Result = new StatusCodeResult(403);
            return;
        }
    }
}

// Stand-in for nopCommerce (Nop.Web.Framework.Controllers): action selection by the posted button name.
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Controllers;

/// <summary>The action is selected only when the posted form holds one of the given names</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class FormValueRequiredAttribute(params string[] submitButtonNames) : ActionMethodSelectorAttribute
{
    public IList<string> SubmitButtonNames { get; } = submitButtonNames;

    public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
    {
        var request = routeContext.HttpContext.Request;
        if (!request.HasFormContentType)
            return false;
        var keys = request.Form.Keys;
        return SubmitButtonNames.Any(name => keys.Any(key => key.Equals(name, StringComparison.OrdinalIgnoreCase)));
    }
}

/// <summary>Sets a bool action parameter to whether the posted form holds the given name</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName) : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var request = context.HttpContext.Request;
        context.ActionArguments[actionParameterName] = request.HasFormContentType
            && request.Form.Keys.Any(key => key.Equals(formKeyName, StringComparison.OrdinalIgnoreCase));
    }
}

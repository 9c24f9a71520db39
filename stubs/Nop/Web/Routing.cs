// Stand-in for nopCommerce (Nop.Web.Framework.Mvc.Routing): route provider contract, area names.
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Routing;

public interface IRouteProvider
{
    void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
    int Priority { get; }
}

public static class AreaNames
{
    public const string ADMIN = "Admin";
}

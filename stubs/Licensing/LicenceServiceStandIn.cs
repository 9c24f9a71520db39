// Stand-in for the plugin vendor's licence service, which is not available here.
// The plugin (TestDataPlugin) posts {serialNumber, storeUrl} as JSON to the address in
// FnacDartyMarketplaceSettings.LicenseServiceUrl; this endpoint refuses every serial number.
// It is compiled into the stand-in host (stubs/Host), which points the setting at it.

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace FnacDarty.Stubs.Licensing;

/// <summary>
/// Maps the stand-in of the vendor's licence service
/// </summary>
public static class LicenceServiceStandIn
{
    /// <summary>
    /// Path of the licence check endpoint
    /// </summary>
    public const string CheckPath = "/licence-service/check";

    /// <summary>
    /// Maps POST /licence-service/check, which answers that no serial number is valid
    /// </summary>
    /// <param name="endpoints">Endpoint route builder</param>
    /// <returns>The endpoint convention builder</returns>
    public static IEndpointConventionBuilder MapLicenceServiceStandIn(this IEndpointRouteBuilder endpoints)
    {
        return endpoints.MapPost(CheckPath, () =>
            Results.Json(new { valid = false, message = "Serial number refused: this is a stand-in of the licence service, which accepts no serial number." }));
    }
}

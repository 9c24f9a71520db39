using Nop.Core.Domain.Customers;
using Nop.Services.Security;

namespace MelveVo.Plugin.Marketplace.FnacDarty;

/// <summary>
/// Represents the permissions of the plugin
/// </summary>
public class FnacDartyPermissionProvider : IPermissionConfigManager
{
    #region Constants

    /// <summary>
    /// System name of the permission to manage the offers (and the plugin menu)
    /// </summary>
    public const string ManageOffers = "ManageFnacDartyOffers";

    /// <summary>
    /// System name of the permission to manage the marketplace orders
    /// </summary>
    public const string ManageFnacDarty = "ManageFnacDarty";

    /// <summary>
    /// System name of the permission to send the shipments to the marketplace
    /// </summary>
    public const string ManageFnacDartyShipments = "ManageFnacDartyShipments";

    /// <summary>
    /// Category of the permissions
    /// </summary>
    private const string Category = "Plugin";

    #endregion

    #region Properties

    /// <summary>
    /// Gets all permission configurations, granted to administrators
    /// </summary>
    public IList<PermissionConfig> AllConfigs => new List<PermissionConfig>
    {
        new("Admin area. Fnac Darty. Manage offers", ManageOffers, Category, NopCustomerDefaults.AdministratorsRoleName),
        new("Admin area. Fnac Darty. Manage orders", ManageFnacDarty, Category, NopCustomerDefaults.AdministratorsRoleName),
        new("Admin area. Fnac Darty. Manage shipments", ManageFnacDartyShipments, Category, NopCustomerDefaults.AdministratorsRoleName)
    };

    #endregion
}

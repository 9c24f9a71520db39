// Part of the stand-in host: builds the admin menu as nopCommerce does (a root tree, then AdminMenuCreatedEvent for the plugins).
using Nop.Core.Events;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace FnacDarty.Host.Infrastructure;

/// <summary>
/// Builds the admin menu of a request
/// </summary>
public class AdminMenuBuilder(IEventPublisher eventPublisher, IPermissionService permissionService)
{
    #region Utilities

    /// <summary>
    /// Creates a menu item
    /// </summary>
    protected static AdminMenuItem Item(string systemName, string title, string url = null, params AdminMenuItem[] children) => new()
    {
        SystemName = systemName,
        Title = title,
        Url = url,
        Visible = true,
        ChildNodes = children.ToList()
    };

    /// <summary>
    /// Removes the hidden items and those whose permissions the current customer lacks
    /// </summary>
    protected virtual async Task PruneAsync(AdminMenuItem item)
    {
        foreach (var child in item.ChildNodes.ToList())
        {
            var allowed = child.Visible;
            if (allowed && child.PermissionNames?.Any() == true)
            {
                allowed = false;
                foreach (var permission in child.PermissionNames)
                    allowed |= await permissionService.AuthorizeAsync(permission);
            }

            if (!allowed)
                item.ChildNodes.Remove(child);
            else
                await PruneAsync(child);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Builds the root menu item, lets the consumers add to it, and prunes it
    /// </summary>
    public virtual async Task<AdminMenuItem> BuildAsync()
    {
        var root = Item("Home", "Dashboard", "~/Admin",
            Item("Catalog", "Catalog", null,
                Item("Products", "Products", "~/Admin/Product/List")),
            Item("Sales", "Sales", null,
                Item("Orders", "Orders", "~/Admin/Order/List")),
            Item("Configuration", "Configuration", null,
                Item("Local plugins", "Plugins", "~/Admin/Plugin/List")),
            Item("System", "System", null,
                Item("Warnings", "Warnings", "~/Admin/Common/Warnings")));

        await eventPublisher.PublishAsync(new AdminMenuCreatedEvent(root));
        await PruneAsync(root);

        return root;
    }

    #endregion
}

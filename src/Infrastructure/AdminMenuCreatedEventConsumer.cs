/*
 * Adds the plugin's entries to the admin menu when it is built. HandleEventAsync first requires a
 * root menu and the ManageOffers permission. It then inserts an Offers link after Products under
 * Catalog and finds or creates a Partner group. It adds the plugin node to that group, sorts the
 * group by title, and fills the node with five links built by CreateChildMenuItem. Titles come
 * from locale resources under the plugin's resource prefix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Infrastructure
{
    /// <summary>
    /// Represents admin menu created event consumer
    /// </summary>
    public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;

        #endregion

        #region Ctor

        public AdminMenuCreatedEventConsumer(ILocalizationService localizationService,
            IPermissionService permissionService)
        {
            _localizationService = localizationService;
            _permissionService = permissionService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create a child menu item
        /// </summary>
        /// <param name="resourceName">Locale resource name of menu item</param>
        /// <param name="url">URL</param>
        /// <param name="systemName">System name of plugin menu item</param>
        /// <returns>Result of menu item creating</returns>
        private async Task<AdminMenuItem> CreateChildMenuItem(string resourceName, string url, string systemName)
        {
            // The title is looked up as ResourcePrefix plus resourceName, while SystemName is the
            // plugin system name, a dot and systemName. The two names can differ: the Configure
            // link uses resource "Configure" but gets SystemName ending ".Configuration". Unlike
            // the Catalog entry, these items set no PermissionNames.
            return new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync(FnacDartyDefaults.ResourcePrefix + resourceName),
                Url = url,
                Visible = true,
                SystemName = FnacDartyDefaults.SystemName + "." + systemName,
                IconClass = "far fa-dot-circle"
            };
        }

        /// <summary>
        /// Handle event 
        /// </summary>
        /// <param name="eventMessage">Event</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            // With no root menu there is nothing to attach to, so nothing is added.
            if (eventMessage.RootMenuItem == null)
                return;

            //check permission
            if (!await _permissionService.AuthorizeAsync(FnacDartyPermissionProvider.ManageOffers))
                return;

            var rootMenuItem = eventMessage.RootMenuItem;

            var catalogNode = rootMenuItem.GetItemBySystemName("Catalog");
            // If no Catalog node is found, only the Offers shortcut is skipped, and the Partner
            // group is still built.
            if (catalogNode is not null)
            {
                catalogNode.InsertAfter("Products", new AdminMenuItem
                {
                    Title = await _localizationService.GetResourceAsync(FnacDartyDefaults.ResourcePrefix + "Offers"),
                    Url = "~/Admin/FnacDartyOffer/List",
                    Visible = true,
                    SystemName = FnacDartyDefaults.SystemName + ".Offers",
                    IconClass = "far fa-dot-circle",
                    PermissionNames = new List<string> { FnacDartyPermissionProvider.ManageOffers }
                });
            }

            // Only the root's direct children are searched here, unlike the Catalog lookup. Any
            // existing node whose SystemName is "Partner" is reused rather than duplicated.
            var companyNode = rootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == "Partner");
            if (companyNode is null)
            {
                // A group created here gets the literal title "Partner", not a localized resource.
                companyNode = new AdminMenuItem()
                {
                    Visible = true,
                    SystemName = "Partner",
                    Title = "Partner",
                    IconClass = "far fa-dot-circle"
                };

                rootMenuItem.ChildNodes.Add(companyNode);
            }

            //menu item for current plugin
            var pluginMenuItem = new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync(FnacDartyDefaults.ResourcePrefix + FnacDartyDefaults.SystemName),
                Visible = true,
                SystemName = FnacDartyDefaults.SystemName,
                IconClass = "far fa-dot-circle"
            };
            companyNode.ChildNodes.Add(pluginMenuItem);
            // Sorting by the localized title means sibling order depends on the admin language.
            // The list is replaced by a new one, but pluginMenuItem still refers to the same
            // object, so its children can be added afterwards.
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

            // These children are not sorted, so the order of the calls below is their display
            // order. Offers appears both here and under Catalog.
            pluginMenuItem.ChildNodes.Add(await CreateChildMenuItem("Accounts", "~/Admin/FnacDartyAccount/List", "Accounts"));
            pluginMenuItem.ChildNodes.Add(await CreateChildMenuItem("Orders", "~/Admin/FnacDartyOrder/List", "Orders"));
            pluginMenuItem.ChildNodes.Add(await CreateChildMenuItem("Offers", "~/Admin/FnacDartyOffer/List", "Offers"));
            pluginMenuItem.ChildNodes.Add(await CreateChildMenuItem("Log", "~/Admin/FnacDartyLog/List", "Log"));
            pluginMenuItem.ChildNodes.Add(await CreateChildMenuItem("Configure", "~/Admin/FnacDartyConfiguration/Configure", "Configuration"));
        }

        #endregion
    }
}

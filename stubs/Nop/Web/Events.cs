// Stand-in for nopCommerce (Nop.Web.Framework.Events): the admin menu event.
using Nop.Web.Framework.Menu;

namespace Nop.Web.Framework.Events;

public class AdminMenuCreatedEvent(AdminMenuItem rootMenuItem)
{
    public AdminMenuItem RootMenuItem { get; } = rootMenuItem;
}

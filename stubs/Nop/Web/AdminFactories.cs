// Stand-in for nopCommerce (Nop.Web.Areas.Admin.Factories): imported by the plugin, nothing used.
namespace Nop.Web.Areas.Admin.Factories;

public interface IBaseAdminModelFactory { }

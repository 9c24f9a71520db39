// Stand-in for nopCommerce (Nop.Services.Shipping.Date): imported by the plugin, nothing used.
namespace Nop.Services.Shipping.Date;

public interface IDateRangeService { }

// Stand-in for nopCommerce (Nop.Services.Media): imported by the plugin, nothing used.
namespace Nop.Services.Media;

public interface IPictureService { }

// Stand-in for nopCommerce (Nop.Services.Seo): imported by the plugin, nothing used.
namespace Nop.Services.Seo;

public interface IUrlRecordService { }

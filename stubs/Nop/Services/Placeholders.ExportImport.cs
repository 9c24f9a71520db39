// Stand-in for nopCommerce (Nop.Services.ExportImport): imported by the plugin, nothing used.
namespace Nop.Services.ExportImport;

public interface IImportManager { }

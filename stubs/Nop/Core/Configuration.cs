// Stand-in for nopCommerce (Nop.Core.Configuration): settings marker and the stored setting row.
namespace Nop.Core.Configuration;

/// <summary>Marker of a settings class loaded and saved by ISettingService</summary>
public interface ISettings { }

public class Setting : BaseEntity
{
    public string Name { get; set; }
    public string Value { get; set; }
    public int StoreId { get; set; }
}

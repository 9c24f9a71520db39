// Stand-in for nopCommerce (Nop.Core.Domain.Localization): languages and locale resources.
namespace Nop.Core.Domain.Localization;

/// <summary>
/// nopCommerce's UniqueSeoCode and Rtl fields are missing here.
/// </summary>
public class Language : BaseEntity
{
    public string Name { get; set; }
    public string LanguageCulture { get; set; }
    public bool Published { get; set; } = true;
    public int DisplayOrder { get; set; }
}

public class LocaleStringResource : BaseEntity
{
    public int LanguageId { get; set; }
    public string ResourceName { get; set; }
    public string ResourceValue { get; set; }
}

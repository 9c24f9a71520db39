// Stand-in for nopCommerce (Nop.Web.Framework.Localization): localizer used by views.
using Microsoft.AspNetCore.Html;

namespace Nop.Web.Framework.Localization;

public delegate LocalizedString Localizer(string text, params object[] args);

/// <summary>A localized text, written to the page as is</summary>
public class LocalizedString(string localized) : HtmlString(localized)
{
    public string Text { get; } = localized;
}

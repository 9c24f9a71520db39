// Stand-in for nopCommerce (Nop.Web.Framework.Mvc.Razor): base page of the views, with T(...) for resources.
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Localization;
using Nop.Web.Framework.Localization;

namespace Nop.Web.Framework.Mvc.Razor;

public abstract class NopRazorPage<TModel> : RazorPage<TModel>
{
    private Localizer _localizer;

    /// <summary>Locale resource of that key, formatted with the arguments</summary>
    public Localizer T => _localizer ??= (text, args) =>
    {
        var localizationService = Context.RequestServices.GetRequiredService<ILocalizationService>();
        var value = localizationService.GetResourceAsync(text).GetAwaiter().GetResult();
        return new LocalizedString(args is { Length: > 0 } ? string.Format(value, args) : value);
    };
}

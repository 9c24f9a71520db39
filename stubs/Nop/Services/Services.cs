// Stand-in for nopCommerce (Nop.Services): enum select lists with localized names.
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Services;

public static class EnumSelectListExtensions
{
    /// <summary>Select list of the enum's values (value = the int, text = the localized name)</summary>
    public static async Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true, int[] valuesToExclude = null,
        bool useLocalization = true) where TEnum : struct, Enum
    {
        var localizationService = useLocalization ? EngineContext.Current?.Resolve<ILocalizationService>() : null;
        var items = new List<SelectListItem>();
        foreach (var value in Enum.GetValues<TEnum>())
        {
            var id = Convert.ToInt32(value);
            if (valuesToExclude?.Contains(id) == true)
                continue;
            // Without localization this stub gives the bare enum name as the text, where
            // nopCommerce splits that name into separate words.
            var text = localizationService != null ? await localizationService.GetLocalizedEnumAsync(value) : value.ToString();
            items.Add(new SelectListItem(text, id.ToString()));
        }

        return new SelectList(items, "Value", "Text", markCurrentAsSelected ? Convert.ToInt32(enumObj).ToString() : null);
    }
}

// Stand-in for nopCommerce (Nop.Services.Localization): locale resources and languages, really stored.
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

public interface ILocalizationService
{
    Task<string> GetResourceAsync(string resourceKey);
    Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct;
    Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
    Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
}

/// <summary>Resources keyed case-insensitively; the first language is the working one</summary>
public class LocalizationService(IRepository<LocaleStringResource> resourceRepository, ILanguageService languageService) : ILocalizationService
{
    protected async Task<int> LanguageIdAsync(int? languageId) =>
        languageId ?? (await languageService.GetAllLanguagesAsync()).FirstOrDefault()?.Id ?? 0;

    /// <summary>
    /// When the working language has no resource for the key, this falls back to another language's
    /// resource. nopCommerce looks only in the requested language and otherwise returns the key.
    /// </summary>
    protected async Task<string> FindAsync(string key)
    {
        var languageId = await LanguageIdAsync(null);
        return resourceRepository.Table
            .Where(r => string.Equals(r.ResourceName, key.Trim(), StringComparison.OrdinalIgnoreCase))
            .OrderBy(r => r.LanguageId == languageId ? 0 : 1).ThenBy(r => r.Id)
            .FirstOrDefault()?.ResourceValue;
    }

    public async Task<string> GetResourceAsync(string resourceKey) =>
        string.IsNullOrEmpty(resourceKey) ? string.Empty : await FindAsync(resourceKey) ?? resourceKey;

    /// <summary>
    /// A missing resource gives the bare member name here. nopCommerce splits a Pascal-case name
    /// into separate words.
    /// </summary>
    public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct
    {
        var value = await FindAsync($"Enums.{typeof(TEnum).FullName}.{enumValue}");
        return string.IsNullOrEmpty(value) ? enumValue.ToString() : value;
    }

    /// <summary>
    /// A null languageId writes only to the first language here. nopCommerce then writes the
    /// resources for every language.
    /// </summary>
    public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        var id = await LanguageIdAsync(languageId);
        var stored = resourceRepository.Table.Where(r => r.LanguageId == id).ToList();
        foreach (var (name, value) in resources)
        {
            var resource = stored.FirstOrDefault(r => string.Equals(r.ResourceName, name, StringComparison.OrdinalIgnoreCase));
            if (resource == null)
                await resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = id, ResourceName = name, ResourceValue = value });
            else
            {
                resource.ResourceValue = value;
                await resourceRepository.UpdateAsync(resource);
            }
        }
    }

    public Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null) =>
        resourceRepository.DeleteAsync(r => (languageId == null || r.LanguageId == languageId)
            && r.ResourceName.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase));
}

public interface ILanguageService
{
    Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
}

public class LanguageService(IRepository<Language> languageRepository) : ILanguageService
{
    public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
        Task.FromResult<IList<Language>>(languageRepository.Table.Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToList());
}

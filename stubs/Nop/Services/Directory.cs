// Stand-in for nopCommerce (Nop.Services.Directory): currencies, countries, states, really stored.
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

public interface ICurrencyService
{
    Task<Currency> GetCurrencyByIdAsync(int currencyId);
    Task<Currency> GetCurrencyByCodeAsync(string currencyCode);
    Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency);
}

/// <summary>Rates are relative to the primary store currency (CurrencySettings.PrimaryStoreCurrencyId)</summary>
public class CurrencyService(IRepository<Currency> currencyRepository, CurrencySettings currencySettings) : ICurrencyService
{
    public Task<Currency> GetCurrencyByIdAsync(int currencyId) => currencyRepository.GetByIdAsync(currencyId);

    public Task<Currency> GetCurrencyByCodeAsync(string currencyCode) =>
        Task.FromResult(string.IsNullOrEmpty(currencyCode) ? null
            : currencyRepository.Table.FirstOrDefault(c => string.Equals(c.CurrencyCode, currencyCode, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// nopCommerce converts through the primary exchange rate currency, which can differ from the
    /// primary store currency. It divides by the source rate only when the source is not that
    /// currency.
    /// </summary>
    public async Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency)
    {
        ArgumentNullException.ThrowIfNull(targetCurrency);
        var primary = await GetCurrencyByIdAsync(currencySettings.PrimaryStoreCurrencyId)
            ?? throw new Nop.Core.NopException("Primary store currency cannot be loaded");
        if (primary.Id == targetCurrency.Id || primary.Rate == targetCurrency.Rate)
            return amount;
        if (primary.Rate == 0)
            throw new Nop.Core.NopException("Primary store currency rate is 0");
        return amount * targetCurrency.Rate / primary.Rate;
    }
}

public interface ICountryService
{
    Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false);
    Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode);
    Task<Country> GetCountryByThreeLetterIsoCodeAsync(string threeLetterIsoCode);
}

public class CountryService(IRepository<Country> countryRepository) : ICountryService
{
    /// <summary>
    /// languageId is ignored and the order is by name alone. nopCommerce orders by display order
    /// and then by name.
    /// </summary>
    public Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false) =>
        Task.FromResult<IList<Country>>(countryRepository.Table.Where(c => showHidden || c.Published).OrderBy(c => c.Name).ToList());

    public Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode) =>
        Task.FromResult(string.IsNullOrEmpty(twoLetterIsoCode) ? null
            : countryRepository.Table.FirstOrDefault(c => string.Equals(c.TwoLetterIsoCode, twoLetterIsoCode, StringComparison.OrdinalIgnoreCase)));

    public Task<Country> GetCountryByThreeLetterIsoCodeAsync(string threeLetterIsoCode) =>
        Task.FromResult(string.IsNullOrEmpty(threeLetterIsoCode) ? null
            : countryRepository.Table.FirstOrDefault(c => string.Equals(c.ThreeLetterIsoCode, threeLetterIsoCode, StringComparison.OrdinalIgnoreCase)));
}

public interface IStateProvinceService
{
    Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false);
}

public class StateProvinceService(IRepository<StateProvince> stateRepository) : IStateProvinceService
{
    /// <summary>
    /// languageId is ignored and the order is by name alone, unlike nopCommerce's display order
    /// then name.
    /// </summary>
    public Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false) =>
        Task.FromResult<IList<StateProvince>>(stateRepository.Table.Where(s => s.CountryId == countryId && (showHidden || s.Published)).OrderBy(s => s.Name).ToList());
}

/*
 * Turns a marketplace address into a nop Address. The country is resolved from a 3-letter code, a
 * 2-letter code or a full name, and the default country is used when none matches. A flag tells
 * the caller that this fallback happened. The state, street lines and phone are then normalised to
 * fit the shop's address settings.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    /// <summary>
    /// Builds a nop address from the FnacDarty address payload; falls back to the default country when the mapping fails.
    /// The second value indicates whether the address country could not be resolved.
    /// </summary>
    protected virtual async Task<(Address Address, bool CountryNotFound)> PrepareAddressAsync(AddressInfo? details, string? email)
    {
        var countryValue = details?.Country?.Trim();
        // The lookup is chosen by length: "FRA" uses the three-letter ISO lookup, "FR" the
        // two-letter one, and any other length skips straight to the name search below.
        Country? country = string.IsNullOrEmpty(countryValue)
            ? null
            : countryValue.Length == 3
                ? await _countryService.GetCountryByThreeLetterIsoCodeAsync(countryValue)
                : countryValue.Length == 2
                    ? await _countryService.GetCountryByTwoLetterIsoCodeAsync(countryValue)
                    : null;
        if (country is null && !string.IsNullOrEmpty(countryValue))
        {
            // Failing that, the value is compared by name, ignoring case, against all countries
            // including hidden ones; for example "france" matches "France".
            var countries = await _countryService.GetAllCountriesAsync(0, true);
            country = countries.FirstOrDefault(item =>
                string.Equals(item.Name, countryValue, StringComparison.InvariantCultureIgnoreCase));
        }

        // The flag is taken before the default is applied, so it stays true even when the default
        // country is then found.
        var countryNotFound = country is null;
        // If the default country also cannot be loaded, CountryId ends up null and no state is
        // searched.
        country ??= await _countryService.GetCountryByThreeLetterIsoCodeAsync(FnacDartyDefaults.DefaultCountryCode);

        int? stateProvinceId = null;
        // A state matches on its name or its abbreviation, ignoring case; no match leaves
        // StateProvinceId null.
        if (country is not null && !string.IsNullOrWhiteSpace(details?.State))
        {
            var stateName = details.State.Trim();
            var states = await _stateProvinceService.GetStateProvincesByCountryIdAsync(country.Id, 0, true);
            stateProvinceId = states.FirstOrDefault(item =>
                string.Equals(item.Name, stateName, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(item.Abbreviation, stateName, StringComparison.InvariantCultureIgnoreCase))?.Id;
        }

        var address1 = details?.Address1?.Trim() ?? string.Empty;
        // Address2 and Address3 are joined with a space and trimmed; for example "Bat A" and a
        // null third line give "Bat A".
        var address2 = $"{details?.Address2?.Trim()} {details?.Address3?.Trim()}".Trim();
        // When the shop has the second street line turned off, that text is appended to Address1,
        // so no part of the address is lost.
        if (!_addressSettings.StreetAddress2Enabled && !string.IsNullOrEmpty(address2))
        {
            address1 = $"{address1} {address2}".Trim();
            address2 = string.Empty;
        }

        // A blank landline number falls back to the mobile number.
        var phone = string.IsNullOrWhiteSpace(details?.Phone) ? details?.Mobile : details.Phone;

        return (new Address
        {
            FirstName = CommonHelper.EnsureMaximumLength(details?.FirstName?.Trim(), 400),
            LastName = CommonHelper.EnsureMaximumLength(details?.LastName?.Trim(), 400),
            Email = email,
            Company = details?.Company?.Trim(),
            CountryId = country?.Id,
            StateProvinceId = stateProvinceId,
            City = details?.City?.Trim(),
            Address1 = address1,
            Address2 = address2,
            ZipPostalCode = details?.ZipCode?.Trim(),
            PhoneNumber = phone?.Trim(),
            CreatedOnUtc = DateTime.UtcNow
        }, countryNotFound);
    }
}

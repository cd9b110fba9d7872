using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using System.Linq;
using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Services.Directory;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

/// <summary>
/// Translates OpenCart ISO codes and OpenCart zone rows into nopCommerce
/// countries and states.
/// </summary>
public class AddressHelper
{
    protected readonly ICountryService _countryService;
    protected readonly IStateProvinceService _stateProvinceService;
    private readonly Dictionary<string, Country?> _countries = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<int, IList<StateProvince>> _states = [];

    public AddressHelper(ICountryService countryService, IStateProvinceService stateProvinceService)
    {
        _countryService = countryService;
        _stateProvinceService = stateProvinceService;
    }

    public virtual async Task<Country?> GetCountryAsync(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;

        code = code.Trim();

        if (_countries.TryGetValue(code, out var existing))
            return existing;

        var country = await _countryService.GetCountryByTwoLetterIsoCodeAsync(code);

        _countries[code] = country;

        return country;
    }

    public virtual void ClearCache()
    {
        _countries.Clear();
        _states.Clear();
    }

    public virtual async Task<StateProvince?> GetStateAsync(int countryId, string? code, string? name)
    {
        if (countryId == 0 || (string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(name)))
            return null;

        if (!_states.TryGetValue(countryId, out var states))
        {
            states = await _stateProvinceService.GetStateProvincesByCountryIdAsync(countryId, 0, true);

            _states[countryId] = states;
        }

        var abbreviation = code?.Trim();

        if (!string.IsNullOrEmpty(abbreviation) && abbreviation.Contains('-'))
            abbreviation = abbreviation[(abbreviation.LastIndexOf('-') + 1)..];

        return states.FirstOrDefault(state =>
                   !string.IsNullOrEmpty(abbreviation)
                   && string.Equals(state.Abbreviation, abbreviation, StringComparison.OrdinalIgnoreCase))
               ?? states.FirstOrDefault(state =>
                   !string.IsNullOrWhiteSpace(name)
                   && string.Equals(state.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Builds a detached, valid Address from an OpenCart address JSON object.</summary>
    public virtual async Task<Address> BuildAsync(
        JsonElement address,
        string? email,
        string? phone,
        string fallbackName,
        SourceInfo source,
        Func<string, string, Task>? warn)
    {
        var isoCode = address.Str("iso_code_2");
        var countryId = address.Int("country_id") ?? 0;

        if (string.IsNullOrWhiteSpace(isoCode) && countryId > 0)
            isoCode = source?.GetCountry(countryId)?.IsoCode2;

        var country = await GetCountryAsync(isoCode);

        if (country == null && !string.IsNullOrEmpty(isoCode) && warn != null)
            await warn($"{Strings.NotInNopCommerce}: {isoCode}", $"{Strings.MissingCountryFor}: {isoCode}");

        var zoneCode = address.Str("zone_code");
        var zoneName = HtmlHelper.Decode(address.Str("zone") ?? address.Str("zone_name"));
        var zoneId = address.Int("zone_id") ?? 0;

        if (string.IsNullOrWhiteSpace(zoneCode) && string.IsNullOrWhiteSpace(zoneName) && zoneId > 0)
        {
            var zone = source?.GetZone(zoneId);

            zoneCode = zone?.Code;
            zoneName = zone?.Name;
        }

        var state = country == null
            ? null
            : await GetStateAsync(country.Id, zoneCode, zoneName);

        var chosenFirst = HtmlHelper.Decode(address.Str("firstname"));
        var chosenLast = HtmlHelper.Decode(address.Str("lastname"));

        if (string.IsNullOrWhiteSpace(chosenFirst) && string.IsNullOrWhiteSpace(chosenLast))
            (chosenFirst, chosenLast) = NameHelper.Split(fallbackName);

        return new Address
        {
            FirstName = CommonHelper.EnsureMaximumLength(NameHelper.OrDash(chosenFirst), 1000),
            LastName = CommonHelper.EnsureMaximumLength(NameHelper.OrDash(chosenLast), 1000),
            Email = email,
            Company = CommonHelper.EnsureMaximumLength(HtmlHelper.Decode(address.Str("company")), 1000),
            CountryId = country?.Id,
            StateProvinceId = state?.Id,
            County = null,
            City = CommonHelper.EnsureMaximumLength(HtmlHelper.Decode(address.Str("city")), 1000),
            Address1 = CommonHelper.EnsureMaximumLength(HtmlHelper.Decode(address.Str("address_1")), 1000),
            Address2 = CommonHelper.EnsureMaximumLength(HtmlHelper.Decode(address.Str("address_2")), 1000),
            ZipPostalCode = CommonHelper.EnsureMaximumLength(address.Str("postcode")?.Trim(), 1000),
            PhoneNumber = CommonHelper.EnsureMaximumLength(phone?.Trim(), 1000),
            FaxNumber = null,
            CreatedOnUtc = DateTime.UtcNow
        };
    }

    public static bool HasContent(JsonElement address)
        => !string.IsNullOrWhiteSpace(address.Str("iso_code_2"))
           || !string.IsNullOrWhiteSpace(address.Str("zone_code"))
           || address.Int("country_id").GetValueOrDefault() > 0
           || !string.IsNullOrWhiteSpace(address.Str("city"))
           || !string.IsNullOrWhiteSpace(address.Str("address_1"));

    public static bool AddressesEqual(Address? first, Address? second)
    {
        bool same(string a, string b) => string.Equals(a?.Trim() ?? string.Empty, b?.Trim() ?? string.Empty, StringComparison.OrdinalIgnoreCase);

        return first != null
            && second != null
            && same(first.FirstName, second.FirstName)
            && same(first.LastName, second.LastName)
            && same(first.Company, second.Company)
            && same(first.Address1, second.Address1)
            && same(first.Address2, second.Address2)
            && same(first.City, second.City)
            && same(first.ZipPostalCode, second.ZipPostalCode)
            && same(first.PhoneNumber, second.PhoneNumber)
            && first.CountryId == second.CountryId
            && first.StateProvinceId == second.StateProvinceId;
    }
}

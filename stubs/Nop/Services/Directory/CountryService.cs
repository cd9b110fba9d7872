// Stand-in for nopCommerce's ICountryService and IStateProvinceService (Nop.Services.Directory): only what the plug-in calls.
using Nop.Core.Domain.Directory;
using Nop.Data;
namespace Nop.Services.Directory;

public interface ICountryService
{
    Task DeleteCountryAsync(Country country);
    Task InsertCountryAsync(Country country);
    Task<Country> GetCountryByIdAsync(int countryId);
    Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode);
}

public interface IStateProvinceService
{
    Task DeleteStateProvinceAsync(StateProvince stateProvince);
    Task InsertStateProvinceAsync(StateProvince stateProvince);
    Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId);
    Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false);
}

public class CountryService(IRepository<Country> countryRepository, IRepository<StateProvince> stateProvinceRepository) : ICountryService
{
    // Its states go with the country.
    public async Task DeleteCountryAsync(Country country)
    {
        await stateProvinceRepository.DeleteAsync(sp => sp.CountryId == country.Id);
        await countryRepository.DeleteAsync(country);
    }

    public Task InsertCountryAsync(Country country) => countryRepository.InsertAsync(country);

    public Task<Country> GetCountryByIdAsync(int countryId) => countryRepository.GetByIdAsync(countryId);

    // Case-insensitive.
    public Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode)
    {
        if (string.IsNullOrWhiteSpace(twoLetterIsoCode))
            return Task.FromResult<Country>(null);
        var code = twoLetterIsoCode.Trim().ToLowerInvariant();
        return countryRepository.Table.Where(c => c.TwoLetterIsoCode.ToLower() == code).OrderBy(c => c.Id).FirstOrDefaultAsync();
    }
}

public class StateProvinceService(IRepository<StateProvince> stateProvinceRepository) : IStateProvinceService
{
    public Task DeleteStateProvinceAsync(StateProvince stateProvince) => stateProvinceRepository.DeleteAsync(stateProvince);

    public Task InsertStateProvinceAsync(StateProvince stateProvince) => stateProvinceRepository.InsertAsync(stateProvince);

    public Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId) => stateProvinceRepository.GetByIdAsync(stateProvinceId);

    // Sorted by display order and name (the stand-in has no localized names to sort by for languageId).
    public async Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false) =>
        await stateProvinceRepository.Table.Where(sp => sp.CountryId == countryId && (showHidden || sp.Published))
            .OrderBy(sp => sp.DisplayOrder).ThenBy(sp => sp.Name).ToListAsync();
}

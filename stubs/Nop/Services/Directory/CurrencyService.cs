// Stand-in for nopCommerce's ICurrencyService (Nop.Services.Directory): only what the plug-in calls.
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Data;
using Nop.Services.Configuration;
namespace Nop.Services.Directory;

public interface ICurrencyService
{
    Task DeleteCurrencyAsync(Currency currency);
    Task InsertCurrencyAsync(Currency currency);
    Task<Currency> GetCurrencyByIdAsync(int currencyId);
    Task<Currency> GetCurrencyByCodeAsync(string currencyCode);
    Task<decimal> ConvertToPrimaryStoreCurrencyAsync(decimal amount, Currency sourceCurrencyCode);
}

public class CurrencyService(IRepository<Currency> currencyRepository, ISettingService settingService) : ICurrencyService
{
    public Task DeleteCurrencyAsync(Currency currency) => currencyRepository.DeleteAsync(currency);

    public Task InsertCurrencyAsync(Currency currency) => currencyRepository.InsertAsync(currency);

    public Task<Currency> GetCurrencyByIdAsync(int currencyId) => currencyRepository.GetByIdAsync(currencyId);

    // Case-insensitive ISO code.
    public Task<Currency> GetCurrencyByCodeAsync(string currencyCode)
    {
        if (string.IsNullOrWhiteSpace(currencyCode))
            return Task.FromResult<Currency>(null);
        var code = currencyCode.Trim().ToLowerInvariant();
        return currencyRepository.Table.Where(c => c.CurrencyCode.ToLower() == code).OrderBy(c => c.Id).FirstOrDefaultAsync();
    }

    // Source → primary exchange-rate currency (divide by the source rate) → primary store currency (multiply by its rate).
    public async Task<decimal> ConvertToPrimaryStoreCurrencyAsync(decimal amount, Currency sourceCurrencyCode)
    {
        var settings = await settingService.LoadSettingAsync<CurrencySettings>();
        var target = await GetCurrencyByIdAsync(settings.PrimaryStoreCurrencyId);
        if (target == null || sourceCurrencyCode.Id == target.Id)
            return amount;
        var result = amount;
        if (sourceCurrencyCode.Id != settings.PrimaryExchangeRateCurrencyId)
        {
            if (sourceCurrencyCode.Rate == 0m)
                throw new NopException($"Exchange rate not found for currency [{sourceCurrencyCode.Name}]");
            result /= sourceCurrencyCode.Rate;
        }
        // A target rate of zero turns the amount into 0 here, while nopCommerce throws a
        // NopException for it, as it does for a zero source rate.
        if (target.Id != settings.PrimaryExchangeRateCurrencyId)
            result *= target.Rate;
        return result;
    }
}

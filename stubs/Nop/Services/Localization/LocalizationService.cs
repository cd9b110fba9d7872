// Stand-in for nopCommerce's Nop.Services.Localization: languages, string resources (LocaleStringResource rows) and localized entity values.
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Localization;

public interface ILanguageService
{
    Task<Language> GetLanguageByIdAsync(int languageId);

    Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
}

public interface ILocalizationService
{
    Task<string> GetResourceAsync(string resourceKey);

    Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct;

    Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);

    Task DeleteLocaleResourcesAsync(IList<string> resourceNames);
}

public interface ILocalizedEntityService
{
    Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId)
        where T : BaseEntity, ILocalizedEntity;
}

public class LanguageService : ILanguageService
{
    protected readonly IRepository<Language> _languageRepository;
    protected readonly IRepository<StoreMapping> _storeMappingRepository;

    public LanguageService(IRepository<Language> languageRepository, IRepository<StoreMapping> storeMappingRepository)
    {
        _languageRepository = languageRepository;
        _storeMappingRepository = storeMappingRepository;
    }

    public virtual async Task<Language> GetLanguageByIdAsync(int languageId) => await _languageRepository.GetByIdAsync(languageId);

    public virtual async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0)
    {
        var query = _languageRepository.Table;
        if (!showHidden)
            query = query.Where(l => l.Published);
        // Visibility here rests only on StoreMapping rows. nopCommerce first lets through any
        // language whose LimitedToStores is off, so a language with mappings but the flag off
        // shows there and can be hidden here.
        if (storeId > 0)
            query = query.Where(l => !_storeMappingRepository.Table.Any(m => m.EntityName == nameof(Language) && m.EntityId == l.Id)
                || _storeMappingRepository.Table.Any(m => m.EntityName == nameof(Language) && m.EntityId == l.Id && m.StoreId == storeId));

        return await query.OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToListAsync();
    }
}

public class LocalizationService : ILocalizationService
{
    protected static readonly CacheKey ResourcesCacheKey = new("Nop.lsr.all.{0}", "Nop.lsr.");

    protected readonly IRepository<Language> _languageRepository;
    protected readonly IRepository<LocaleStringResource> _lsrRepository;
    protected readonly IStaticCacheManager _staticCacheManager;

    public LocalizationService(IRepository<Language> languageRepository, IRepository<LocaleStringResource> lsrRepository,
        IStaticCacheManager staticCacheManager)
    {
        _languageRepository = languageRepository;
        _lsrRepository = lsrRepository;
        _staticCacheManager = staticCacheManager;
    }

    protected int? _workingLanguageId;

    /// <summary>The admin works in the first language (by display order); there is no language switch in the stand-in. Kept for the scope.</summary>
    protected virtual async Task<int> GetWorkingLanguageIdAsync() => _workingLanguageId ??=
        (await _languageRepository.Table.OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).FirstOrDefaultAsync())?.Id ?? 0;

    protected virtual Task<Dictionary<string, string>> GetAllResourcesAsync(int languageId) =>
        _staticCacheManager.GetAsync(_staticCacheManager.PrepareKeyForDefaultCache(ResourcesCacheKey, languageId), async () =>
            (await _lsrRepository.Table.Where(r => r.LanguageId == languageId).ToListAsync())
            .GroupBy(r => r.ResourceName.ToLowerInvariant())
            .ToDictionary(g => g.Key, g => g.First().ResourceValue));

    public virtual async Task<string> GetResourceAsync(string resourceKey)
    {
        var key = (resourceKey ?? string.Empty).Trim().ToLowerInvariant();
        // A miss returns the key as passed; nopCommerce returns it trimmed and lower-cased, and
        // treats a stored empty value as a miss.
        return (await GetAllResourcesAsync(await GetWorkingLanguageIdAsync())).TryGetValue(key, out var value) ? value : resourceKey;
    }

    public virtual async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct
    {
        var key = $"Enums.{typeof(TEnum)}.{enumValue}";
        var result = await GetResourceAsync(key);

        // A stored empty value comes back empty here rather than falling back. Runs of capitals
        // stay joined ("ABTest"), where nopCommerce's CommonHelper.ConvertEnum puts a space before
        // every capital ("A B Test").
        return result == key ? Regex.Replace(enumValue.ToString()!, "(?<=[a-z0-9])([A-Z])", " $1") : result;
    }

    public virtual async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        var languageIds = languageId.HasValue ? [languageId.Value] : await _languageRepository.Table.Select(l => l.Id).ToListAsync();
        foreach (var id in languageIds)
        {
            var existing = (await _lsrRepository.Table.Where(r => r.LanguageId == id).ToListAsync())
                .GroupBy(r => r.ResourceName.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            var inserts = new List<LocaleStringResource>();
            var updates = new List<LocaleStringResource>();

            foreach (var (name, value) in resources)
            {
                var key = name.Trim().ToLowerInvariant();
                if (existing.TryGetValue(key, out var resource))
                {
                    resource.ResourceValue = value;
                    updates.Add(resource);
                }
                else
                    inserts.Add(existing[key] = new LocaleStringResource { LanguageId = id, ResourceName = key, ResourceValue = value });
            }

            if (inserts.Count > 0)
                await _lsrRepository.InsertAsync(inserts, false);
            if (updates.Count > 0)
                await _lsrRepository.UpdateAsync(updates, false);
        }

        await _staticCacheManager.RemoveByPrefixAsync("Nop.lsr.");
    }

    public virtual async Task DeleteLocaleResourcesAsync(IList<string> resourceNames)
    {
        var names = resourceNames.Select(n => n.Trim().ToLowerInvariant()).ToList();
        await _lsrRepository.DeleteAsync(r => names.Contains(r.ResourceName));
        await _staticCacheManager.RemoveByPrefixAsync("Nop.lsr.");
    }
}

public class LocalizedEntityService : ILocalizedEntityService
{
    protected readonly IRepository<LocalizedProperty> _localizedPropertyRepository;

    public LocalizedEntityService(IRepository<LocalizedProperty> localizedPropertyRepository)
    {
        _localizedPropertyRepository = localizedPropertyRepository;
    }

    public virtual async Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId)
        where T : BaseEntity, ILocalizedEntity
    {
        ArgumentNullException.ThrowIfNull(entity);
        if (keySelector.Body is not MemberExpression { Member: PropertyInfo property })
            throw new ArgumentException($"Expression '{keySelector}' does not refer to a property.");

        var keyGroup = entity.GetType().Name;
        var key = property.Name;
        var prop = await _localizedPropertyRepository.Table.FirstOrDefaultAsync(p =>
            p.EntityId == entity.Id && p.LanguageId == languageId && p.LocaleKeyGroup == keyGroup && p.LocaleKey == key);

        if (prop is not null)
        {
            if (string.IsNullOrWhiteSpace(localeValue))
                await _localizedPropertyRepository.DeleteAsync(prop);
            else
            {
                prop.LocaleValue = localeValue;
                await _localizedPropertyRepository.UpdateAsync(prop);
            }
        }
        else if (!string.IsNullOrWhiteSpace(localeValue))
            await _localizedPropertyRepository.InsertAsync(new LocalizedProperty
            {
                EntityId = entity.Id,
                LanguageId = languageId,
                LocaleKeyGroup = keyGroup,
                LocaleKey = key,
                LocaleValue = localeValue
            });
    }
}

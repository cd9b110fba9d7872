// Stand-in for nopCommerce's Nop.Services.Configuration: settings stored as Setting rows (name = "{class}.{property}", per store).
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration;

public static class NopSettingsDefaults
{
    public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.", "Nop.setting.");
}

public interface ISettingService
{
    Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();

    Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);

    Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();

    Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true)
        where T : ISettings, new();

    Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
        bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();

    Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
        where T : ISettings, new();

    Task DeleteSettingAsync<T>() where T : ISettings, new();

    Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default);

    Task SetSettingAsync<T>(string key, T value);

    Task ClearCacheAsync();
}

public class SettingService : ISettingService
{
    protected readonly IRepository<Setting> _settingRepository;
    protected readonly IStaticCacheManager _staticCacheManager;

    public SettingService(IRepository<Setting> settingRepository, IStaticCacheManager staticCacheManager)
    {
        _settingRepository = settingRepository;
        _staticCacheManager = staticCacheManager;
    }

    protected static string GetKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector)
    {
        var body = keySelector.Body is UnaryExpression unary ? unary.Operand : keySelector.Body;
        if (body is not MemberExpression { Member: PropertyInfo property })
            throw new ArgumentException($"Expression '{keySelector}' does not refer to a property.");

        return $"{typeof(T).Name}.{property.Name}".ToLowerInvariant();
    }

    protected static IEnumerable<PropertyInfo> GetStoredProperties(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);

    public static string ToStoredValue(object value) => value switch
    {
        null => null,
        DateTime date => date.ToString("o", CultureInfo.InvariantCulture),
        string text => text,
        IEnumerable<string> list => string.Join(",", list),
        _ => TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value)
    };

    public static object FromStoredValue(string value, Type type)
    {
        if (type == typeof(List<string>))
            return (value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        return Nop.Core.CommonHelper.To(value, type);
    }

    protected virtual async Task SetValueAsync(string key, string value, int storeId)
    {
        var setting = await _settingRepository.Table.FirstOrDefaultAsync(s => s.Name == key && s.StoreId == storeId);
        if (setting is null)
        {
            await _settingRepository.InsertAsync(new Setting { Name = key, Value = value ?? string.Empty, StoreId = storeId });
            return;
        }

        setting.Value = value ?? string.Empty;
        await _settingRepository.UpdateAsync(setting);
    }

    public virtual async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() =>
        (T)await LoadSettingAsync(typeof(T), storeId);

    public virtual async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
    {
        var settings = (ISettings)Activator.CreateInstance(type);
        var prefix = type.Name.ToLowerInvariant() + ".";
        // nopCommerce reads settings through a cached dictionary of all rows. This stub queries
        // the table on every load, so ClearCacheAsync has no effect on what it returns.
        var rows = await _settingRepository.Table
            .Where(s => s.Name.StartsWith(prefix) && (s.StoreId == 0 || s.StoreId == storeId))
            .ToListAsync();

        foreach (var property in GetStoredProperties(type))
        {
            var key = prefix + property.Name.ToLowerInvariant();
            var row = rows.FirstOrDefault(s => storeId > 0 && s.StoreId == storeId && s.Name == key)
                ?? rows.FirstOrDefault(s => s.StoreId == 0 && s.Name == key);
            if (row is null)
                continue;

            try
            {
                property.SetValue(settings, FromStoredValue(row.Value, property.PropertyType));
            }
            catch (Exception exception) when (exception is FormatException or ArgumentException or NotSupportedException or InvalidCastException)
            {
                // an unreadable stored value leaves the default in place
            }
        }

        return settings;
    }

    public virtual async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
    {
        foreach (var property in GetStoredProperties(typeof(T)))
            await SetValueAsync($"{typeof(T).Name}.{property.Name}".ToLowerInvariant(), ToStoredValue(property.GetValue(settings)), storeId);

        await ClearCacheAsync();
    }

    public virtual async Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0,
        bool clearCache = true) where T : ISettings, new()
    {
        await SetValueAsync(GetKey(keySelector), ToStoredValue(keySelector.Compile()(settings)), storeId);

        if (clearCache)
            await ClearCacheAsync();
    }

    public virtual async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
        bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        if (overrideForStore || storeId == 0)
            await SaveSettingAsync(settings, keySelector, storeId, false);
        else
        {
            var key = GetKey(keySelector);
            await _settingRepository.DeleteAsync(s => s.Name == key && s.StoreId == storeId);
        }

        if (clearCache)
            await ClearCacheAsync();
    }

    public virtual async Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
        where T : ISettings, new()
    {
        var key = GetKey(keySelector);
        return await _settingRepository.Table.AnyAsync(s => s.Name == key && s.StoreId == storeId);
    }

    public virtual async Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        var prefix = typeof(T).Name.ToLowerInvariant() + ".";
        await _settingRepository.DeleteAsync(s => s.Name.StartsWith(prefix));
        await ClearCacheAsync();
    }

    /// <summary>The shared value (store 0) of the setting.</summary>
    public virtual async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default)
    {
        // A null key throws here, whereas nopCommerce returns defaultValue for a null or empty
        // key. An empty key here is looked up as an empty setting name.
        key = key.Trim().ToLowerInvariant();
        var row = await _settingRepository.Table.FirstOrDefaultAsync(s => s.Name == key && s.StoreId == 0);

        return row is null ? defaultValue : (T)FromStoredValue(row.Value, typeof(T));
    }

    public virtual async Task SetSettingAsync<T>(string key, T value)
    {
        await SetValueAsync(key.Trim().ToLowerInvariant(), ToStoredValue(value), 0);
        await ClearCacheAsync();
    }

    public virtual async Task ClearCacheAsync() => await _staticCacheManager.RemoveByPrefixAsync("Nop.setting.");
}

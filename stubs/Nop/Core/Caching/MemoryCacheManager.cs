// Stand-in for nopCommerce's in-memory static cache: a dictionary of entries with expiry (null values are cached too).
using System.Collections.Concurrent;

namespace Nop.Core.Caching;

public class MemoryCacheManager : IStaticCacheManager
{
    private readonly ConcurrentDictionary<string, (object Value, DateTime ExpiresUtc)> _entries = new(StringComparer.OrdinalIgnoreCase);

    private static object Normalize(object parameter) => parameter switch
    {
        null => "null",
        string s => s,
        BaseEntity entity => entity.Id,
        System.Collections.IEnumerable items => string.Join(",", items.Cast<object>().Select(Normalize)),
        DateTime d => d.ToString("O"),
        _ => Convert.ToString(parameter, System.Globalization.CultureInfo.InvariantCulture)
    };

    protected virtual CacheKey PrepareKey(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        return cacheKey.Create(Normalize, cacheKeyParameters ?? []);
    }

    public virtual CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        return PrepareKey(cacheKey, cacheKeyParameters);
    }

    protected bool TryGet<T>(CacheKey key, out T value)
    {
        value = default;
        if (!_entries.TryGetValue(key.Key, out var entry))
            return false;
        if (entry.ExpiresUtc <= DateTime.UtcNow)
        {
            _entries.TryRemove(key.Key, out _);
            return false;
        }

        value = (T)entry.Value;
        return true;
    }

    public virtual async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
    {
        if (key.CacheTime <= 0)
            return await acquire();
        if (TryGet<T>(key, out var value))
            return value;

        value = await acquire();
        await SetAsync(key, value);
        return value;
    }

    public virtual Task<T> GetOrDefaultAsync<T>(CacheKey key, T defaultValue = default)
    {
        return Task.FromResult(TryGet<T>(key, out var value) ? value : defaultValue);
    }

    public virtual Task SetAsync<T>(CacheKey key, T data)
    {
        if (key?.CacheTime > 0)
            _entries[key.Key] = (data, DateTime.UtcNow.AddMinutes(key.CacheTime));
        return Task.CompletedTask;
    }

    public virtual Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        _entries.TryRemove(PrepareKey(cacheKey, cacheKeyParameters).Key, out _);
        return Task.CompletedTask;
    }

    public virtual Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
    {
        prefix = NopCachingDefaults.FormatKey(prefix, prefixParameters?.Select(Normalize).ToArray(), false);
        // Matches the start of each key's text and ignores CacheKey.Prefixes; nopCommerce evicts
        // the entries registered under that prefix, so here a key whose text does not begin with
        // the prefix stays cached.
        foreach (var key in _entries.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            _entries.TryRemove(key, out _);
        return Task.CompletedTask;
    }

    public virtual Task ClearAsync()
    {
        _entries.Clear();
        return Task.CompletedTask;
    }
}

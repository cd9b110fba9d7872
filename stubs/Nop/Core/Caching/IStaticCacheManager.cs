// Stand-in for nopCommerce's Nop.Core.Caching.IStaticCacheManager: in-process cache keyed by prepared CacheKeys.
namespace Nop.Core.Caching;

public interface ICacheKeyService
{
    CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
}

public interface IStaticCacheManager : ICacheKeyService
{
    Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);

    /// <summary>The cached value or the default, without acquiring.</summary>
    Task<T> GetOrDefaultAsync<T>(CacheKey key, T defaultValue = default);

    Task SetAsync<T>(CacheKey key, T data);

    Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);

    Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);

    Task ClearAsync();
}

public static class StaticCacheManagerExtensions
{
    /// <summary>
    /// GetAsync(key, defaultValue): an extension, so GetAsync(key, async () => ...) binds to the acquire overload without ambiguity.
    /// </summary>
    public static Task<T> GetAsync<T>(this IStaticCacheManager cacheManager, CacheKey key, T defaultValue = default)
    {
        return cacheManager.GetOrDefaultAsync(key, defaultValue);
    }
}

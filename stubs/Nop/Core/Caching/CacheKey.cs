// Stand-in for nopCommerce's Nop.Core.Caching.CacheKey: a cache key template with its prefixes and lifetime.
namespace Nop.Core.Caching;

public class CacheKey
{
    public CacheKey(string key, params string[] prefixes)
    {
        Key = key;
        Prefixes.AddRange(prefixes.Where(p => !string.IsNullOrEmpty(p)));
    }

    public string Key { get; protected set; }

    public List<string> Prefixes { get; protected set; } = new();

    /// <summary>Lifetime in minutes</summary>
    public int CacheTime { get; set; } = NopCachingDefaults.CacheTime;

    public virtual CacheKey Create(Func<object, object> createCacheKeyParameters, params object[] keyObjects)
    {
        var args = keyObjects.Select(createCacheKeyParameters).ToArray();
        return new CacheKey(NopCachingDefaults.FormatKey(Key, args), Prefixes.Select(p => NopCachingDefaults.FormatKey(p, args, false)).ToArray())
        {
            CacheTime = CacheTime
        };
    }
}

public static class NopCachingDefaults
{
    public static int CacheTime => 60;

    /// <summary>
    /// Fills the {n} placeholders; parameters beyond the placeholders are appended, so every parameter counts in the key.
    /// </summary>
    public static string FormatKey(string template, object[] args, bool appendExtra = true)
    {
        if (args == null || args.Length == 0)
            return template;

        var strings = args.Select(a => a?.ToString() ?? "null").ToArray();
        var used = System.Text.RegularExpressions.Regex.Matches(template, @"\{(\d+)\}")
            .Select(m => int.Parse(m.Groups[1].Value) + 1).DefaultIfEmpty(0).Max();
        var key = used > 0 ? string.Format(template, strings) : template;

        return appendExtra && strings.Length > used ? key + "." + string.Join(".", strings.Skip(used)) : key;
    }
}

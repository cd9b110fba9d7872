using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

public class OpenCartUrl
{
    public const string HomeRoute = "common/home";
    public const string ProductRoute = "product/product";
    public const string CategoryRoute = "product/category";
    public const string ManufacturerListRoute = "product/manufacturer";
    public const string ManufacturerRoute = "product/manufacturer/info";
    public const string InformationRoute = "information/information";
    public const string SearchRoute = "product/search";
    public const string OrderInfoRoute = "account/order/info";
    public const string ReturnAddRoute = "account/return/add";

    private static readonly HashSet<string> KnownRoutes = new(StringComparer.OrdinalIgnoreCase)
    {
        HomeRoute,
        ProductRoute,
        CategoryRoute,
        ManufacturerListRoute,
        ManufacturerRoute,
        InformationRoute
    };

    private static readonly IReadOnlyDictionary<string, string> CompatibilityRouteAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["common/home/info"] = InformationRoute,
        ["catalog/product"] = ProductRoute,
        ["catalog/category"] = CategoryRoute,
        ["catalog/manufacturer"] = ManufacturerListRoute,
        ["catalog/manufacturer/info"] = ManufacturerRoute,
        ["catalog/information"] = InformationRoute,
        ["catalog/information/info"] = InformationRoute
    };

    /// <summary>
    /// Resolved target route (for example product/product).
    /// </summary>
    public string Route { get; set; }

    /// <summary>
    /// The original route parameter as found in the request, before normalization.
    /// </summary>
    public string RawRoute { get; set; }

    public string SeoPath { get; set; }

    public long ProductId { get; set; }

    public IList<long> CategoryPath { get; set; } = [];

    public long CategoryId { get; set; }

    public long ManufacturerId { get; set; }

    public long InformationId { get; set; }

    public long OrderId { get; set; }

    public string Search { get; set; }

    public string Tag { get; set; }

    public string Language { get; set; }

    public bool HasRoute => !string.IsNullOrEmpty(Route);

    public string SearchText => string.IsNullOrWhiteSpace(Search)
        ? (string.IsNullOrWhiteSpace(Tag) ? null : Tag.Trim())
        : Search.Trim();

    protected static bool IsKnownRoute(string route)
    {
        return !string.IsNullOrEmpty(route) &&
               (KnownRoutes.Contains(route) || OpenCartMigrationDefaults.OpenCartFixedPaths.ContainsKey(route));
    }

    protected static string Alias(string route)
    {
        return CompatibilityRouteAliases.TryGetValue(route, out var aliased) ? aliased : route;
    }

    protected static string Get(IDictionary<string, StringValues> query, string name)
    {
        if (!query.TryGetValue(name, out var values) && !query.TryGetValue("amp;" + name, out values))
            return null;

        var value = values.FirstOrDefault(item => !string.IsNullOrWhiteSpace(item));
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    protected static long ToId(string value)
    {
        return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) && id > 0 ? id : 0;
    }

    public static string NormalizeRoute(string route)
    {
        if (string.IsNullOrWhiteSpace(route))
            return null;

        var normalized = route.Trim().Trim('/').Replace('|', '.').ToLowerInvariant();
        if (string.IsNullOrEmpty(normalized))
            return null;

        var separator = normalized.IndexOf('.');
        if (separator >= 0)
        {
            var method = normalized[(separator + 1)..].Trim('.', '/');
            normalized = normalized[..separator].Trim('/');

            if (!string.IsNullOrEmpty(method))
            {
                var candidate = Alias(normalized + "/" + method);
                if (IsKnownRoute(candidate))
                    return candidate;
            }
        }

        normalized = Alias(normalized);
        if (IsKnownRoute(normalized))
            return normalized;

        var segments = normalized.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length >= 3)
        {
            var controller = Alias(string.Join('/', segments[..^1]));
            if (IsKnownRoute(controller))
                return controller;
        }

        return normalized;
    }

    public static IList<long> ParsePath(string path)
    {
        return string.IsNullOrWhiteSpace(path) ? [] : path.Split('_', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(ToId).Where(id => id > 0).ToList();
    }

    public static OpenCartUrl Parse(IEnumerable<KeyValuePair<string, StringValues>> query)
    {
        query ??= [];
        var values = new Dictionary<string, StringValues>(StringComparer.OrdinalIgnoreCase);
        foreach (var (key, value) in query)
            if (!string.IsNullOrEmpty(key) && !values.ContainsKey(key))
                values[key] = value;

        var rawRoute = Get(values, "route");
        var parsed = new OpenCartUrl
        {
            RawRoute = rawRoute,
            Route = NormalizeRoute(rawRoute),
            SeoPath = Get(values, "_route_"),
            ProductId = ToId(Get(values, "product_id")),
            CategoryPath = ParsePath(Get(values, "path")),
            ManufacturerId = ToId(Get(values, "manufacturer_id")),
            InformationId = ToId(Get(values, "information_id")),
            OrderId = ToId(Get(values, "order_id")),
            Search = Get(values, "search"),
            Tag = Get(values, "tag"),
            Language = Get(values, "language")
        };
        parsed.CategoryId = parsed.CategoryPath.Any() ? parsed.CategoryPath[^1] : ToId(Get(values, "category_id"));
        return parsed;
    }

    public static OpenCartUrl Parse(IQueryCollection query)
    {
        return Parse((IEnumerable<KeyValuePair<string, StringValues>>)query);
    }

    public static OpenCartUrl Parse(string queryString)
    {
        return string.IsNullOrWhiteSpace(queryString) ? new OpenCartUrl() : Parse(QueryHelpers.ParseQuery(queryString.Trim().Replace("&amp;", "&", StringComparison.OrdinalIgnoreCase)));
    }
}

using System.Collections.Concurrent;
using System.Text.Json;
using System.Linq.Expressions;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Seo;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

public class MigrationRedirectService
{
    #region Fields

    protected readonly CatalogSettings _catalogSettings;
    protected readonly ICategoryService _categoryService;
    protected readonly ILanguageService _languageService;
    protected readonly IRepository<MigrationRedirect> _redirectRepository;
    protected readonly IStaticCacheManager _staticCacheManager;
    protected readonly IUrlRecordService _urlRecordService;
    protected readonly LocalizationSettings _localizationSettings;
    protected readonly MigrationMapService _mapService;
    protected readonly SeoSettings _seoSettings;
    private static readonly ConcurrentDictionary<int, (int Hits, DateTime Window)> HitCounters = new();
    private static readonly OpenCartEntityType[] EntityMapOrder =
        [
            OpenCartEntityType.Product,
            OpenCartEntityType.Category,
            OpenCartEntityType.Manufacturer,
            OpenCartEntityType.Information
        ];
    #endregion

    #region Ctor

    public MigrationRedirectService(CatalogSettings catalogSettings,
        ICategoryService categoryService,
        ILanguageService languageService,
        IRepository<MigrationRedirect> redirectRepository,
        IStaticCacheManager staticCacheManager,
        IUrlRecordService urlRecordService,
        LocalizationSettings localizationSettings,
        MigrationMapService mapService,
        SeoSettings seoSettings)
    {
        _catalogSettings = catalogSettings;
        _categoryService = categoryService;
        _languageService = languageService;
        _redirectRepository = redirectRepository;
        _staticCacheManager = staticCacheManager;
        _urlRecordService = urlRecordService;
        _localizationSettings = localizationSettings;
        _mapService = mapService;
        _seoSettings = seoSettings;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Prevents migrated roots and paths from hijacking nopCommerce's own routes.
    /// </summary>
    public virtual bool IsNopRoute(string[] segments)
    {
        if (segments is null || segments.Length == 0)
            return false;

        if (NopRoutePrefixes.Contains(segments[0]))
            return true;

        if (segments.Length >= 2 && NopRoutePaths.Contains($"{segments[0]}/{segments[1]}"))
            return true;

        if (segments.Length == 1)
            return (_seoSettings.ReservedUrlRecordSlugs ?? []).Contains(segments[0], StringComparer.OrdinalIgnoreCase);

        return false;
    }

    protected static string[] GetSegments(string normalizedPath) =>
        (normalizedPath ?? string.Empty).Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);

    protected static string? ReadExtra(string? extraJson, string name)
    {
        if (string.IsNullOrWhiteSpace(extraJson))
            return null;
        try
        {
            return OpenCartJson.Str(OpenCartJson.Parse(extraJson), name);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    protected static (string NopName, RedirectKind Kind) GetEntityInfo(OpenCartEntityType entityType) =>
        entityType switch
        {
            OpenCartEntityType.Product => ("Product", RedirectKind.Product),
            OpenCartEntityType.Category => ("Category", RedirectKind.Category),
            OpenCartEntityType.Manufacturer => ("Manufacturer", RedirectKind.Manufacturer),
            OpenCartEntityType.Information => ("Information", RedirectKind.Information),
            OpenCartEntityType.Order => ("QueryString", RedirectKind.QueryString),
            _ => (null, RedirectKind.Manual)
        };

    protected async Task<RedirectEntity> GetMappedEntityAsync(int storeId, OpenCartEntityType entityType, long sourceId)
    {
        if (sourceId <= 0)
            return null;

        var sourceKey = entityType switch
        {
            OpenCartEntityType.Product => SourceKeys.Product(sourceId),
            OpenCartEntityType.Category => SourceKeys.Category(sourceId),
            OpenCartEntityType.Manufacturer => SourceKeys.Manufacturer(sourceId),
            OpenCartEntityType.Information => SourceKeys.Information(sourceId),
            OpenCartEntityType.Order => SourceKeys.Order(sourceId),
            _ => null
        };
        if (sourceKey is null)
            return null;

        var key = _staticCacheManager.PrepareKeyForDefaultCache(
            OpenCartMigrationDefaults.RedirectIdCacheKey,
            storeId,
            (int)entityType,
            sourceId);
        return await GetCachedEntityAsync(key, () => _mapService.GetAsync(storeId, sourceKey));
    }

    protected async Task<RedirectEntity> GetCachedEntityAsync(Nop.Core.Caching.CacheKey key,
        Func<Task<MigrationMap>> load)
    {
        if (MissCache.TryGetValue(key.Key, out _))
            return null;

        var entity = await _staticCacheManager.GetAsync<RedirectEntity>(key, async () =>
        {
            var map = await load();
            return map is null || map.NopEntityId == 0
                ? null
                : new RedirectEntity { EntityName = map.NopEntityName, EntityId = map.NopEntityId };
        });
        if (entity is null)
            MissCache.Set(key.Key, true, new MemoryCacheEntryOptions
            {
                Size = 1,
                AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(10)
            });

        return entity;
    }

    protected async Task<RedirectEntity> GetEntityByKeywordAsync(int storeId, OpenCartEntityType entityType,
        string keyword, int languageId)
    {
        if (string.IsNullOrWhiteSpace(keyword) || keyword.Trim().Length > 400)
            return null;
        var key = _staticCacheManager.PrepareKeyForDefaultCache(
            OpenCartMigrationDefaults.RedirectKeywordCacheKey,
            storeId,
            (int)entityType,
            keyword.Trim().ToLowerInvariant(),
            languageId);
        return await GetCachedEntityAsync(key,
            () => _mapService.GetByKeywordAsync(storeId, entityType, keyword, languageId));
    }

    protected async Task<Dictionary<string, int>> GetLanguageKeywordsAsync(int storeId)
    {
        var key = _staticCacheManager.PrepareKeyForDefaultCache(
            OpenCartMigrationDefaults.RedirectKeywordCacheKey,
            storeId,
            (int)OpenCartEntityType.Language,
            "_all_",
            0);
        return await _staticCacheManager.GetAsync(key, async () =>
        {
            var result = new Dictionary<string, int>();
            foreach (var map in await _mapService.GetByTypeAsync(storeId, OpenCartEntityType.Language))
            {
                var languageId = map.NopEntityName == "Language" ? map.NopEntityId : 0;
                if (!string.IsNullOrWhiteSpace(map.Keyword))
                    result.TryAdd(map.Keyword.Trim().ToLowerInvariant(), languageId);
                var code = ReadExtra(map.ExtraJson, "source_code");
                if (!string.IsNullOrWhiteSpace(code))
                    result.TryAdd(code.Trim().ToLowerInvariant(), languageId);
            }
            return result;
        });
    }

    protected async Task<Dictionary<string, string>> GetRouteKeywordsAsync(int storeId)
    {
        var key = _staticCacheManager.PrepareKeyForDefaultCache(
            OpenCartMigrationDefaults.RedirectKeywordCacheKey,
            storeId,
            (int)OpenCartEntityType.SeoRoute,
            "_all_",
            0);
        return await _staticCacheManager.GetAsync(key, async () =>
        {
            var result = new Dictionary<string, string>();
            foreach (var map in await _mapService.GetByTypeAsync(storeId, OpenCartEntityType.SeoRoute))
            {
                var route = ReadExtra(map.ExtraJson, "route") ??
                            OpenCartUrl.NormalizeRoute(ReadExtra(map.ExtraJson, "query"));
                if (!string.IsNullOrWhiteSpace(map.Keyword) && !string.IsNullOrEmpty(route))
                    result.TryAdd(map.Keyword.Trim().ToLowerInvariant(), route);
            }
            foreach (var (keyword, route) in DefaultRouteKeywords)
                result.TryAdd(keyword, route);
            return result;
        });
    }

    protected async Task<int> GetLanguageIdAsync(int storeId, string code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return 0;
        if ((await GetLanguageKeywordsAsync(storeId)).TryGetValue(code.Trim().ToLowerInvariant(), out var id))
            return id;
        var languageCode = code;
        var languages = await _languageService.GetAllLanguagesAsync(false, storeId);
        return SourceLanguage.Match(languageCode, languages)?.Id ?? 0;
    }

    protected async Task<string> GetLanguagePrefixAsync(int languageId)
    {
        if (languageId <= 0 || !_localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
            return null;
        var language = await _languageService.GetLanguageByIdAsync(languageId);
        if (language is null || !language.Published || string.IsNullOrWhiteSpace(language.UniqueSeoCode))
            return null;
        return "/" + language.UniqueSeoCode.Trim().ToLowerInvariant();
    }

    protected async Task<(string Target, bool Prefixed)> GetEntityTargetAsync(string entityName, int entityId,
        int categoryId, int languageId)
    {
        if (string.IsNullOrEmpty(entityName) || entityId <= 0)
            return (null, false);

        async Task<string> SlugAsync(int id, string name)
        {
            var slug = languageId > 0 ? await _urlRecordService.GetActiveSlugAsync(id, name, languageId) : null;
            return string.IsNullOrEmpty(slug) ? await _urlRecordService.GetActiveSlugAsync(id, name, 0) : slug;
        }
        var slug = await SlugAsync(entityId, entityName);
        if (string.IsNullOrEmpty(slug))
            return (null, false);
        var path = "/" + slug;
        if (entityName == nameof(Product) && _catalogSettings.ProductUrlStructureTypeId == 10)
        {
            if (categoryId == 0)
            {
                var mappings = await _categoryService.GetProductCategoriesByProductIdAsync(entityId);
                categoryId = mappings.OrderBy(item => item.DisplayOrder).FirstOrDefault()?.CategoryId ?? 0;
            }
            var categorySlug = categoryId > 0 ? await SlugAsync(categoryId, nameof(Category)) : null;
            if (!string.IsNullOrEmpty(categorySlug))
                path = "/" + categorySlug + "/" + slug;
        }
        var prefix = await GetLanguagePrefixAsync(languageId);
        return string.IsNullOrEmpty(prefix) ? (path, false) : (prefix + path, true);
    }

    protected async Task<(string Target, bool Prefixed)> ApplyLanguageAsync(string target, int languageId)
    {
        if (string.IsNullOrWhiteSpace(target) || Uri.TryCreate(target, UriKind.Absolute, out var absolute)
            && !target.StartsWith('/'))
            return (target, false);
        var prefix = await GetLanguagePrefixAsync(languageId);
        if (string.IsNullOrEmpty(prefix))
            return (target, false);
        var localPath = target.StartsWith('/') ? target : "/" + target;
        if (string.Equals(localPath, prefix, StringComparison.OrdinalIgnoreCase)
            || localPath.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase)
            || localPath.StartsWith(prefix + "?", StringComparison.OrdinalIgnoreCase))
            return (localPath, true);
        return (prefix + localPath, true);
    }

    protected async Task<Dictionary<string, RedirectEntry>> GetStoreRedirectsAsync(int storeId)
    {
        var key = _staticCacheManager.PrepareKeyForDefaultCache(OpenCartMigrationDefaults.RedirectCacheKey, storeId);
        key.CacheTime = 60;
        return await _staticCacheManager.GetAsync(key, async () =>
        {
            var rows = await _redirectRepository.Table
                .Where(item => item.StoreId == storeId && item.IsActive)
                .Select(item => new
                {
                    item.Id,
                    item.SourcePathHash,
                    item.TargetUrl,
                    item.StatusCode,
                    item.NopEntityName,
                    item.NopEntityId,
                    item.KindId,
                    item.LanguageId
                })
                .ToListAsync();
            var result = new Dictionary<string, RedirectEntry>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in rows)
                result[row.SourcePathHash] = new RedirectEntry
                {
                    Id = row.Id,
                    TargetUrl = row.TargetUrl,
                    StatusCode = row.StatusCode,
                    NopEntityName = row.NopEntityName,
                    NopEntityId = row.NopEntityId,
                    KindId = row.KindId,
                    LanguageId = row.LanguageId
                };
            return result;
        });
    }

    protected static RedirectEntry FindRow(Dictionary<string, RedirectEntry> rows, int storeId, string path) =>
        rows.TryGetValue(GetPathHash(storeId, NormalizePath(path)), out var row) ? row : null;

    protected async Task<RedirectMatch> CreateMatchAsync(RedirectEntry row, int languageId)
    {
        var language = languageId > 0 ? languageId : row.LanguageId;
        string target = null;
        var prefixed = false;
        if (row.NopEntityId > 0 && !string.IsNullOrEmpty(row.NopEntityName))
            (target, prefixed) = await GetEntityTargetAsync(row.NopEntityName, row.NopEntityId, 0, language);
        if (string.IsNullOrEmpty(target))
            (target, prefixed) = await ApplyLanguageAsync(row.TargetUrl, language);
        if (string.IsNullOrWhiteSpace(target))
            return null;
        return new RedirectMatch
        {
            RedirectId = row.Id,
            TargetUrl = target,
            StatusCode = row.StatusCode,
            Kind = (RedirectKind)row.KindId,
            LanguageId = language,
            LanguagePrefixed = prefixed,
            Source = RedirectMatchSource.Row
        };
    }

    protected async Task<RedirectMatch> CreateMatchAsync(string target, RedirectKind kind, int languageId,
        RedirectMatchSource source)
    {
        var (actual, prefixed) = await ApplyLanguageAsync(target, languageId);
        return new RedirectMatch
        {
            TargetUrl = actual,
            Kind = kind,
            LanguageId = languageId,
            LanguagePrefixed = prefixed,
            Source = source
        };
    }

    protected async Task<RedirectMatch> CreateMatchAsync(RedirectEntity entity, int categoryId,
        RedirectKind kind, int languageId, RedirectMatchSource source)
    {
        var (path, prefixed) = await GetEntityTargetAsync(entity.EntityName, entity.EntityId, categoryId, languageId);
        if (string.IsNullOrEmpty(path))
            return null;
        return new RedirectMatch
        {
            TargetUrl = path,
            Kind = kind,
            LanguageId = languageId,
            LanguagePrefixed = prefixed,
            Source = source
        };
    }

    protected async Task<RedirectMatch> FindRouteAsync(int storeId, Dictionary<string, RedirectEntry> rows,
        string route, int languageId, RedirectMatchSource source)
    {
        if (string.IsNullOrEmpty(route))
            return null;
        var row = FindRow(rows, storeId, OpenCartMigrationDefaults.FixedRoutePathPrefix + route);
        if (row is not null)
            return await CreateMatchAsync(row, languageId);
        var fixedTarget = GetFixedTarget(route);
        return fixedTarget is null ? null
            : await CreateMatchAsync(fixedTarget, RedirectKind.Fixed, languageId, source);
    }

    protected async Task<RedirectMatch> FindByQueryStringAsync(int storeId, string normalizedPath,
        OpenCartUrl url)
    {
        var rows = await GetStoreRedirectsAsync(storeId);
        var languageId = await GetLanguageIdAsync(storeId, url.Language);
        if (!url.HasRoute)
        {
            var row = FindRow(rows, storeId, normalizedPath);
            if (row is not null)
                return await CreateMatchAsync(row, languageId);
        }
        var route = url.Route ?? "/";
        RedirectMatch match = null;
        switch (route)
        {
            case "product/product" when url.ProductId > 0:
                var product = await GetMappedEntityAsync(storeId, OpenCartEntityType.Product, url.ProductId);
                if (product is not null)
                {
                    var category = await GetMappedEntityAsync(storeId, OpenCartEntityType.Category, url.CategoryId);
                    match = await CreateMatchAsync(product, category?.EntityName == nameof(Category)
                        ? category.EntityId : 0, RedirectKind.Product, languageId, RedirectMatchSource.QueryString);
                }
                break;
            case "product/category" when url.CategoryId > 0:
                var cat = await GetMappedEntityAsync(storeId, OpenCartEntityType.Category, url.CategoryId);
                if (cat is not null)
                    match = await CreateMatchAsync(cat, 0, RedirectKind.Category, languageId, RedirectMatchSource.QueryString);
                break;
            case "product/manufacturer/info" when url.ManufacturerId > 0:
                var man = await GetMappedEntityAsync(storeId, OpenCartEntityType.Manufacturer, url.ManufacturerId);
                if (man is not null)
                    match = await CreateMatchAsync(man, 0, RedirectKind.Manufacturer, languageId, RedirectMatchSource.QueryString);
                break;
            case "information/information" when url.InformationId > 0:
                var info = await GetMappedEntityAsync(storeId, OpenCartEntityType.Information, url.InformationId);
                if (info is not null)
                    match = await CreateMatchAsync(info, 0, RedirectKind.Information, languageId, RedirectMatchSource.QueryString);
                break;
            case "account/order/info" when url.OrderId > 0:
                var order = await GetMappedEntityAsync(storeId, OpenCartEntityType.Order, url.OrderId);
                if (order?.EntityName == "Order")
                    match = await CreateMatchAsync($"/orderdetails/{order.EntityId}", RedirectKind.QueryString,
                        languageId, RedirectMatchSource.QueryString);
                break;
            case "account/return/info" when url.OrderId > 0:
                var returned = await GetMappedEntityAsync(storeId, OpenCartEntityType.Order, url.OrderId);
                if (returned?.EntityName == "Order")
                    match = await CreateMatchAsync($"/returnrequest/{returned.EntityId}", RedirectKind.QueryString,
                        languageId, RedirectMatchSource.QueryString);
                break;
        }
        if (match is not null)
            return match;
        match = await FindRouteAsync(storeId, rows, route, languageId, RedirectMatchSource.QueryString);
        if (match is not null)
            return match;
        return route == "account/order/info"
            ? await FindRouteAsync(storeId, rows, "account/login", languageId, RedirectMatchSource.QueryString)
            : null;
    }

    protected async Task<RedirectMatch> FindBySeoPathAsync(int storeId, string[] segments,
        Dictionary<string, RedirectEntry> rows)
    {
        var components = segments.ToList();
        var languageId = 0;
        var hasLanguage = false;
        var languages = await GetLanguageKeywordsAsync(storeId);
        if (components.Any() && languages.TryGetValue(components[0].ToLowerInvariant(), out var parsedLanguage))
        {
            languageId = parsedLanguage;
            hasLanguage = true;
            components.RemoveAt(0);
        }

        // Only the trusted OpenCart route map may define a generic route component.
        var routes = await GetRouteKeywordsAsync(storeId);
        string routeByKeyword = null;
        var entityParts = new List<string>();
        foreach (var part in components)
        {
            if (routes.TryGetValue(part.ToLowerInvariant(), out var route))
                routeByKeyword ??= route;
            else
                entityParts.Add(part);
        }

        if (entityParts.Count == 0)
        {
            if (routeByKeyword is not null)
                return EntityRoutes.ContainsKey(routeByKeyword) && routeByKeyword != "product/manufacturer"
                    ? null
                    : await FindRouteAsync(storeId, rows, routeByKeyword, languageId, RedirectMatchSource.Keyword);
            return hasLanguage
                ? await CreateMatchAsync("/", RedirectKind.Fixed, languageId, RedirectMatchSource.Keyword)
                : null;
        }

        var pathKeyword = "/" + string.Join('/', entityParts);
        var pathRow = FindRow(rows, storeId, pathKeyword) ??
                      (entityParts.Count > 1 ? FindRow(rows, storeId, "/" + entityParts[^1]) : null);
        if (pathRow is not null)
            return await CreateMatchAsync(pathRow, languageId);
        var entityTypes = EntityMapOrder.ToList();
        if (routeByKeyword is not null && EntityRoutes.TryGetValue(routeByKeyword, out var preferred))
        {
            entityTypes.Remove(preferred);
            entityTypes.Insert(0, preferred);
        }

        var keywords = entityParts.Count > 1
            ? new[] { string.Join('/', entityParts), entityParts[^1] }
            : [entityParts[0]];
        foreach (var type in entityTypes)
            foreach (var keyword in keywords)
            {
                var entity = await GetEntityByKeywordAsync(storeId, type, keyword, languageId);
                if (entity is not null)
                {
                    var typed = await CreateMatchAsync(entity, 0, GetEntityInfo(type).Kind, languageId,
                        RedirectMatchSource.Keyword);
                    if (typed is not null)
                        return typed;
                }
            }
        return null;
    }

    public static string NormalizePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return "/";
        var text = path.Trim();
        if (Uri.TryCreate(text, UriKind.Absolute, out var uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            text = uri.AbsolutePath;
        var queryIndex = text.IndexOfAny(['?', '#']);
        if (queryIndex >= 0)
            text = text[..queryIndex];
        text = Uri.UnescapeDataString(text).ToLowerInvariant();
        if (!text.StartsWith('/'))
            text = "/" + text;
        while (text.Length > 1 && text.EndsWith('/'))
            text = text[..^1];
        return CommonHelper.EnsureMaximumLength(text, 2000);
    }

    public static string GetPathHash(int storeId, string normalizedPath) =>
        Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes($"{storeId}\n{normalizedPath}")));

    public static string GetFixedTarget(string route) =>
        !string.IsNullOrEmpty(route) && OpenCartMigrationDefaults.OpenCartFixedPaths.TryGetValue(route, out var target)
            ? string.Equals(target, OpenCartMigrationDefaults.ManufacturerRoutePlaceholder, StringComparison.OrdinalIgnoreCase)
                ? OpenCartMigrationDefaults.ManufacturerFallbackPath
                : target
            : null;

    public static IReadOnlyDictionary<string, string> DefaultRouteKeywords { get; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["shop"] = "product/product",
            ["news"] = "product/category",
            ["brand"] = "product/manufacturer",
            ["manufacturer"] = "product/manufacturer",
            ["brands"] = "product/manufacturer",
            ["manufacturers"] = "product/manufacturer"
        };

    public static IReadOnlyDictionary<string, OpenCartEntityType> EntityRoutes {get; } =
        new Dictionary<string, OpenCartEntityType>(StringComparer.OrdinalIgnoreCase)
        {
            ["product/product"] = OpenCartEntityType.Product,
            ["product/category"] = OpenCartEntityType.Category,
            ["product/manufacturer"] = OpenCartEntityType.Manufacturer,
            ["product/manufacturer/info"] = OpenCartEntityType.Manufacturer,
            ["information/information"] = OpenCartEntityType.Information
        };

    /// <summary>Normal and migrated imported root names that must never be routed.</summary>
    public static ISet<string> NopRoutePrefixes {get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Admin", "Api", "Checkout", "CheckoutLegacy", "Poll", "Boards", "Install", "Boot", "Update",
            "Args",
            "football",
            "autodily",
            "por", "dress", "smart", "fitness", "sop",
            "tel",
            "doplnky",
            "um",
            "nbv",
            "maloodberatelskezony",
            "maloodberatelskezony-detail",
            "smokingvaping",
            "motokouril-registrace",
            "doplnky-pro-azume",
            "grima",
            "Graphql",
            "akumulatory",
            "bez-cerneho-prachu",
            "brousky-sady-kamenu-a-tahacky",
            "endoskopy",
            "heytec-merida-x",
            "herni-sane",
            "inverface-scaniverter",
            "jine-druhy-zbrani",
            "kategorie",
            "lampicky",
            "lcd-monitory",
            "monocular",
            "novinky",
            "pouzite-automaticke-pistole",
            "pouzite_ramecove_pistole",
            "pouzite-revolvery",
            "power-banky",
            "produkty",
            "revolvery-na-naboje",
            "revolvery-na-naboje-kapsli",
            "serviska-zbrani",
            "skladacka",
            "smartwatches",
            "smokingopvaping",
            "stulpen",
            "svetelne-terce",
            "svietidla",
            "taktiky",
            "thermo",
            "trezory"
        };

    public static ISet<string> NopRoutePaths { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "avalara/configure", "bayonetic/configure", "delivery/partition", "collecting/partition",
            "dnbuildertheme/configure", "gdpr/cookieconsent", "gdpr/gdprinfo", "gdpr/gdprtools",
            "gdpr/generatepersonaldata"
        };

    private static readonly MemoryCache MissCache = new(new MemoryCacheOptions
    {
        SizeLimit = OpenCartMigrationDefaults.RedirectMissCacheSize
    });

    /// <summary>
    /// Finds the migrated redirect row or imported OpenCart rule for a storefront path.
    /// </summary>
    /// <param name="storeId">Current Nop store identifier.</param>
    /// <param name="path">Already decoded incoming request path.</param>
    /// <param name="query">Optional request query string for OpenCart route matches.</param>
    public virtual async Task<RedirectMatch> FindAsync(int storeId, string path, IQueryCollection query = null,
        string originalPath = null)
    {
        var normalized = NormalizePath(path);
        var segments = GetSegments(normalized);
        if (IsNopRoute(segments))
            return null;
        var url = OpenCartUrl.Parse(query);
        if (!url.HasRoute && normalized is "/" or OpenCartMigrationDefaults.RedirectFallbackPath &&
            !string.IsNullOrWhiteSpace(url.SeoPath))
        {
            normalized = NormalizePath(url.SeoPath);
            segments = GetSegments(normalized);
            if (IsNopRoute(segments))
                return null;
        }
        else if (url.HasRoute || normalized == OpenCartMigrationDefaults.RedirectFallbackPath)
        {
            return await FindByQueryStringAsync(storeId, normalized, url);
        }
        if (segments.Length == 0)
            return null;

        // Never intercept a real Nop object path before resolver middleware inspects it.
        if (segments.Length == 1 && await _urlRecordService.GetBySlugAsync(segments[0]) is not null)
            return null;
        if (segments.Length == 2 &&
            (await _urlRecordService.GetBySlugAsync(segments[1]))?.EntityName == "Product" &&
            await _urlRecordService.GetBySlugAsync(segments[0]) is not null)
            return null;

        var rows = await GetStoreRedirectsAsync(storeId);
        var row = FindRow(rows, storeId, normalized);
        var original = string.IsNullOrEmpty(originalPath) ? normalized : NormalizePath(originalPath);
        if (row is null && !string.Equals(original, normalized, StringComparison.Ordinal))
            row = FindRow(rows, storeId, original);
        if (row is not null)
            return await CreateMatchAsync(row, 0);
        return await FindBySeoPathAsync(storeId, segments, rows);
    }

    /// <summary>
    /// Resolves a migrated object's active Nop URL for the given language.
    /// </summary>
    public virtual async Task<string> GetEntityPathAsync(string entityName, int entityId,
        int categoryId = 0, int languageId = 0) =>
        (await GetEntityTargetAsync(entityName, entityId, categoryId, languageId)).Target;

    /// <summary>
    /// Keeps Nop's locale in its original path segment and appends only preserved
    /// OpenCart values such as user_token, filters, sorting and paging.
    /// </summary>
    public static string BuildTargetUrl(RedirectMatch match, string languagePrefix, QueryString queryString,
        bool preserveQueryString)
    {
        var target = (match.TargetUrl ?? string.Empty).Trim();
        var absolute = Uri.TryCreate(target, UriKind.Absolute, out var uri) &&
                       !target.StartsWith('/') && !target.StartsWith('\\') &&
                       (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        if (!absolute)
            target = "/" + target.TrimStart('/', '\\');
        if (!absolute && !match.LanguagePrefixed && !string.IsNullOrEmpty(languagePrefix))
            target = languagePrefix + target;

        var incoming = new List<(string Key, string Value)>();
        if (queryString.HasValue)
            foreach (var item in QueryHelpers.ParseQuery(
                queryString.Value.Replace("%2F", "/", StringComparison.OrdinalIgnoreCase)))
                incoming.Add((item.Key.StartsWith("amp;", StringComparison.OrdinalIgnoreCase)
                    ? item.Key[4..] : item.Key, item.Value.ToString()));

        var separator = target.IndexOf('?');
        var basePath = separator < 0 ? target : target[..separator];
        var values = separator < 0
            ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            : QueryHelpers.ParseQuery(target[separator..])
                .ToDictionary(item => item.Key, item => item.Value.ToString(), StringComparer.OrdinalIgnoreCase);
        var dropped = false;
        if (!absolute && basePath.TrimEnd('/').EndsWith("/account/info", StringComparison.OrdinalIgnoreCase) &&
            !values.ContainsKey("transactionId"))
        {
            var orderId = incoming.FirstOrDefault(item => string.Equals(item.Key, "order_id",
                StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(item.Value)).Value
                ?? incoming.FirstOrDefault(item => string.Equals(item.Key, "tnx_id",
                    StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(item.Value)).Value;
            if (!string.IsNullOrWhiteSpace(orderId))
            {
                values["transactionId"] = orderId.Trim();
                dropped = true;
            }
        }
        if (preserveQueryString)
            foreach (var item in incoming.Where(item => !string.IsNullOrEmpty(item.Key) &&
                !OpenCartMigrationDefaults.DroppedQueryKeys.Contains(item.Key, StringComparer.OrdinalIgnoreCase)))
                dropped |= values.TryAdd(item.Key, item.Value);
        return dropped ? QueryHelpers.AddQueryString(basePath, values!) : target;
    }
    public virtual async Task<(string LanguagePrefix, string Path)> SplitLanguagePrefixAsync(string path, int storeId)
    {
        if (!_localizationSettings.SeoFriendlyUrlsForLanguagesEnabled || string.IsNullOrEmpty(path) || path.Length < 3)
            return (string.Empty, path);

        var segment = path.TrimStart('/').Split('/')[0];
        if (segment.Length < 2)
            return (string.Empty, path);

        var language = (await _languageService.GetAllLanguagesAsync(false, storeId))
            .FirstOrDefault(item => string.Equals(item.UniqueSeoCode, segment, StringComparison.OrdinalIgnoreCase));
        if (language is null)
            return (string.Empty, path);

        var actualPath = path.TrimStart('/')[segment.Length..];
        return ("/" + segment, string.IsNullOrEmpty(actualPath) ? "/" : actualPath);
    }

    /// <summary>
    /// Increments the hit counter for a redirect row.
    /// Does nothing for matches without a redirect row and writes debounced counts otherwise.
    /// </summary>
    public virtual async Task IncrementHitAsync(RedirectMatch match)
    {
        if (match?.RedirectId is not > 0)
            return;
        var id = match.RedirectId;
        var now = DateTime.UtcNow;
        var state = HitCounters.AddOrUpdate(id,
            _ => (1, DateTime.MinValue),
            (_, current) => (current.Hits + 1, current.Window));
        if (now - state.Window < TimeSpan.FromSeconds(10))
            return;
        HitCounters[id] = (0, now);

        var redirect = await _redirectRepository.GetByIdAsync(id, null, true);
        if (redirect is null)
            return;
        redirect.HitCount += state.Hits;
        redirect.LastHitUtc = now;
        await _redirectRepository.UpdateAsync(redirect, false);
    }

    /// <summary>
    /// Upserts an exact-path redirect used by the migration.
    /// </summary>
    /// <param name="overwrite"><c>false</c>: Skip existing rows with the same path; <c>true</c>: Replace with current migration data.</param>
    public virtual async Task<(MigrationRedirect Redirect, bool Inserted)> UpsertAsync(int storeId, string sourcePath,
        string targetUrl, RedirectKind kind, string nopEntityName, int nopEntityId,
        int statusCode, int runId, bool overwrite = true, int languageId = 0)
    {
        var normalized = NormalizePath(sourcePath);
        var hash = GetPathHash(storeId, normalized);
        var redirect = await _redirectRepository.Table
            .FirstOrDefaultAsync(item => item.StoreId == storeId && item.SourcePathHash == hash);
        if (redirect is not null && !overwrite)
            return (redirect, false);
        // Built-in rules and user-created redirects are never replaced by migration rows.
        if (redirect is not null && redirect.RunId == 0)
            return (redirect, false);
        var inserted = redirect is null;
        redirect ??= new MigrationRedirect
        {
            StoreId = storeId,
            SourcePath = normalized,
            SourcePathHash = hash,
            IsActive = true,
            CreatedOnUtc = DateTime.UtcNow
        };
        redirect.TargetUrl = CommonHelper
            .EnsureMaximumLength(string.IsNullOrWhiteSpace(targetUrl) ? "/" : targetUrl.Trim(), 2000);
        redirect.Kind = kind;
        redirect.NopEntityName = nopEntityId > 0 ? nopEntityName : null;
        redirect.NopEntityId = nopEntityId;
        redirect.LanguageId = Math.Max(0, languageId);
        redirect.StatusCode = statusCode is 301 or 302 ? statusCode : 0;
        if (inserted) redirect.RunId = runId;
        if (inserted)
            await _redirectRepository.InsertAsync(redirect, false);
        else
            await _redirectRepository.UpdateAsync(redirect, false);
        return (redirect, inserted);
    }

    /// <summary>Gets a migration redirect by identifier.</summary>
    public virtual async Task<MigrationRedirect> GetByIdAsync(int id) =>
        await _redirectRepository.GetByIdAsync(id);

    /// <summary>
    /// Inserts a redirect and clears the cached store redirect collection.
    /// </summary>
    /// <param name="redirect">Redirect to add.</param>
    public virtual async Task InsertAsync(MigrationRedirect redirect)
    {
        redirect.SourcePath = NormalizePath(redirect.SourcePath);
        redirect.SourcePathHash = GetPathHash(redirect.StoreId, redirect.SourcePath);
        await _redirectRepository.InsertAsync(redirect, false);
        await ClearCacheAsync();
    }

    /// <summary>Updates a persisted redirect row.</summary>
    public virtual async Task UpdateAsync(MigrationRedirect redirect)
    {
        redirect.SourcePath = NormalizePath(redirect.SourcePath);
        redirect.SourcePathHash = GetPathHash(redirect.StoreId, redirect.SourcePath);
        await _redirectRepository.UpdateAsync(redirect, false);
        await ClearCacheAsync();
    }

    /// <summary>Tests whether a normalized source path already exists in a store.</summary>
    /// <param name="exceptId">Row being edited.</param>
    public virtual async Task<bool> PathExistsAsync(int storeId, string sourcePath, int exceptId)
    {
        var hash = GetPathHash(storeId, NormalizePath(sourcePath));
        return await _redirectRepository.Table.AnyAsync(item => item.StoreId == storeId
            && item.SourcePathHash == hash && item.Id != exceptId);
    }

    /// <summary>Deletes rows in chunks and clears the redirect cache.</summary>
    public virtual async Task DeleteAsync(int[] ids)
    {
        foreach (var chunk in ids.Chunk(OpenCartMigrationDefaults.SqlInChunk))
            await _redirectRepository.DeleteAsync(item => chunk.Contains(item.Id));
        await ClearCacheAsync();
    }

    /// <summary>
    /// Deletes redirects that were created by one import run, or every imported redirect
    /// of a store when no run is given.
    /// </summary>
    public virtual async Task<int> DeleteByRunAsync(int runId, int storeId)
    {
        var deleted = runId > 0
            ? await _redirectRepository.DeleteAsync(item => item.RunId == runId)
            : await _redirectRepository.DeleteAsync(item => item.StoreId == storeId && item.RunId > 0);
        await ClearCacheAsync();
        return deleted;
    }

    /// <summary>Searches persisted migrated redirects.</summary>
    public virtual async Task<IPagedList<MigrationRedirect>> SearchAsync(int? storeId = null, int? kindId = null,
        int? runId = null, string searchText = null, int pageIndex = 0, int pageSize = int.MaxValue,
        int? languageId = null)
    {
        var query = _redirectRepository.Table;
        if (storeId.HasValue) query = query.Where(item => item.StoreId == storeId.Value);
        if (kindId.HasValue) query = query.Where(item => item.KindId == kindId.Value);
        if (runId.HasValue) query = query.Where(item => item.RunId == runId.Value);
        if (languageId.HasValue) query = query.Where(item => item.LanguageId == languageId.Value);
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var text = searchText.Trim().ToLowerInvariant();
            query = query.Where(item => item.SourcePath.Contains(text) || item.TargetUrl.Contains(text));
        }
        return await query.OrderBy(item => item.SourcePath).ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Refreshes migrated targets from their current Nop slug.
    /// Rows without a Nop entity are untouched.
    /// </summary>
    public virtual async Task<int> RefreshTargetsAsync(int? storeId)
    {
        var changed = 0;
        var batchSize = OpenCartMigrationDefaults.SqlInChunk;
        var afterId = 0;
        while (true)
        {
            var query = _redirectRepository.Table.Where(item => item.Id > afterId
                && item.NopEntityId > 0);
            if (storeId.HasValue) query = query.Where(item => item.StoreId == storeId.Value);
            var batch = await query.OrderBy(item => item.Id).Take(batchSize).ToListAsync();
            if (batch.Count == 0) break;
            foreach (var redirect in batch)
            {
                var target = await GetEntityPathAsync(redirect.NopEntityName, redirect.NopEntityId,
                    languageId: redirect.LanguageId);
                if (string.IsNullOrEmpty(target) || string.Equals(target, redirect.TargetUrl, StringComparison.Ordinal))
                    continue;
                redirect.TargetUrl = CommonHelper.EnsureMaximumLength(target, 2000);
                await _redirectRepository.UpdateAsync(redirect, false);
                changed++;
            }
            afterId = batch[^1].Id;
        }
        await ClearCacheAsync();
        return changed;
    }

    /// <summary>Clears every migration-store's redirect cache prefix.</summary>
    public virtual async Task ClearCacheAsync()
    {
        await _staticCacheManager.RemoveByPrefixAsync(OpenCartMigrationDefaults.RedirectCachePrefix);
        MissCache.Compact(1);
    }

    #endregion
}

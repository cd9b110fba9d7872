using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using System.Text.Json;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart SEO URL keywords to localized slugs and redirect rows.
/// </summary>
public class SeoUrlMigrator : EntityMigratorBase
{
    protected class SeoUrlRow
    {
        public long Id { get; set; }
        public int StoreId { get; set; }
        public int LanguageId { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string Keyword { get; set; }
        public int SortOrder { get; set; }
    }

    private static readonly HashSet<string> ContentKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "product_id", "category_id", "manufacturer_id", "information_id", "post_id"
    };

    private const string LanguageLookupSql = """
        SELECT store_id, language_id, `key`, `value`, keyword FROM `{p}seo_url` WHERE `key` IN ('language', 'route')
        """;

    private const string SlugLookupSql = """
        SELECT store_id, language_id, `query` FROM `{p}seo_url` WHERE `query` IN (@queries)
        """;

    private const string SegmentLookupSql = """
        SELECT store_id, language_id, `key`, `value` FROM `{p}seo_url` WHERE `key` IN (@keys) AND `value` IN (@values)
        """;

    protected readonly Nop.Services.Catalog.ICategoryService _categoryService;
    protected readonly Nop.Services.Catalog.IManufacturerService _manufacturerService;
    protected readonly Nop.Services.Catalog.IProductService _productService;
    protected readonly Nop.Services.Topics.ITopicService _topicService;
    protected readonly MigrationRedirectService _redirectService;

    public SeoUrlMigrator(
        MigrationServices services,
        Nop.Services.Catalog.ICategoryService categoryService,
        Nop.Services.Catalog.IManufacturerService manufacturerService,
        Nop.Services.Catalog.IProductService productService,
        Nop.Services.Topics.ITopicService topicService,
        MigrationRedirectService redirectService)
        : base(services)
    {
        _categoryService = categoryService;
        _manufacturerService = manufacturerService;
        _productService = productService;
        _topicService = topicService;
        _redirectService = redirectService;
    }

    protected static SeoUrlRow ParseRow(OpenCartRow row)
    {
        string key;
        string value;

        if (row.Has("key"))
        {
            key = row.Str("key")?.Trim();
            value = row.Str("value")?.Trim();
        }
        else
        {
            string query = row.Str("query")?.Trim() ?? string.Empty;
            int separator = query.IndexOf('=');
            if (separator >= 0)
            {
                key = query[..separator].Trim();
                value = query[(separator + 1)..].Trim();
            }
            else
            {
                key = "route";
                value = query;
            }
        }

        return new()
        {
            Id = row.Long("seo_url_id"),
            StoreId = row.Int("store_id"),
            LanguageId = row.Int("language_id"),
            Key = key?.ToLowerInvariant(),
            Value = value,
            Keyword = row.Str("keyword")?.Trim(),
            SortOrder = row.Int("sort_order")
        };
    }

    protected async Task<IDictionary<long, bool>> GetSlugFlagsAsync(MigrationContext context, IList<SeoUrlRow> items)
    {
        int preferredStore = Math.Max(0, context.Settings.SourceStoreId);
        Dictionary<long, bool> result = items.ToDictionary(item => item.Id, _ => true);
        List<SeoUrlRow> candidates = items
            .Where(item => ContentKeys.Contains(item.Key) && StoreScore(item.StoreId) > 0)
            .ToList();
        if (!candidates.Any() || !context.Schema.HasSeoUrl)
            return result;

        IList<OpenCartRow> siblings;
        if (context.Schema.HasSeoUrlKey)
        {
            siblings = await context.Db.QueryAsync(SegmentLookupSql,
                Parameters(context, new Dictionary<string, object>()
                {
                    ["keys"] = candidates.Select(item => item.Key).Distinct().ToList(),
                    ["values"] = candidates.Select(item => item.Value).Distinct().ToList()
                }), context.CancellationToken);
        }
        else
        {
            siblings = await context.Db.QueryAsync(SlugLookupSql,
                Parameters(context, new Dictionary<string, object>()
                {
                    ["queries"] = candidates.Select(item => $"{item.Key}={item.Value}").Distinct().ToList()
                }), context.CancellationToken);
        }

        foreach (SeoUrlRow item in candidates)
        {
            bool preferred = siblings.Any(sibling =>
                Matches(sibling, item) &&
                sibling.Int("language_id") == item.LanguageId &&
                StoreScore(sibling.Int("store_id")) < StoreScore(item.StoreId));
            if (preferred)
                result[item.Id] = false;
        }

        return result;

        bool Matches(OpenCartRow sibling, SeoUrlRow item)
        {
            if (!context.Schema.HasSeoUrlKey)
                return string.Equals(sibling.Str("query")?.Trim(), $"{item.Key}={item.Value}", StringComparison.OrdinalIgnoreCase);

            return string.Equals(sibling.Str("key"), item.Key, StringComparison.OrdinalIgnoreCase)
                && string.Equals(sibling.Str("value"), item.Value, StringComparison.OrdinalIgnoreCase);
        }

        int StoreScore(int storeId) => storeId == preferredStore ? 0 : storeId == 0 ? 1 : 2;
    }

    protected async Task<IDictionary<long, IList<long>>> GetAncestorsAsync(MigrationContext context, IList<long> categoryIds)
    {
        Dictionary<long, IList<long>> result = [];
        if (!categoryIds.Any())
            return result;

        if (context.Schema.HasCategoryPath)
        {
            IList<OpenCartRow> paths = await ChildrenAsync(context, OpenCartQueries.CategoryPaths, categoryIds);
            foreach (IGrouping<long, OpenCartRow> group in paths.GroupBy(item => item.Long("category_id")))
            {
                result[group.Key] = group
                    .OrderBy(item => item.Int("level"))
                    .Select(item => item.Long("path_id"))
                    .Where(id => id != group.Key && id != 0)
                    .ToList();
            }

            return result;
        }

        Dictionary<long, long> parents = await context.GetOrAddAsync("seo-parents", async () =>
        {
            IList<OpenCartRow> rows = await context.Db.QueryAsync("SELECT category_id, parent_id FROM `{p}category`", Parameters(context), context.CancellationToken);
            Dictionary<long, long> values = [];
            foreach (OpenCartRow row in rows)
                values[row.Long("category_id")] = row.Long("parent_id");
            return values;
        });

        foreach (long id in categoryIds.Distinct())
        {
            List<long> chain = [];
            long current = id;
            while (parents.TryGetValue(current, out long parent) && parent > 0 && parent != id && !chain.Contains(parent) && chain.Count < 50)
            {
                chain.Insert(0, parent);
                current = parent;
            }
            result[id] = chain;
        }

        return result;
    }

    protected async Task<IDictionary<long, string>> GetCategoryPathsAsync(MigrationContext context, IList<SeoUrlRow> items)
    {
        Dictionary<long, string> result = [];
        if (context.Schema.HasSeoUrlKey)
            return result;

        List<(SeoUrlRow Item, long Id)> categories = items
            .Where(item => item.Key is "category_id" or "category")
            .Select(item => (Item: item, Id: GetEntityId(item.Key, item.Value)))
            .Where(item => item.Id > 0)
            .ToList();
        if (!categories.Any())
            return result;

        IDictionary<long, IList<long>> ancestors = await GetAncestorsAsync(context, categories.Select(item => item.Id).Distinct().ToList());
        List<long> ancestorIds = ancestors.Values.SelectMany(ids => ids).Distinct().ToList();
        if (!ancestorIds.Any())
            return result;

        IDictionary<long, IDictionary<int, string>> keywords = await ReadKeywordsAsync(context, "category_id", ancestorIds);
        foreach ((SeoUrlRow item, long id) in categories)
        {
            if (!ancestors.TryGetValue(id, out IList<long> ids) || !ids.Any())
                continue;

            List<string> segments = [];
            foreach (long ancestorId in ids)
            {
                if (!keywords.TryGetValue(ancestorId, out IDictionary<int, string> byLanguage) ||
                    !byLanguage.TryGetValue(item.LanguageId, out string keyword) ||
                    string.IsNullOrWhiteSpace(keyword))
                {
                    segments = null;
                    break;
                }
                segments.Add(keyword.Trim().Trim('/'));
            }

            if (segments is not null && segments.Any())
                result[item.Id] = string.Join('/', segments) + '/' + item.Keyword.Trim().Trim('/');
        }

        return result;
    }

    protected static string FindSegmentKeyword(IList<OpenCartRow> segmentRows, string key, Func<string, bool> valueMatch,
        int languageId, int storeId, bool sameLanguageOnly)
    {
        return segmentRows
            .Where(row =>
                string.Equals(row.Str("key"), key, StringComparison.OrdinalIgnoreCase) &&
                valueMatch(row.Str("value")?.Trim()) &&
                !string.IsNullOrWhiteSpace(row.Str("keyword")) &&
                (!sameLanguageOnly || row.Int("language_id") == languageId))
            .OrderBy(row => row.Int("language_id") == languageId ? 0 : 1)
            .ThenBy(row => row.Int("store_id") == storeId ? 0 : row.Int("store_id") == 0 ? 1 : 2)
            .Select(row => row.Str("keyword").Trim().Trim('/'))
            .FirstOrDefault();
    }

    protected static string[] GetEntityRoutes(OpenCartEntityType entityType) => entityType switch
    {
        OpenCartEntityType.Product => ["product/product"],
        OpenCartEntityType.Category => ["product/category"],
        OpenCartEntityType.Manufacturer => ["product/manufacturer.info", "product/manufacturer.product"],
        OpenCartEntityType.Information => ["information/information"],
        _ => []
    };

    protected async Task<IList<MigrationStaging>> BuildRowsAsync(MigrationContext context, IList<OpenCartRow> page,
        IList<OpenCartRow> segmentRows)
    {
        var settings = context.Settings;
        List<SeoUrlRow> items = page.Select(ParseRow)
            .Where(item => !string.IsNullOrWhiteSpace(item.Key) && !string.IsNullOrWhiteSpace(item.Keyword))
            .Where(item => !context.StoreFilter || item.StoreId == settings.SourceStoreId || item.StoreId == 0)
            .ToList();
        IDictionary<long, bool> slugFlags = await GetSlugFlagsAsync(context, items);
        IDictionary<long, string> categoryPaths = await GetCategoryPathsAsync(context, items);

        List<MigrationStaging> result = [];
        int sort = 0;
        foreach (SeoUrlRow item in items)
        {
            JsonObject data = new()
            {
                ["seo_url_id"] = item.Id,
                ["store_id"] = item.StoreId,
                ["language_id"] = item.LanguageId,
                ["key"] = item.Key,
                ["value"] = item.Value,
                ["keyword"] = item.Keyword,
                ["sort_order"] = item.SortOrder,
                ["slug_unique"] = !slugFlags.TryGetValue(item.Id, out bool unique) || unique
            };
            if (categoryPaths.TryGetValue(item.Id, out var categoryPath))
                data["alternate_keyword"] = categoryPath;

            var (entityType, _, _) = ResolveEntity(item.Key, item.Value);
            if (context.Schema.HasSeoUrlKey && entityType.HasValue)
            {
                string languageCode = context.SourceLanguages.FirstOrDefault(language => language.Id == item.LanguageId)?.Code;
                string ancestorKeyword = FindSegmentKeyword(segmentRows, "language", value => languageCode is null ||
                        string.Equals(value, languageCode, StringComparison.OrdinalIgnoreCase),
                    item.LanguageId, item.StoreId, languageCode is null);
                string routeKeyword = null;
                foreach (string route in GetEntityRoutes(entityType.Value))
                {
                    routeKeyword = FindSegmentKeyword(segmentRows, "route",
                        value => OpenCartUrl.NormalizeRoute(value) == OpenCartUrl.NormalizeRoute(route), item.LanguageId, item.StoreId, false);
                    if (routeKeyword is not null)
                        break;
                }

                if (!string.IsNullOrEmpty(ancestorKeyword))
                    data["ancestor_keyword"] = ancestorKeyword;
                if (!string.IsNullOrEmpty(routeKeyword))
                    data["route_keyword"] = routeKeyword;
            }

            result.Add(NewRow(context, OpenCartEntityType.SeoUrl, SourceKeys.SeoUrl(item.Id), null, sort++, OpenCartJson.ToCompactJson(data)));
        }

        return result;
    }

    protected static long GetEntityId(string key, string value)
    {
        if (string.Equals(key, "category_path", StringComparison.OrdinalIgnoreCase))
            return OpenCartUrl.ParsePath(value).LastOrDefault();
        return long.TryParse(value?.Trim(), System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out long result) && result > 0 ? result : 0;
    }

    protected static (OpenCartEntityType? Type, string Key, long Id) ResolveEntity(string key, string value)
    {
        long id = GetEntityId(key, value);
        return key?.ToLowerInvariant() switch
        {
            "product_id" => (OpenCartEntityType.Product, SourceKeys.Product(id), id),
            "category_id" or "category_path" => (OpenCartEntityType.Category, SourceKeys.Category(id), id),
            "manufacturer_id" => (OpenCartEntityType.Manufacturer, SourceKeys.Manufacturer(id), id),
            "information_id" => (OpenCartEntityType.Information, SourceKeys.Information(id), id),
            _ => default
        };
    }

    protected static int GetRowLanguageId(MigrationContext context, int ocLanguageId)
    {
        if (context.GetLanguageId(ocLanguageId) is not int nopLanguageId || nopLanguageId == 0 ||
            ocLanguageId == context.DefaultSourceLanguageId)
            return 0;

        int defaultNopLanguageId = context.SourceLanguages
            .FirstOrDefault(language => language.Id == context.DefaultSourceLanguageId)?.NopLanguage?.Id
            ?? context.DefaultLanguage?.Id ?? 0;

        return nopLanguageId == defaultNopLanguageId ? 0 : nopLanguageId;
    }

    protected async Task<bool> SaveSlugAsync<T>(T entity, string keyword, string name, int languageId, bool force)
        where T : Nop.Core.BaseEntity, Nop.Core.Domain.Seo.ISlugSupported
    {
        if (!force && !string.IsNullOrEmpty(await _services.UrlRecordService.GetActiveSlugAsync(entity.Id, entity.GetType().Name, languageId)))
            return false;

        var slug = await _services.UrlRecordService.ValidateSeNameAsync(entity,
            Nop.Core.CommonHelper.EnsureMaximumLength(keyword, OpenCartMigrationDefaults.NewSlugMaxLength), name, true);
        await _services.UrlRecordService.SaveSlugAsync(entity, slug, languageId);
        return true;
    }

    protected async Task<bool> SaveLocalizedSlugAsync(MigrationMap entityMap, string keyword, int languageId, bool force)
    {
        switch (entityMap.NopEntityName)
        {
            case OpenCartMigrationDefaults.EntityProduct:
                var product = await _productService.GetProductByIdAsync(entityMap.NopEntityId);
                return product is not null && !product.Deleted &&
                    await SaveSlugAsync(product, keyword, product.Name, languageId, force);
            case OpenCartMigrationDefaults.EntityCategory:
                var category = await _categoryService.GetCategoryByIdAsync(entityMap.NopEntityId);
                return category is not null && !category.Deleted &&
                    await SaveSlugAsync(category, keyword, category.Name, languageId, force);
            case OpenCartMigrationDefaults.EntityManufacturer:
                var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(entityMap.NopEntityId);
                return manufacturer is not null && !manufacturer.Deleted &&
                    await SaveSlugAsync(manufacturer, keyword, manufacturer.Name, languageId, force);
            case OpenCartMigrationDefaults.EntityTopic when entityMap.CreatedByPlugin:
                var topic = await _topicService.GetTopicByIdAsync(entityMap.NopEntityId);
                return topic is not null && await SaveSlugAsync(topic, keyword, topic.Title, languageId, force);
            default:
                return false;
        }
    }

    protected async Task<(MigrationRedirect Redirect, bool Created)> UpsertRowAsync(MigrationContext context,
        MigrationStaging row, string path, string target, string entityName, int entityId, int languageId, bool firstWins)
    {
        var (redirect, created) = await _redirectService.UpsertAsync(context.StoreId, path, target,
            RedirectKind.SeoUrl, entityName, entityId, 0, context.Run.Id, !firstWins && context.Settings.OverwriteExisting, languageId);
        if (created)
            return (redirect, true);
        if (redirect.NopEntityId == entityId && string.Equals(redirect.NopEntityName, entityName, StringComparison.OrdinalIgnoreCase))
            return (redirect, false);

        if (redirect.RunId > 0)
        {
            await WarnAsync(context, $"SEO redirect {redirect.SourcePath} kept ({redirect.NopEntityName ?? redirect.TargetUrl}" +
                                     $"{(redirect.NopEntityId > 0 ? $"#{redirect.NopEntityId}" : string.Empty)}) instead of this SEO URL.",
                OpenCartEntityType.SeoUrl, row.SourceKey);
        }

        return (null, false);
    }

    protected async Task<LoadResult> LoadRouteAsync(MigrationContext context, string keyword, string value, int languageId)
    {
        string route = OpenCartUrl.NormalizeRoute(value);
        if (string.IsNullOrEmpty(route))
            return LoadResult.Skipped("SEO route key is missing the route value.");

        string key = SourceKeys.SeoRoute(keyword);
        MigrationMap existing = await _services.MapService.GetAsync(context.StoreId, key);
        JsonObject payload = new()
        {
            ["base_keyword"] = value,
            ["route"] = route
        };
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.SeoRoute, key,
            OpenCartMigrationDefaults.EntityAppliedOptions, 0, context.Run.Id, false, keyword,
            extraJson: OpenCartJson.ToCompactJson(payload), languageId: languageId);
        return existing is null ? LoadResult.Inserted(0) : LoadResult.Updated(0);
    }

    protected async Task<LoadResult> LoadLanguageAsync(MigrationContext context, string keyword, string value, int ocLanguageId)
    {
        SourceLanguage language = context.SourceLanguages.FirstOrDefault(item => string.Equals(item.Code, value, StringComparison.OrdinalIgnoreCase))
            ?? context.SourceLanguages.FirstOrDefault(item => item.Id == ocLanguageId);
        if (language is null)
            return LoadResult.Skipped($"SEO language keyword for OpenCart language '{value}' does not map to an activated source language.");

        int nopLanguageId = language.NopLanguage?.Id ?? 0;
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Language, SourceKeys.Language(language.Id),
            OpenCartMigrationDefaults.KeywordType, nopLanguageId, context.Run.Id, false, keyword,
            extraJson: OpenCartJson.ToCompactJson(new JsonObject { ["source_code"] = language.Code }),
            languageId: nopLanguageId);
        return LoadResult.Updated(nopLanguageId);
    }

    protected async Task<LoadResult> LoadSeoUrlAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        OpenCartMigrationSettings settings = context.Settings;
        string key = OpenCartJson.Str(json, "key")?.Trim().ToLowerInvariant();
        string value = OpenCartJson.Str(json, "value")?.Trim();
        string keyword = Decode(OpenCartJson.Str(json, "keyword"))?.Trim().Trim('/');
        if (string.IsNullOrEmpty(keyword))
            return LoadResult.Skipped("SEO URL keyword is missing.");

        int ocLanguageId = OpenCartJson.Int(json, "language_id") ?? context.DefaultSourceLanguageId;
        int languageId = GetRowLanguageId(context, ocLanguageId);
        switch (key)
        {
            case "route":
                return await LoadRouteAsync(context, keyword, value, languageId);
            case "language":
                return await LoadLanguageAsync(context, keyword, value, ocLanguageId);
        }

        var (entityType, entityKey, sourceId) = ResolveEntity(key, value);
        if (!entityType.HasValue)
        {
            await WarnOnceAsync(context, "Unsupported SEO URL key " + key,
                $"Unsupported SEO URL key '{key}' stored by source URL keyword '{keyword}'.");
            return LoadResult.Skipped($"Unsupported SEO URL key '{key}'.");
        }
        if (sourceId <= 0)
            return LoadResult.Skipped($"Invalid SEO URL value '{value}' for OpenCart key '{key}'.");

        var entityMap = await _services.MapService.GetAsync(context.StoreId, entityKey);
        if (entityMap is null || entityMap.NopEntityId == 0 || string.IsNullOrEmpty(entityMap.NopEntityName))
            return LoadResult.Skipped($"SEO URL source {entityType.Value} {sourceId} has not been migrated; rerun this step after the entity import.");

        string entityName = entityMap.NopEntityName;
        int entityId = entityMap.NopEntityId;

        string hash = Helpers.TextHelper.GetHash($"{row.Json}|{entityName}|{entityId}|{settings.LocalizedSlugs}|{settings.MaterializeRedirectRows}");
        MigrationMap existingRow = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        if (existingRow is not null && !ShouldUpdate(context, existingRow, null, hash))
            return LoadResult.Skipped(null, existingRow.NopEntityId);
        bool isNew = existingRow is null || string.IsNullOrEmpty(existingRow.ContentHash);

        bool slugSaved = false;
        if (settings.LocalizedSlugs && languageId > 0 && OpenCartJson.Bool(json, "slug_unique", true) &&
            context.GetLocalizedLanguages().Contains((ocLanguageId, languageId)))
        {
            slugSaved = await SaveLocalizedSlugAsync(entityMap, keyword.Split('/')[^1], languageId,
                entityMap.CreatedByPlugin && (isNew || settings.OverwriteAdminEditableFields));
        }

        JsonArray paths = [];
        int redirectId = 0;
        bool created = false;
        if (settings.MaterializeRedirectRows)
        {
            string entityPath = await _redirectService.GetEntityPathAsync(entityName, entityId, 0, languageId);
            string target = entityPath ?? "/";
            List<(string Source, bool FirstWins)> sources = [("/" + keyword, true)];
            string alternateKeyword = Decode(OpenCartJson.Str(json, "alternate_keyword"))?.Trim().Trim('/');
            if (!context.Schema.HasSeoUrlKey && !string.IsNullOrEmpty(alternateKeyword) &&
                !string.Equals(alternateKeyword, keyword, StringComparison.OrdinalIgnoreCase))
            {
                sources.Add(("/" + alternateKeyword, false));
            }

            string ancestorKeyword = Decode(OpenCartJson.Str(json, "ancestor_keyword"))?.Trim().Trim('/');
            string routeKeyword = Decode(OpenCartJson.Str(json, "route_keyword"))?.Trim().Trim('/');
            if (context.Schema.HasSeoUrlKey && !string.IsNullOrEmpty(ancestorKeyword) && !string.IsNullOrEmpty(routeKeyword))
                sources.Add(($"/{ancestorKeyword}/{routeKeyword}/{keyword}", false));

            foreach (var (source, firstWins) in sources)
            {
                var (redirect, wasCreated) = await UpsertRowAsync(context, row, source, target, entityName, entityId, languageId, firstWins);
                if (redirect is null)
                    continue;
                created |= wasCreated;
                redirectId = redirectId == 0 ? redirect.Id : redirectId;
                paths.Add(redirect.SourcePath);
            }
        }

        if (!slugSaved && !paths.Any())
        {
            return LoadResult.Skipped(languageId == 0
                ? "SEO URL keyword is the default route or has no materialized redirects."
                : "SEO URL keyword did not create a localized slug or redirect row.");
        }

        JsonObject appliedOptions = new()
        {
            ["entity_name"] = entityName,
            ["entity_id"] = entityId,
            ["slug_saved"] = slugSaved,
            ["redirect_paths"] = paths
        };
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.SeoUrl, row.SourceKey,
            OpenCartMigrationDefaults.EntityMigration, redirectId, context.Run.Id, created, keyword, contentHash: hash,
            extraJson: OpenCartJson.ToCompactJson(appliedOptions), languageId: languageId);
        return isNew ? LoadResult.Inserted(redirectId) : LoadResult.Updated(redirectId);
    }

    protected async Task PrepareBatchAsync(MigrationContext context, IList<MigrationStaging> batch)
    {
        List<string> keys = [];
        foreach (MigrationStaging row in batch)
        {
            keys.Add(row.SourceKey);
            JsonElement json = OpenCartJson.Parse(row.Json);
            var (entityType, entityKey, _) = ResolveEntity(OpenCartJson.Str(json, "key"), OpenCartJson.Str(json, "value"));
            if (entityType.HasValue && !string.IsNullOrEmpty(entityKey))
                keys.Add(entityKey);
        }

        await _services.MapService.GetManyAsync(context.StoreId, keys);
    }

    public override MigrationStepType StepType => MigrationStepType.SeoUrls;

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);
        var schema = context.Schema;
        if (!schema.HasSeoUrl && !schema.HasUrlAlias)
        {
            await WarnAsync(context, "Source has no seo_url or url_alias table; SEO step is empty.");
            await EndExtractAsync(context);
            return;
        }

        IList<OpenCartRow> segmentRows = schema.HasSeoUrlKey
            ? await context.Db.QueryAsync(LanguageLookupSql, Parameters(context), context.CancellationToken)
            : [];

        await ExtractPagedAsync(context, "seo URls", OpenCartQueries.SeoUrlPage(schema), "seo_url_id", page => BuildRowsAsync(context, page, segmentRows));

        await EndExtractAsync(context);
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        await LoadRootsAsync(context, [OpenCartEntityType.SeoUrl], OpenCartMigrationDefaults.LoadBatchDefault,
            batch => PrepareBatchAsync(context, batch), (row, json) => LoadSeoUrlAsync(context, row, json));
        await _redirectService.ClearCacheAsync();
    }

    public override async Task PostLoadAsync(MigrationContext context)
    {
        int created = 0;
        foreach (string path in OpenCartMigrationDefaults.OpenCartFixedPaths.Keys)
        {
            string target = MigrationRedirectService.GetFixedTarget(path);
            if ((await _redirectService.UpsertAsync(context.StoreId, OpenCartMigrationDefaults.FixedRoutePathPrefix + path, target,
                    RedirectKind.Fixed, null, 0, 0, context.Run.Id)).Inserted)
                created++;
        }

        if ((await _redirectService.UpsertAsync(context.StoreId, "/manual-address-add.php", "/customer/addresses",
                RedirectKind.Fixed, null, 0, 0, context.Run.Id)).Inserted)
            created++;

        await _redirectService.ClearCacheAsync();
        context.Step.Message = $"{created} fixed redirect row(s); forward rules are active at request time.";
        await SaveStepAsync(context);
        await LogAsync(context, MigrationLogLevel.Info, context.Step.Message);
    }
}

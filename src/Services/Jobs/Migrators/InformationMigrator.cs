using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Topics;
using Nop.Data;
using Nop.Services.Topics;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public class InformationMigrator : TopicMigratorBase
{
    public InformationMigrator(MigrationServices services, IRepository<Topic> topicRepository,
        ITopicService topicService, ITopicTemplateService topicTemplateService)
        : base(services, topicRepository, topicService, topicTemplateService)
    {
    }

    public override MigrationStepType StepType => MigrationStepType.Information;

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);
        var schema = context.Schema;

        await ExtractPagedAsync(context, "information_list",
            OpenCartQueries.InformationPage(schema, context.StoreFilter), "information_id",
            async page =>
            {
                var ids = page.Select(item => item.Long("information_id")).ToList();
                var descriptions = await ChildrenAsync(context, OpenCartQueries.InformationDescriptions(schema), ids);
                var stores = schema.HasInformationToStore
                    ? await ChildrenAsync(context, OpenCartQueries.InformationStores, ids)
                    : [];
                var keywords = await ReadKeywordsAsync(context, "information_id", ids);
                var descriptionsByInformation = descriptions.ToLookup(item => item.Long("information_id"));
                var storesByInformation = stores.ToLookup(item => item.Long("information_id"));
                var staging = new List<MigrationStaging>();
                var order = 0;
                foreach (var info in page)
                {
                    var id = info.Long("information_id");
                    var localized = new JsonObject();
                    foreach (var description in descriptionsByInformation[id])
                    {
                        localized[description.Int("language_id").ToString()] = OpenCartJson.Put(new JsonObject(),
                            description, ("title", "title"), ("description", "description"),
                            ("meta_title", "meta_title"), ("meta_description", "meta_description"),
                            ("meta_keyword", "meta_keyword"));
                    }

                    var storeArray = new JsonArray();
                    foreach (var store in storesByInformation[id].Select(item => item.Int("store_id"))
                                 .Distinct())
                    {
                        storeArray.Add(store);
                    }

                    var json = OpenCartJson.Put(new JsonObject(), info,
                        ("oc_id", "information_id"), ("bottom", "bottom"), ("sort_order", "sort_order"),
                        ("status", "status"));
                    json["stores"] = storeArray;
                    json["localized"] = localized;
                    json["seo"] = EntityMigratorBase.KeywordsNode(keywords, id);
                    staging.Add(EntityMigratorBase.NewRow(context, OpenCartEntityType.Information,
                        SourceKeys.Information(id), null, order++, OpenCartJson.ToCompactJson(json)));
                }

                return staging;
            });

        await EndExtractAsync(context);
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        await LoadRootsAsync(context, [OpenCartEntityType.Information], OpenCartMigrationDefaults.LoadBatchDefault, null,
            (row, json) => LoadInformationAsync(context, row, json));
    }

    public override async Task PostLoadAsync(MigrationContext context)
    {
        var bottom = new List<string>();
        foreach (var map in await _services.MapService.GetByTypeAsync(context.StoreId, OpenCartEntityType.Information))
        {
            if (string.IsNullOrWhiteSpace(map.ExtraJson) || map.NopEntityId == 0) continue;
            var json = OpenCartJson.Parse(map.ExtraJson);
            if (OpenCartJson.Bool(json, "bottom"))
                bottom.Add($"{OpenCartJson.Str(json, "system_name")} ({OpenCartJson.Str(json, "title")})");
        }

        if (!bottom.Any()) return;
        var sample = string.Join(", ", bottom.Take(50));
        await WarnOnceAsync(context, "info_bottom",
            $"{bottom.Count} OpenCart pages need footer placement as pages are loaded: {sample}{(bottom.Count > 50 ? $" and {bottom.Count - 50} more." : "")}");
    }

    protected async Task<LoadResult> LoadInformationAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var settings = context.Settings;
        var ocId = OpenCartJson.Long(json, "oc_id")
            ?? SourceKeys.Parse(row.SourceKey).Item2;
        var localized = OpenCartJson.Get(json, "localized");
        var defaultSlug = GetDefaultKeyword(context, json);
        var slug = defaultSlug?.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .LastOrDefault();
        var title = EntityMigratorBase.DefaultText(context, localized, "title");
        if (string.IsNullOrWhiteSpace(title))
        {
            title = $"OpenCart page {ocId}";
            await WarnAsync(context, $"OpenCart page {ocId} has no title; used '{title}'.",
                OpenCartEntityType.Information, row.SourceKey);
        }

        title = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(title), 400);

        var hash = TextHelper.GetHash(row.Json);
        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var topic = map is null ? null : await _topicService.GetTopicByIdAsync(map.NopEntityId);
        if (topic is not null && !EntityMigratorBase.ShouldUpdate(context, map!, null, hash))
        {
            return LoadResult.Skipped(null, topic.Id);
        }

        if (map is null)
        {
            topic = await GetUnmappedTopicAsync($"{OpenCartMigrationDefaults.InformationTopicSystemNamePrefix}{slug ?? ocId.ToString()}");
            if (topic is not null)
                await LogAsync(context, MigrationLogLevel.Warning,
                    $"Reusing unmapped topic '{title}' with system name '{topic.SystemName}'.",
                    null, OpenCartEntityType.Information, row.SourceKey, topic.Id);
        }

        var inserted = topic is null;
        var createdByPlugin = map?.CreatedByPlugin ?? true;
        var status = OpenCartJson.Bool(json, "status", true);
        topic ??= new Topic
        {
            IncludeInSitemap = true,
            AccessibleWhenStoreClosed = false,
            IsPasswordProtected = false,
            SubjectToAcl = false,
            AvailableStartDateTimeUtc = null,
            AvailableEndDateTimeUtc = null
        };
        if (inserted)
        {
            topic.SystemName = await GetUniqueSystemNameAsync($"{OpenCartMigrationDefaults.InformationTopicSystemNamePrefix}{slug ?? ocId.ToString()}",
                0);
            topic.TopicTemplateId = await GetTopicTemplateIdAsync(context);
        }

        if (inserted || settings.OverwriteAdminEditableFields)
        {
            topic.Published = status;
            topic.DisplayOrder = OpenCartJson.Int(json, "sort_order").GetValueOrDefault();
        }

        var body = EntityMigratorBase.DefaultText(context, localized, "meta_title");
        topic.Title = title;
        topic.Body = EntityMigratorBase.Body(context, EntityMigratorBase.DefaultText(context, localized, "description"));
        topic.MetaTitle = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(string.IsNullOrWhiteSpace(body) ? title! : body), 400);
        topic.MetaDescription = EntityMigratorBase.DefaultText(context, localized, "meta_description")?.Trim();
        topic.MetaKeywords = EntityMigratorBase.DefaultText(context, localized, "meta_keyword")?.Trim();
        topic.LimitedToStores = settings.LimitToTargetStore;
        if (inserted)
        {
            await _topicService.InsertTopicAsync(topic);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Information, row.SourceKey, nameof(Topic),
                topic.Id, context.Run.Id, createdByPlugin, defaultSlug ?? string.Empty, 0, null, string.Empty);
        }
        else await _topicService.UpdateTopicAsync(topic);

        await SaveLocalizedAsync(context, topic, x => x.Title, localized, "title",
            text => CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(text), 400));
        await SaveLocalizedAsync(context, topic, x => x.Body, localized, "description",
            text => EntityMigratorBase.Body(context, text));
        await SaveLocalizedMetaTitlesAsync(context, topic, localized);
        await SaveLocalizedAsync(context, topic, x => x.MetaDescription, localized, "meta_description",
            text => text.Trim());
        await SaveLocalizedAsync(context, topic, x => x.MetaKeywords, localized, "meta_keyword",
            text => text.Trim());

        var needsSlug = inserted || settings.OverwriteAdminEditableFields ||
            string.IsNullOrEmpty(await _services.UrlRecordService.GetActiveSlugAsync(topic.Id,
                nameof(Topic), 0));
        if (needsSlug)
            await _services.SlugHelper.EnsureSlugAsync(topic, slug, title);

        await SaveStoreMappingAsync(context, topic);
        if (!status)
            await LogAsync(context, MigrationLogLevel.Info,
                $"Updated information topic '{title}' while preserving editable fields.",
                null, OpenCartEntityType.Information, row.SourceKey, topic.Id);
        var bottom = OpenCartJson.Bool(json, "bottom", false);
        var marker = new JsonObject
            {["bottom"] = bottom, ["sort_order"] = OpenCartJson.Int(json, "sort_order").GetValueOrDefault(),
             ["system_name"] = topic.SystemName, ["title"] = title};
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Information, row.SourceKey, nameof(Topic),
            topic.Id, context.Run.Id, createdByPlugin, defaultSlug ?? string.Empty, 0, null, hash,
            OpenCartJson.ToCompactJson(marker));
        return inserted ? LoadResult.Inserted(topic.Id) : LoadResult.Updated(topic.Id);
    }

    protected async Task SaveLocalizedMetaTitlesAsync(MigrationContext context, Topic topic, JsonElement? descriptions)
    {
        if (descriptions is not { ValueKind: JsonValueKind.Object }) return;
        foreach (var (ocId, nopId) in context.GetLocalizedLanguages())
        {
            if (!OpenCartJson.TryGet(descriptions.Value, ocId.ToString(), out var description)) continue;
            var meta = EntityMigratorBase.Decode(OpenCartJson.Str(description, "meta_title"));
            if (string.IsNullOrWhiteSpace(meta))
                meta = EntityMigratorBase.Decode(OpenCartJson.Str(description, "title"));
            if (string.IsNullOrWhiteSpace(meta)) continue;
            await _services.LocalizedEntityService.SaveLocalizedValueAsync(topic, x => x.MetaTitle,
                CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(meta), 400), nopId);
        }
    }

    protected static string? GetDefaultKeyword(MigrationContext context, JsonElement json)
    {
        var seo = OpenCartJson.Get(json, "seo");
        if (seo is null) return null;
        var defaultLanguage = context.DefaultSourceLanguageId.ToString();
        var defaultKeyword = EntityMigratorBase.Decode(OpenCartJson.Str(seo.Value, defaultLanguage))?.Trim().Trim('/');
        if (!string.IsNullOrEmpty(defaultKeyword)) return defaultKeyword;
        return OpenCartJson.Props(seo.Value)
            .Select(property => EntityMigratorBase.Decode(property.Item2.ValueKind == JsonValueKind.String ? property.Item2.GetString() : property.Item2.GetRawText())?.Trim().Trim('/'))
            .FirstOrDefault(value => !string.IsNullOrEmpty(value));
    }
}

using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Seo;
using Nop.Services.Attributes;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Seo;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Loads OpenCart attribute groups, attributes, filter groups and filters as product specification
/// attribute groups, attributes and options. With
/// <see cref="OpenCartMigrationSettings.TranslateAttributes"/> enabled, every group, attribute and option keeps one translation per store language.
/// </summary>
public class AttributeMigrator : EntityMigratorBase
{
    #region Fields

    protected readonly ISpecificationAttributeService _specificationAttributeService;

    #endregion

    #region Constructor

    /// <summary>
    /// Initialises a new instance of the <see cref="AttributeMigrator"/> class.
    /// </summary>
    /// <param name="services">Application services needed by the migration jobs.</param>
    /// <param name="specificationAttributeService">A service that handles specification attributes, options and groups.</param>
    public AttributeMigrator(MigrationServices services,
        ISpecificationAttributeService specificationAttributeService) : base(services)
    {
        _specificationAttributeService = specificationAttributeService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true when the source ships the filters tables and the settings ask for them.
    /// </summary>
    /// <param name="context">Context for a single migration run.</param>
    protected static bool ImportsFilters(MigrationContext context)
    {
        return context.Settings.ImportFilters && context.Schema.HasFilters &&
               context.Schema.HasTable(OpenCartTables.Filter) &&
               context.Schema.HasTable(OpenCartTables.FilterDescription) &&
               context.Schema.HasTable(OpenCartTables.FilterGroupDescription);
    }

    /// <summary>
    /// Builds staging rows for a list of root entities and keeps every translation in the JSON.
    /// </summary>
    /// <param name="context">Context for a single migration run.</param>
    /// <param name="page">Raw root rows of the source entity.</param>
    /// <param name="idColumn">The column holding the entity id.</param>
    /// <param name="groupColumn">The column holding the parent group id, or empty when the entity has none.</param>
    /// <param name="descriptionsSql">The query returning the entity's translation rows.</param>
    /// <param name="entityType">The staging entity type stored for the rows.</param>
    /// <param name="key">Builds the source key of an entity id.</param>
    protected async Task<IList<MigrationStaging>> BuildRowsAsync(MigrationContext context,
        IList<OpenCartRow> page, string idColumn, string groupColumn, string descriptionsSql,
        OpenCartEntityType entityType, Func<long, string> key)
    {
        var ids = page.Select(row => row.Long(idColumn)).ToList();
        var descriptions = (await ChildrenAsync(context, descriptionsSql, ids)).ToLookup(row => row.Long(idColumn));

        var rows = new List<MigrationStaging>();
        var sortOrder = context.Step.Extracted;
        foreach (var row in page)
        {
            var id = row.Long(idColumn);

            var json = OpenCartJson.Put(new JsonObject(),
                row, (idColumn, idColumn), (OpenCartColumns.SortOrder, OpenCartColumns.SortOrder), (SourceJsonKeys.LanguageId, OpenCartColumns.LanguageId));

            if (!string.IsNullOrEmpty(groupColumn))
                json[groupColumn] = row.Long(groupColumn);

            var names = new JsonObject();
            foreach (var description in descriptions[id])
                names[description.Int(OpenCartColumns.LanguageId).ToString()] = description.Str(OpenCartColumns.Name);

            json[SourceJsonKeys.DefaultText] = names;

            rows.Add(NewRow(context, entityType, key(id), null, sortOrder++, OpenCartJson.ToCompactJson(json)));
        }

        return rows;
    }

    /// <summary>
    /// Gets the name of an OpenCart entity from its default-language translation, trimmed and
    /// capped at 400 characters.
    /// </summary>
    /// <param name="context">Context for a single migration run.</param>
    /// <param name="json">The staging JSON of the entity.</param>
    /// <param name="fallback">The name to use when the entity ships no default-language translation.</param>
    protected static string GetName(MigrationContext context, JsonElement json, string fallback)
    {
        var raw = DefaultText(context, OpenCartJson.Get(json, SourceJsonKeys.DefaultText))?.Trim();

        return CommonHelper.EnsureMaximumLength(string.IsNullOrEmpty(raw) ? fallback : raw, 400);
    }

    /// <summary>
    /// Writes one translation per store language when the settings ask for translated attributes.
    /// </summary>
    /// <typeparam name="T">A localized Nop entity.</typeparam>
    /// <param name="context">Context for a single migration run.</param>
    /// <param name="entity">The target entity.</param>
    /// <param name="selector">The translated property.</param>
    /// <param name="json">The staging JSON holding the per-language texts.</param>
    protected async Task SaveNamesAsync<T>(MigrationContext context, T entity, Expression<Func<T, string>> selector, JsonElement json) where T : BaseEntity, ILocalizedEntity
    {
        if (!context.Settings.TranslateAttributes)
            return;

        await SaveLocalizedAsync(context, entity, selector, OpenCartJson.Get(json, SourceJsonKeys.LanguageNames), null,
            text => CommonHelper.EnsureMaximumLength(text.Trim(), 400));
    }

    /// <summary>
    /// Creates or updates one OpenCart attribute group as a product specification attribute group.
    /// </summary>
    /// <param name="context">Context for a single migration run.</param>
    /// <param name="row">The staging row being loaded.</param>
    /// <param name="json">The staging JSON of the attribute group.</param>
    protected async Task<LoadResult> LoadGroupAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var sourceId = OpenCartJson.Long(json, OpenCartColumns.AttributeGroupId) ?? SourceKeys.Parse(row.SourceKey).Id;
        var name = GetName(context, json, $"Specification attribute group {sourceId}");
        var displayOrder = OpenCartJson.Int(json, OpenCartColumns.SortOrder) ?? 0;
        var hash = TextHelper.GetHash(row.Json);

        var existing = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);

        SpecificationAttributeGroup target = existing?.NopEntityId > 0
            ? await _specificationAttributeService.GetSpecificationAttributeGroupByIdAsync(existing.NopEntityId)
            : null;

        if (target is not null && !ShouldUpdate(context, existing, null, hash))
            return LoadResult.Skipped(null, target.Id);

        var createdByPlugin = target is not null && existing is { CreatedByPlugin: true };

        var inserted = false;
        if (target is null)
        {
            var groups = await _specificationAttributeService.GetSpecificationAttributeGroupsAsync();

            // An unmapped group matches an existing one by name
            target = groups.FirstOrDefault(item => string.Equals(item.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));

            if (target is null)
            {
                target = new SpecificationAttributeGroup { Name = name, DisplayOrder = displayOrder };

                await _specificationAttributeService.InsertSpecificationAttributeGroupAsync(target);

                inserted = true;
            }

            createdByPlugin = inserted;
        }
        else if (createdByPlugin && (target.Name != name || target.DisplayOrder != displayOrder))
        {
            target.Name = name;
            target.DisplayOrder = displayOrder;

            await _specificationAttributeService.UpdateSpecificationAttributeGroupAsync(target);
        }

        if (createdByPlugin)
            await SaveNamesAsync(context, target, item => item.Name, json);

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.AttributeGroup, row.SourceKey,
            nameof(SpecificationAttributeGroup), target.Id, context.Run.Id, createdByPlugin,
            name, 0, null, hash);

        return inserted ? LoadResult.Inserted(target.Id) : LoadResult.Updated(target.Id);
    }

    /// <summary>
    /// Resolves the option an attribute carries its value on. It prefers the mapped option, then
    /// the option that carries the attribute's own name, then any option of the attribute.
    /// </summary>
    /// <param name="attribute">The parent attribute.</param>
    /// <param name="optionId">The mapped option id, or zero to fall back to the name.</param>
    /// <remarks>
    /// The second element reports whether the option was created by this call.
    /// </remarks>
    protected async Task<(SpecificationAttributeOption Option, bool CreatedByPlugin)> GetCarrierOptionAsync(SpecificationAttribute attribute, int optionId)
    {
        var options = await _specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(attribute.Id);

        var option = options.FirstOrDefault(item => item.Id == optionId)
                     ?? options.FirstOrDefault(item => string.Equals(item.Name?.Trim(), attribute.Name?.Trim(), StringComparison.OrdinalIgnoreCase))
                     ?? options.FirstOrDefault();

        if (option is not null)
            return (option, false);

        option = new SpecificationAttributeOption { SpecificationAttributeId = attribute.Id, Name = attribute.Name, DisplayOrder = 0 };

        await _specificationAttributeService.InsertSpecificationAttributeOptionAsync(option);

        return (option, true);
    }

    /// <summary>
    /// Creates or updates one OpenCart attribute as a product specification attribute carrying one
    /// option.
    /// </summary>
    /// <param name="context">Context for a single migration run.</param>
    /// <param name="row">The staging row being loaded.</param>
    /// <param name="json">The staging JSON of the attribute.</param>
    protected async Task<LoadResult> LoadAttributeAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var sourceId = OpenCartJson.Long(json, OpenCartColumns.AttributeId) ?? SourceKeys.Parse(row.SourceKey).Id;
        var name = GetName(context, json, $"Specification attribute {sourceId}");
        var displayOrder = OpenCartJson.Int(json, OpenCartColumns.SortOrder) ?? 0;
        var hash = TextHelper.GetHash(row.Json);

        var groupMapId = await _services.MapService.GetNopIdAsync(context.StoreId,
            SourceKeys.AttributeGroup(OpenCartJson.Long(json, OpenCartColumns.AttributeGroupId) ?? 0));
        int? groupNopId = groupMapId <= 0 ? null : groupMapId;

        var existing = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);

        SpecificationAttribute target = existing?.NopEntityId > 0
            ? await _specificationAttributeService.GetSpecificationAttributeByIdAsync(existing.NopEntityId)
            : null;

        var optionId = (CategoryMigrator.ReadExtra(existing)[SourceJsonKeys.NopId] as JsonValue)?.TryGetValue(out int nopOptionId) == true ? nopOptionId : 0;

        if (target is not null && optionId > 0 && !ShouldUpdate(context, existing, null, hash))
            return LoadResult.Skipped(null, target.Id);

        var createdByPlugin = target is not null && existing is { CreatedByPlugin: true };

        var inserted = false;
        if (target is null)
        {
            var attributes = await _specificationAttributeService.GetSpecificationAttributesByGroupIdAsync(groupNopId);

            // An unmapped attribute matches by name within its group
            target = attributes.FirstOrDefault(item => string.Equals(item.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));

            if (target is null)
            {
                target = new SpecificationAttribute { Name = name, DisplayOrder = displayOrder, SpecificationAttributeGroupId = groupNopId };

                await _specificationAttributeService.InsertSpecificationAttributeAsync(target);

                inserted = true;
            }

            createdByPlugin = inserted;
        }
        else if (createdByPlugin && (target.Name != name || target.DisplayOrder != displayOrder || target.SpecificationAttributeGroupId != groupNopId))
        {
            target.Name = name;
            target.DisplayOrder = displayOrder;
            target.SpecificationAttributeGroupId = groupNopId;

            await _specificationAttributeService.UpdateSpecificationAttributeAsync(target);
        }

        var (option, optionCreated) = await GetCarrierOptionAsync(target, optionId);

        // A reused carrier option takes over the attribute's name
        if (createdByPlugin && !optionCreated && option.Name != target.Name)
        {
            option.Name = target.Name;

            await _specificationAttributeService.UpdateSpecificationAttributeOptionAsync(option);
        }

        if (createdByPlugin)
        {
            await SaveNamesAsync(context, target, item => item.Name, json);
            await SaveNamesAsync(context, option, item => item.Name, json);
        }

        var extra = new JsonObject { [SourceJsonKeys.NopId] = option.Id };

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Attribute, row.SourceKey,
            nameof(SpecificationAttribute), target.Id, context.Run.Id, createdByPlugin,
            name, groupMapId, null, hash, extra.ToJsonString());

        return inserted ? LoadResult.Inserted(target.Id) : LoadResult.Updated(target.Id);
    }

    /// <summary>
    /// Creates or updates one OpenCart filter group as an ungrouped product specification attribute.
    /// The filters of the group become the attribute's options.
    /// </summary>
    /// <param name="context">Context for a single migration run.</param>
    /// <param name="row">The staging row being loaded.</param>
    /// <param name="json">The staging JSON of the filter group.</param>
    protected async Task<LoadResult> LoadFilterGroupAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var sourceId = OpenCartJson.Long(json, OpenCartColumns.FilterGroupId) ?? SourceKeys.Parse(row.SourceKey).Id;
        var name = GetName(context, json, $"Filter group {sourceId}");
        var displayOrder = OpenCartJson.Int(json, OpenCartColumns.SortOrder) ?? 0;
        var hash = TextHelper.GetHash(row.Json);

        var existing = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);

        SpecificationAttribute target = existing?.NopEntityId > 0
            ? await _specificationAttributeService.GetSpecificationAttributeByIdAsync(existing.NopEntityId)
            : null;

        if (target is not null && !ShouldUpdate(context, existing, null, hash))
            return LoadResult.Skipped(null, target.Id);

        var createdByPlugin = target is not null && existing is { CreatedByPlugin: true };

        var inserted = false;
        if (target is null)
        {
            var attributes = await _specificationAttributeService.GetSpecificationAttributesByGroupIdAsync();

            // An unmapped filter group matches an ungrouped attribute by name
            target = attributes.FirstOrDefault(item => string.Equals(item.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));

            if (target is null)
            {
                target = new SpecificationAttribute { Name = name, DisplayOrder = displayOrder, SpecificationAttributeGroupId = null };

                await _specificationAttributeService.InsertSpecificationAttributeAsync(target);

                inserted = true;
            }

            createdByPlugin = inserted;
        }
        else if (createdByPlugin && (target.Name != name || target.DisplayOrder != displayOrder))
        {
            target.Name = name;
            target.DisplayOrder = displayOrder;

            await _specificationAttributeService.UpdateSpecificationAttributeAsync(target);
        }

        if (createdByPlugin)
            await SaveNamesAsync(context, target, item => item.Name, json);

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.FilterGroup, row.SourceKey,
            nameof(SpecificationAttribute), target.Id, context.Run.Id, createdByPlugin,
            name, 0, null, hash);

        return inserted ? LoadResult.Inserted(target.Id) : LoadResult.Updated(target.Id);
    }

    /// <summary>
    /// Creates or updates one OpenCart filter as an option of the specification attribute its
    /// filter group maps to.
    /// </summary>
    /// <param name="context">Context for a single migration run.</param>
    /// <param name="row">The staging row being loaded.</param>
    /// <param name="json">The staging JSON of the filter.</param>
    protected async Task<LoadResult> LoadFilterAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var sourceId = OpenCartJson.Long(json, OpenCartColumns.FilterId) ?? SourceKeys.Parse(row.SourceKey).Id;
        var name = GetName(context, json, $"Filter {sourceId}");
        var displayOrder = OpenCartJson.Int(json, OpenCartColumns.SortOrder) ?? 0;
        var hash = TextHelper.GetHash(row.Json);

        var groupMapId = await _services.MapService.GetNopIdAsync(context.StoreId,
            SourceKeys.FilterGroup(OpenCartJson.Long(json, OpenCartColumns.FilterGroupId) ?? 0));

        if (groupMapId == 0)
            return LoadResult.Skipped("filter group is still missing");

        var existing = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);

        SpecificationAttributeOption target = existing?.NopEntityId > 0
            ? await _specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(existing.NopEntityId)
            : null;

        if (target is not null && !ShouldUpdate(context, existing, null, hash))
            return LoadResult.Skipped(null, target.Id);

        var createdByPlugin = target is not null && existing is { CreatedByPlugin: true };

        var inserted = false;
        if (target is null)
        {
            var options = await _specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(groupMapId);

            // OpenCart names repeat per owner, match within the parent attribute
            target = options.FirstOrDefault(item => string.Equals(item.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));

            if (target is null)
            {
                target = new SpecificationAttributeOption
                {
                    SpecificationAttributeId = groupMapId,
                    Name = name,
                    DisplayOrder = displayOrder
                };

                await _specificationAttributeService.InsertSpecificationAttributeOptionAsync(target);

                inserted = true;
            }

            createdByPlugin = inserted;
        }
        else if (createdByPlugin && (target.Name != name || target.DisplayOrder != displayOrder))
        {
            target.Name = name;
            target.DisplayOrder = displayOrder;

            await _specificationAttributeService.UpdateSpecificationAttributeOptionAsync(target);
        }

        if (createdByPlugin)
            await SaveNamesAsync(context, target, item => item.Name, json);

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Filter, row.SourceKey,
            nameof(SpecificationAttributeOption), target.Id, context.Run.Id, createdByPlugin,
            name, groupMapId, null, hash);

        return inserted ? LoadResult.Inserted(target.Id) : LoadResult.Updated(target.Id);
    }

    #endregion

    #region Properties

    /// <inheritdoc />
    public override MigrationStepType StepType => MigrationStepType.Attributes;

    #endregion

    #region Steps

    // Order matters, an attribute's group and a filter's group must exist first. Every phase
    // resumes after a crash through its own success marker.
    protected static readonly string[] _phases =
    [
        "groups",
        "attributes",
        "filter groups",
        "filters"
    ];

    /// <inheritdoc />
    public override async Task ExtractAsync(MigrationContext context)
    {
        var settings = context.Settings;
        var filters = ImportsFilters(context);

        if (!settings.ImportAttributes && !filters)
            throw new MigrationStepSkippedException(
                "Specification attributes and filters are both disabled in the plugin settings.");

        await BeginExtractAsync(context);

        if (settings.ImportAttributes)
        {
            if (!IsPhaseDone(context, _phases[0], _phases))
                await ExtractPagedAsync(context, _phases[0], OpenCartQueries.AttributeGroupPage,
                    OpenCartColumns.AttributeGroupId,
                    (page) => BuildRowsAsync(context, page, OpenCartColumns.AttributeGroupId,
                        null, OpenCartQueries.AttributeGroupDescriptions,
                        OpenCartEntityType.AttributeGroup, SourceKeys.AttributeGroup));

            if (!IsPhaseDone(context, _phases[1], _phases))
                await ExtractPagedAsync(context, _phases[1], OpenCartQueries.AttributePage,
                    OpenCartColumns.AttributeId,
                    (page) => BuildRowsAsync(context, page, OpenCartColumns.AttributeId,
                        OpenCartColumns.AttributeGroupId, OpenCartQueries.AttributeDescriptions,
                        OpenCartEntityType.Attribute, SourceKeys.Attribute));
        }

        if (filters)
        {
            if (!IsPhaseDone(context, _phases[2], _phases))
                await ExtractPagedAsync(context, _phases[2], OpenCartQueries.FilterGroupPage,
                    OpenCartColumns.FilterGroupId,
                    (page) => BuildRowsAsync(context, page, OpenCartColumns.FilterGroupId,
                        null, OpenCartQueries.FilterGroupDescriptions,
                        OpenCartEntityType.FilterGroup, SourceKeys.FilterGroup));

            if (!IsPhaseDone(context, _phases[3], _phases))
                await ExtractPagedAsync(context, _phases[3], OpenCartQueries.FilterPage,
                    OpenCartColumns.FilterId,
                    (page) => BuildRowsAsync(context, page, OpenCartColumns.FilterId,
                        OpenCartColumns.FilterGroupId, OpenCartQueries.FilterDescriptions,
                        OpenCartEntityType.Filter, SourceKeys.Filter));
        }

        await EndExtractAsync(context);
    }

    /// <inheritdoc />
    public override async Task LoadAsync(MigrationContext context)
    {
        foreach (var entityType in new[]
                 {
                     OpenCartEntityType.AttributeGroup, OpenCartEntityType.Attribute,
                     OpenCartEntityType.FilterGroup, OpenCartEntityType.Filter
                 })
            await _services.MapService.PreloadAsync(context.StoreId, entityType);

        await LoadRootsAsync(context, null, OpenCartMigrationDefaults.LoadBatchDefault, null, (row, json) =>
            row.EntityType switch
            {
                OpenCartEntityType.AttributeGroup => LoadGroupAsync(context, row, json),
                OpenCartEntityType.Attribute => LoadAttributeAsync(context, row, json),
                OpenCartEntityType.FilterGroup => LoadFilterGroupAsync(context, row, json),
                OpenCartEntityType.Filter => LoadFilterAsync(context, row, json),
                _ => Task.FromResult(LoadResult.Skipped())
            });
    }

    #endregion
}

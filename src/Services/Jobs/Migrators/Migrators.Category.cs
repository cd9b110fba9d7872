using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Menus;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Menus;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart categories (oc_category + oc_category_description + path/store/seo joins).
/// </summary>
public class CategoryMigrator : EntityMigratorBase
{
    #region Constants

    protected const string RootFlagKey = "top";
    protected const string ParentIdKey = "parent_id";
    protected const string MissingParentKey = "missingParent";
    protected const string MenuItemIdKey = "menuItemId";

    #endregion

    #region Fields

    protected readonly CatalogSettings _catalogSettings;
    protected readonly ICategoryService _categoryService;
    protected readonly ICategoryTemplateService _categoryTemplateService;
    protected readonly IMenuService _menuService;

    #endregion

    #region Ctor

    public CategoryMigrator(MigrationServices services,
        CatalogSettings catalogSettings,
        ICategoryService categoryService,
        ICategoryTemplateService categoryTemplateService,
        IMenuService menuService) : base(services)
    {
        _catalogSettings = catalogSettings;
        _categoryService = categoryService;
        _categoryTemplateService = categoryTemplateService;
        _menuService = menuService;
    }

    #endregion

    #region Extraction support

    /// <summary>
    /// Reads the parent of every category, for databases without oc_category_path.
    /// </summary>
    protected async Task<IDictionary<long, long>> ReadParentsAsync(MigrationContext context)
    {
        var rows = await context.Db.QueryAsync(OpenCartQueries.CategoryParents, Parameters(context, null), context.CancellationToken);

        return rows.GroupBy(row => row.Long("category_id"))
            .ToDictionary(group => group.Key, group => group.First().Long("parent_id"));
    }

    /// <summary>Builds the breadcrumb from root to the category by walking the parent map upwards.</summary>
    protected static List<long> BuildPath(long categoryId, IDictionary<long, long> parents)
    {
        var path = new List<long>();
        var visited = new HashSet<long>();
        var current = categoryId;

        while (current > 0 && visited.Add(current))
        {
            path.Insert(0, current);
            current = parents.TryGetValue(current, out var parent) ? parent : 0;
        }

        return path;
    }

    /// <summary>Converts ids to a JSON array node.</summary>
    protected static JsonArray ToJsonArray(IEnumerable<long> ids) =>
        new(ids.Select(id => (JsonNode?)JsonValue.Create(id)).ToArray());

    /// <summary>Reads a page and turns each OpenCart row into one staging row of the normalized category shape.</summary>
    protected async Task<IList<MigrationStaging>> BuildRowsAsync(MigrationContext context,
        IList<OpenCartRow> page,
        IDictionary<long, long>? parents)
    {
        var schema = context.Schema;
        var ids = page.Select(row => row.Long("category_id")).ToList();

        var descriptions = (await ChildrenAsync(context, OpenCartQueries.CategoryDescriptions(schema), ids))
            .ToLookup(row => row.Long("category_id"));

        var paths = parents == null
            ? (await ChildrenAsync(context, OpenCartQueries.CategoryPaths, ids)).ToLookup(row => row.Long("category_id"))
            : new List<OpenCartRow>().ToLookup(row => row.Long("category_id"));

        var stores = !schema.HasTable("category_to_store")
            ? new List<OpenCartRow>().ToLookup(row => row.Long("category_id"))
            : (await ChildrenAsync(context, OpenCartQueries.CategoryStores, ids)).ToLookup(row => row.Long("category_id"));

        var keywords = await ReadKeywordsAsync(context, "category_id", ids);

        var rows = new List<MigrationStaging>();
        var sequence = context.Step.Extracted;

        foreach (var row in page)
        {
            var oldId = row.Long("category_id");
            var oldParentId = row.Long("parent_id");

            var json = new JsonObject().Put(row,
                ("category_id", "category_id"), ("parent_id", "parent_id"), ("image", "image"), ("top", "top"),
                ("sort_order", "sort_order"), ("status", "status"), ("date_added", "date_added"), ("date_modified", "date_modified"),
                ("column", "column"));

            var path = parents == null
                ? paths[oldId].OrderBy(item => item.Int("level")).Select(item => item.Long("path_id")).Where(pathId => pathId > 0).ToList()
                : BuildPath(oldId, parents);

            if (path.Count == 0 || path[^1] != oldId)
            {
                path = oldParentId > 0 ? new List<long> { oldParentId, oldId } : new List<long> { oldId };
            }

            json["path"] = ToJsonArray(path);
            json["stores"] = ToJsonArray(stores[oldId].Select(item => item.Long("store_id")).Distinct());

            var lang = new JsonObject();

            foreach (var description in descriptions[oldId])
            {
                lang[description.Int("language_id").ToString()] = new JsonObject().Put(description,
                    ("name", "name"), ("description", "description"), ("meta_title", "meta_title"),
                    ("meta_description", "meta_description"), ("meta_keyword", "meta_keyword"));
            }

            json["lang"] = lang;
            json["keywords"] = KeywordsNode(keywords, oldId);

            rows.Add(NewRow(context, OpenCartEntityType.Category, SourceKeys.Category(oldId), null, sequence++, OpenCartJson.ToCompactJson(json)));
        }

        return rows;
    }

    #endregion

    #region Loading support

    /// <summary>The last path segment of the keyword stored for the default language, or of the first non-empty one.</summary>
    public static string? GetKeyword(MigrationContext context, JsonElement json)
    {
        var value = OpenCartJson.Str(json, $"keywords/{context.DefaultSourceLanguageId}");

        if (string.IsNullOrWhiteSpace(value))
        {
            value = OpenCartJson.Props(json, "keywords").Select(property => OpenCartJson.Str(property.Item2, string.Empty)).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
        }

        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return Decode(value).Trim().Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault() is { Length: > 0 } slug ? slug : null;
    }

    /// <summary>Reads a map's extra JSON as an object, tolerating absence and corruption.</summary>
    public static JsonObject ReadExtra(MigrationMap? map)
    {
        if (string.IsNullOrWhiteSpace(map?.ExtraJson))
        {
            return new JsonObject();
        }

        try
        {
            return JsonNode.Parse(map.ExtraJson) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    /// <summary>
    /// Downloads the OpenCart image into a picture when the picture is missing or its source path changed.
    /// The picture is recorded as its own map row holding the source path.
    /// </summary>
    protected async Task SaveImageAsync(MigrationContext context, Category category, long categoryId, string path)
    {
        var imageKey = SourceKeys.CategoryImage(categoryId);
        var imageMap = await _services.MapService.GetAsync(context.StoreId, imageKey);
        var picture = imageMap == null ? null : await _services.PictureService.GetPictureByIdAsync(imageMap.NopEntityId);

        if (picture == null || !string.Equals(imageMap!.ExtraJson, path, StringComparison.Ordinal))
        {
            var (data, mimeType, error) = (await DownloadImagesAsync(context, [path])).TryGetValue(path, out var file) ? file : (null, null, "missing");

            if (data == null)
            {
                await WarnAsync(context, $"Image {path} for category {category.Name} could not be downloaded: {error}", OpenCartEntityType.CategoryImage, imageKey, category.Id);
                return;
            }

            var alt = HtmlHelper.SingleLine(category.Name);

            picture = picture == null
                ? await InsertPictureAsync(data, mimeType, category.Name, category.Name)
                : await UpdatePictureAsync(picture.Id, data, mimeType, category.Name, alt);

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.CategoryImage, imageKey,
                nameof(Picture), picture.Id, context.Run.Id, true, null, category.Id, extraJson: path);
        }

        if (picture != null && category.PictureId != picture.Id)
        {
            category.PictureId = picture.Id;
            await _categoryService.UpdateCategoryAsync(category);
        }
    }

    /// <summary>
    /// Creates or updates the category of one staging row, with its parent, slug, store mapping, localized texts and picture.
    /// </summary>
    protected async Task<LoadResult> LoadCategoryAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var settings = context.Settings;
        var oldId = OpenCartJson.Long(json, "category_id") ?? SourceKeys.Parse(row.SourceKey).Item2;
        var lang = OpenCartJson.Get(json, "lang");
        var name = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(DefaultText(context, lang, "name")) ?? $"Category {oldId}", 400);
        var slug = GetKeyword(context, json);
        var sourceUpdatedOn = OpenCartJson.OcDate(json, "date_modified", context.TimeZone);
        var hash = TextHelper.GetHash(row.Json);

        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var category = map == null ? null : await _categoryService.GetCategoryByIdAsync(map.NopEntityId);

        if (category?.Deleted ?? false)
        {
            category = null;
        }

        if (category != null && !ShouldUpdate(context, map, sourceUpdatedOn, hash))
        {
            var image = OpenCartJson.Str(json, "image")?.Trim();

            if (map!.CreatedByPlugin && await IsImageMissingAsync(context, SourceKeys.CategoryImage(oldId), image))
            {
                await SaveImageAsync(context, category, oldId, image);
            }

            return LoadResult.Skipped(null, category.Id);
        }

        var resumed = category != null && string.IsNullOrEmpty(map!.ContentHash);

        if (resumed)
        {
            await LogAsync(context, MigrationLogLevel.Info, "Category \"" + name + "\" was left incomplete by an earlier run; it is completed now.",
                null, OpenCartEntityType.Category, row.SourceKey, category!.Id);
        }

        var createdByPlugin = map?.CreatedByPlugin ?? true;

        if (category == null && settings.MatchExistingCategoriesBySlug && !string.IsNullOrWhiteSpace(slug))
        {
            var urlRecord = await _services.UrlRecordService.GetBySlugAsync(slug.ToLowerInvariant());

            if (urlRecord != null && urlRecord.EntityName == nameof(Category))
            {
                category = await _categoryService.GetCategoryByIdAsync(urlRecord.EntityId);

                if (category?.Deleted ?? false)
                {
                    category = null;
                }

                var existingMap = category == null ? null : await _services.MapService.GetByNopIdAsync(context.StoreId, OpenCartEntityType.Category, category.Id, null);

                if (existingMap != null && !string.Equals(existingMap.SourceKey, row.SourceKey, StringComparison.Ordinal))
                {
                    category = null;
                }

                if (category != null)
                {
                    createdByPlugin = false;

                    await LogAsync(context, MigrationLogLevel.Info, $"Category \"{name}\" was matched to the existing category \"{category.Name}\" by the slug {slug}",
                        null, OpenCartEntityType.Category, row.SourceKey, category.Id);
                }
            }
        }

        var isNew = category == null;

        if (isNew)
        {
            createdByPlugin = true;
        }

        var now = DateTime.UtcNow;

        if (category == null)
        {
            category = new Category
            {
                CategoryTemplateId = await context.GetOrAddAsync("CategoryMigrator.CategoryTemplateId",
                    async () => (await _categoryTemplateService.GetAllCategoryTemplatesAsync()).FirstOrDefault()?.Id ?? 0),
                PageSize = _catalogSettings.DefaultCategoryPageSize > 0 ? _catalogSettings.DefaultCategoryPageSize : 6,
                AllowCustomersToSelectPageSize = true,
                PageSizeOptions = string.IsNullOrEmpty(_catalogSettings.DefaultCategoryPageSizeOptions) ? "6, 3, 9" : _catalogSettings.DefaultCategoryPageSizeOptions,
                ShowOnHomepage = false,
                PriceRangeFiltering = false,
                CreatedOnUtc = OpenCartJson.OcDate(json, "date_added", context.TimeZone).GetValueOrDefault(now)
            };
        }

        var ocParentId = OpenCartJson.Long(json, ParentIdKey).GetValueOrDefault();
        var parentMissing = false;
        var overwrite = isNew | resumed || settings.OverwriteAdminEditableFields && settings.OverwriteExisting;

        if (overwrite)
        {
            var parentId = Math.Max(0, settings.CategoriesParentCategoryId);

            if (ocParentId > 0)
            {
                var mappedParentId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Category(ocParentId));

                if (mappedParentId > 0 && mappedParentId != category.Id && (isNew || !await IsDescendantAsync(category.Id, mappedParentId)))
                {
                    parentId = mappedParentId;
                }
                else
                {
                    parentMissing = true;

                    if (!isNew && mappedParentId > 0)
                    {
                        parentId = category.ParentCategoryId;
                    }
                }
            }

            category.ParentCategoryId = parentId;
            category.DisplayOrder = OpenCartJson.Int(json, "sort_order").GetValueOrDefault();
            category.Published = OpenCartJson.Bool(json, "status", true);
        }

        if (isNew | createdByPlugin)
        {
            category.Name = name;
            category.Description = Body(context, DefaultText(context, lang, "description"));
            category.MetaTitle = CommonHelper.EnsureMaximumLength(DefaultText(context, lang, "meta_title") ?? name, 400);
            category.MetaDescription = DefaultText(context, lang, "meta_description");
            category.MetaKeywords = CommonHelper.EnsureMaximumLength(DefaultText(context, lang, "meta_keyword"), 400);
            category.LimitedToStores = settings.LimitToTargetStore;
        }

        category.UpdatedOnUtc = sourceUpdatedOn.GetValueOrDefault(now);

        if (isNew)
        {
            await _categoryService.InsertCategoryAsync(category);

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Category, row.SourceKey, nameof(Category), category.Id,
                context.Run.Id, createdByPlugin, slug ?? string.Empty, 0, null, string.Empty);
        }
        else
        {
            await _categoryService.UpdateCategoryAsync(category);
        }

        if (overwrite || string.IsNullOrEmpty(await _services.UrlRecordService.GetActiveSlugAsync(category.Id, nameof(Category), 0)))
        {
            await _services.SlugHelper.EnsureSlugAsync(category, slug, category.Name, 0);
        }

        await SaveStoreMappingAsync(context, category);

        if (isNew | createdByPlugin)
        {
            await SaveLocalizedAsync(context, category, entity => entity.Name, lang, "name", text => CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(text), 400));
            await SaveLocalizedAsync(context, category, entity => entity.Description, lang, "description", text => Body(context, text));
            await SaveLocalizedAsync(context, category, entity => entity.MetaTitle, lang, "meta_title", text => CommonHelper.EnsureMaximumLength(text, 400));
            await SaveLocalizedAsync(context, category, entity => entity.MetaDescription, lang, "meta_description", null);
            await SaveLocalizedAsync(context, category, entity => entity.MetaKeywords, lang, "meta_keyword", text => CommonHelper.EnsureMaximumLength(text, 400));
        }

        var imagePath = OpenCartJson.Str(json, "image")?.Trim();

        if (settings.DownloadImages && (isNew | createdByPlugin) && !string.IsNullOrEmpty(imagePath) && !OpenCartFileDownloader.IsNoImage(imagePath))
        {
            await SaveImageAsync(context, category, oldId, imagePath);
        }

        var extra = ReadExtra(map);
        extra[RootFlagKey] = OpenCartJson.Bool(json, RootFlagKey, false);
        extra["column"] = OpenCartJson.Int(json, "column").GetValueOrDefault();
        extra["stores"] = string.Join(",", OpenCartJson.Ids(json, "stores"));
        extra[ParentIdKey] = ocParentId;

        if (parentMissing)
        {
            extra[MissingParentKey] = true;
        }
        else if (overwrite)
        {
            extra.Remove(MissingParentKey);
        }

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Category, row.SourceKey, nameof(Category), category.Id,
            context.Run.Id, createdByPlugin, slug ?? string.Empty, 0, sourceUpdatedOn, hash, extra.ToJsonString());

        return isNew | resumed ? LoadResult.Inserted(category.Id) : LoadResult.Updated(category.Id);
    }

    /// <summary>The OpenCart parent id remembered in a map's extra data, or 0.</summary>
    protected static long GetParentId(JsonObject extra) =>
        extra[ParentIdKey] is JsonValue value && value.TryGetValue<long>(out var parentId) ? parentId : 0;

    /// <summary>True when the parent chain of <paramref name="ancestorCandidateId"/> reaches <paramref name="categoryId"/>.</summary>
    protected async Task<bool> IsDescendantAsync(int categoryId, int ancestorCandidateId)
    {
        var visited = new HashSet<int>();
        var current = ancestorCandidateId;

        while (current > 0 && visited.Add(current))
        {
            if (current == categoryId)
            {
                return true;
            }

            current = (await _categoryService.GetCategoryByIdAsync(current))?.ParentCategoryId ?? 0;
        }

        return false;
    }

    /// <summary>
    /// Re-parents migrated categories once every category has a mapping. Categories whose parent could not be resolved while loading
    /// are flagged in the extra data, which also remembers the old parent id.
    /// </summary>
    protected async Task FixParentsAsync(MigrationContext context, IList<MigrationMap> maps)
    {
        var moved = 0;

        foreach (var map in maps.Where(item => item.ExtraJson?.Contains(MissingParentKey, StringComparison.Ordinal) ?? false).ToList())
        {
            await CheckRequestsAsync(context);

            var extra = ReadExtra(map);
            var ocParentId = GetParentId(extra);

            if (await _categoryService.GetCategoryByIdAsync(map.NopEntityId) is not { Deleted: false } category)
            {
                continue;
            }

            var parentId = ocParentId > 0 ? await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Category(ocParentId)) : 0;

            if (parentId > 0 && !await IsDescendantAsync(category.Id, parentId))
            {
                if (category.ParentCategoryId != parentId)
                {
                    category.ParentCategoryId = parentId;
                    await _categoryService.UpdateCategoryAsync(category);
                    moved++;
                }
            }
            else
            {
                if (parentId <= 0)
                {
                    await WarnAsync(context, $"Parent category {ocParentId} of category {category.Name} could not be resolved.", OpenCartEntityType.Category, map.SourceKey, category.Id);
                    continue;
                }

                await WarnAsync(context, $"Parent category {ocParentId} of category {category.Name} refers back to it; it stays a root category.", OpenCartEntityType.Category, map.SourceKey, category.Id);
            }

            extra.Remove(MissingParentKey);

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Category, map.SourceKey, nameof(Category), map.NopEntityId,
                map.RunId, map.CreatedByPlugin, extraJson: extra.ToJsonString());
        }

        if (moved > 0)
        {
            await LogAsync(context, MigrationLogLevel.Info, $"{moved} categories were moved under their parent.");
        }
    }

    /// <summary>
    /// Publishes the imported top-level categories on the selected storefront menu, or reports that no menu is used to display them.
    /// </summary>
    protected async Task SaveTopCategoriesAsync(MigrationContext context, IList<MigrationMap> maps)
    {
        var topCategories = new List<(MigrationMap Map, Category Category)>();
        var otherRootCategories = 0;

        foreach (var map in maps.Where(item => item.ExtraJson?.Contains(RootFlagKey, StringComparison.Ordinal) ?? false))
        {
            if (GetParentId(ReadExtra(map)) > 0)
            {
                continue;
            }

            if (await _categoryService.GetCategoryByIdAsync(map.NopEntityId) is not { Deleted: false } category)
            {
                continue;
            }

            if (ReadExtra(map)[RootFlagKey] is JsonValue flag && flag.TryGetValue<bool>(out var isTop) && isTop)
            {
                topCategories.Add((map, category));
            }
            else if (category.Published)
            {
                otherRootCategories++;
            }
        }

        if (topCategories.Count == 0)
        {
            return;
        }

        topCategories = topCategories.OrderBy(item => item.Category.DisplayOrder).ThenBy(item => item.Category.Name).ToList();

        var names = string.Join(", ", topCategories.Select(item => item.Category.Name));

        if (!context.Settings.TopCategoriesToMainMenu)
        {
            await LogAsync(context, MigrationLogLevel.Info, $"Imported top-level categories were not added to a menu: {names}.");
            return;
        }

        var menus = (await _menuService.GetAllMenusAsync(MenuType.Main, context.StoreId, true)).Where(item => !item.Deleted).ToList();
        var menu = menus.FirstOrDefault(item => item.Published);

        if (menu?.DisplayAllCategories ?? false)
        {
            await LogAsync(context, MigrationLogLevel.Info, $"The \"{menu.Name}\" menu already displays all categories; the imported top-level categories are included automatically.");
            return;
        }

        var allCategoriesMenu = menus.FirstOrDefault(item => item.DisplayAllCategories);

        if (allCategoriesMenu != null && otherRootCategories == 0 && topCategories.All(item => item.Category.ParentCategoryId == 0))
        {
            var genericAttributeService = _services.GenericAttributeService;

            if (string.IsNullOrEmpty(await genericAttributeService.GetAttributeAsync<string>(allCategoriesMenu, OpenCartMigrationDefaults.PublishedMenuAttribute)))
            {
                await genericAttributeService.SaveAttributeAsync(allCategoriesMenu, OpenCartMigrationDefaults.PublishedMenuAttribute, allCategoriesMenu.DisplayOrder);
            }

            allCategoriesMenu.Published = true;

            if (menu != null && menus.IndexOf(allCategoriesMenu) > menus.IndexOf(menu))
            {
                allCategoriesMenu.DisplayOrder = menu.DisplayOrder - 1;
            }

            await _menuService.UpdateMenuAsync(allCategoriesMenu);

            await LogAsync(context, MigrationLogLevel.Info, $"The \"{allCategoriesMenu.Name}\" menu is published so it displays all categories, including the imported top-level categories: {names}." +
                (menu == null ? string.Empty : $" The published \"{menu.Name}\" menu is left unchanged."));
            return;
        }

        if (menu == null)
        {
            await WarnAsync(context, $"No published category menu was found; imported top-level categories were not added to a menu: {names}.");
            return;
        }

        var items = (await _menuService.GetAllMenuItemsAsync(menu.Id, showHidden: true)).ToList();
        var missing = topCategories.Where(item => !items.Any(menuItem => menuItem.MenuItemType == MenuItemType.Category && menuItem.EntityId == item.Category.Id)).ToList();
        var displayOrder = (items.Where(item => item.ParentId == 0).Select(item => item.DisplayOrder).DefaultIfEmpty(0).Min()) - missing.Count;
        var added = 0;

        foreach (var (map, category) in missing)
        {
            var menuItem = new MenuItem
            {
                MenuId = menu.Id,
                ParentId = 0,
                MenuItemType = MenuItemType.Category,
                EntityId = category.Id,
                Title = category.Name,
                Template = MenuItemTemplate.Simple,
                Published = true,
                DisplayOrder = displayOrder++,
                SubjectToAcl = false,
                LimitedToStores = false
            };

            await _menuService.InsertMenuItemAsync(menuItem);
            added++;

            var currentMap = await _services.MapService.GetAsync(context.StoreId, map.SourceKey) ?? map;
            var extra = ReadExtra(currentMap);
            extra[MenuItemIdKey] = menuItem.Id;

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Category, currentMap.SourceKey, nameof(Category), currentMap.NopEntityId,
                currentMap.RunId, currentMap.CreatedByPlugin, extraJson: extra.ToJsonString());
        }

        if (added > 0)
        {
            await LogAsync(context, MigrationLogLevel.Info, $"{added} imported top-level categories were added to the menu {menu.Name}");
        }
    }

    #endregion

    #region IEntityMigrator members

    /// <inheritdoc />
    public override MigrationStepType StepType => MigrationStepType.Categories;

    /// <inheritdoc />
    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);

        IDictionary<long, long>? parents = context.Schema.HasCategoryPath ? null : await ReadParentsAsync(context);

        await ExtractPagedAsync(context, "category", OpenCartQueries.CategoryPage(context.Schema, context.StoreFilter), "category_id",
            page => BuildRowsAsync(context, page, parents));

        await EndExtractAsync(context);
    }

    /// <inheritdoc />
    public override async Task LoadAsync(MigrationContext context)
    {
        await _services.MapService.PreloadAsync(context.StoreId, OpenCartEntityType.Category);

        await LoadRootsAsync(context, [OpenCartEntityType.Category], OpenCartMigrationDefaults.LoadBatchDefault, null, (row, json) => LoadCategoryAsync(context, row, json));
    }

    /// <inheritdoc />
    public override async Task PostLoadAsync(MigrationContext context)
    {
        var maps = await _services.MapService.GetByTypeAsync(context.StoreId, OpenCartEntityType.Category);

        await FixParentsAsync(context, maps);
        await SaveTopCategoriesAsync(context, maps);
    }

    #endregion
}

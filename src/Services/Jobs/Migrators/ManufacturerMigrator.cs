using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart manufacturers and their brand images.
/// </summary>
public class ManufacturerMigrator : EntityMigratorBase
{
    #region Fields

    protected const string ColManufacturerId = "manufacturer_id";
    protected const string JsonKeywords = "keywords";
    protected const string LoadedToTable = nameof(Manufacturer);

    protected readonly CatalogSettings _catalogSettings;
    protected readonly IManufacturerService _manufacturerService;
    protected readonly IManufacturerTemplateService _manufacturerTemplateService;

    #endregion

    #region Ctor

    public ManufacturerMigrator(MigrationServices services,
        CatalogSettings catalogSettings,
        IManufacturerService manufacturerService,
        IManufacturerTemplateService manufacturerTemplateService)
        : base(services)
    {
        _catalogSettings = catalogSettings;
        _manufacturerService = manufacturerService;
        _manufacturerTemplateService = manufacturerTemplateService;
    }

    #endregion

    #region Utilities

    protected async Task<IList<MigrationStaging>> BuildRowsAsync(MigrationContext context, IList<OpenCartRow> page)
    {
        var ids = page.Select(row => row.Long(ColManufacturerId)).ToList();

        IList<OpenCartRow> stores = context.Schema.HasManufacturerToStore
            ? await ChildrenAsync(context, OpenCartQueries.ManufacturerStores, ids)
            : new List<OpenCartRow>();
        var storesByManufacturer = stores.ToLookup(row => row.Long("manufacturer_id"));

        var keywords = await ReadKeywordsAsync(context, ColManufacturerId, ids);

        var rows = new List<MigrationStaging>();
        var idOrder = context.Step.Extracted;
        foreach (var row in page)
        {
            var id = row.Long(ColManufacturerId);

            var obj = OpenCartJson.Put(new JsonObject(), row,
                (ColManufacturerId, ColManufacturerId),
                ("name", "name"),
                ("image", "image"),
                ("sort_order", "sort_order"));
            obj["stores"] = new JsonArray([.. storesByManufacturer[id].Select(item => (JsonNode?)JsonValue.Create(item.Long("store_id")))]);
            obj[JsonKeywords] = KeywordsNode(keywords, id);

            rows.Add(NewRow(context, OpenCartEntityType.Manufacturer, SourceKeys.Manufacturer(id), null, idOrder++, OpenCartJson.ToCompactJson(obj)));
        }

        return rows;
    }

    /// <summary>
    /// Re-downloads the brand image when the source path is new or changed, replacing any
    /// existing picture, then points the manufacturer at it.
    /// </summary>
    protected async Task SaveImageAsync(MigrationContext context, Manufacturer manufacturer, long manufacturerId, string? path)
    {
        var imageKey = SourceKeys.ManufacturerImage(manufacturerId);

        var imageMap = await _services.MapService.GetAsync(context.StoreId, imageKey);
        var picture = imageMap is null ? null : await _services.PictureService.GetPictureByIdAsync(imageMap.NopEntityId);

        if (picture is null || imageMap!.ExtraJson != path)
        {
            (byte[] Data, string MimeType, string Error) image = (await DownloadImagesAsync(context, [path])).TryGetValue(path!, out var downloaded) ? downloaded : (null, null, "not downloaded");
            if (image.Data is null)
            {
                await WarnAsync(context, $"Manufacturer image '{path}' of '{manufacturer.Name}' not imported: {image.Error}",
                    OpenCartEntityType.ManufacturerImage, imageKey, manufacturer.Id);
            }
            else
            {
                var altAttribute = HtmlHelper.SingleLine(manufacturer.Name);
                picture = picture is null
                    ? await InsertPictureAsync(image.Data!, image.MimeType!, manufacturer.Name!, manufacturer.Name)
                    : await UpdatePictureAsync(picture.Id, image.Data!, image.MimeType!, manufacturer.Name!, altAttribute);

                await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.ManufacturerImage, imageKey, nameof(Nop.Core.Domain.Media.Picture),
                    picture.Id, context.Run.Id, createdByPlugin: true, parentNopEntityId: manufacturer.Id, extraJson: path);
            }
        }

        if (picture is not null && manufacturer.PictureId != picture.Id)
        {
            manufacturer.PictureId = picture.Id;
            await _manufacturerService.UpdateManufacturerAsync(manufacturer);
        }
    }

    protected async Task<Manufacturer?> FindByNameAsync(string name)
    {
        var manufacturers = await _manufacturerService.GetAllManufacturersAsync(name, 0, 0, int.MaxValue, true);
        return manufacturers.FirstOrDefault(item => !item.Deleted && string.Equals(HtmlHelper.SingleLine(item.Name), name.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    #endregion

    #region Methods

    protected async Task<LoadResult> LoadManufacturerAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var settings = context.Settings;

        var manufacturerId = OpenCartJson.Long(json, ColManufacturerId) ?? SourceKeys.Parse(row.SourceKey).Id;
        var name = HtmlHelper.SingleLine(Decode(OpenCartJson.Str(json, "name")));
        if (string.IsNullOrEmpty(name)) name = $"Manufacturer #{manufacturerId}";
        name = CommonHelper.EnsureMaximumLength(name, 400);

        var keyword = CategoryMigrator.GetKeyword(context, json);
        var hash = TextHelper.GetHash(row.Json);

        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var manufacturer = map is null ? null : await _manufacturerService.GetManufacturerByIdAsync(map.NopEntityId);
        if (manufacturer?.Deleted ?? false) manufacturer = null;

        if (manufacturer is not null && !ShouldUpdate(context, map, null, hash))
        {
            var skippedImage = OpenCartJson.Str(json, "image")?.Trim();
            if (map!.CreatedByPlugin && await IsImageMissingAsync(context, SourceKeys.ManufacturerImage(manufacturerId), skippedImage))
                await SaveImageAsync(context, manufacturer, manufacturerId, skippedImage);

            return LoadResult.Skipped(null, manufacturer.Id);
        }

        var completing = manufacturer is not null && string.IsNullOrEmpty(map!.ContentHash);
        if (completing)
            await LogAsync(context, MigrationLogLevel.Info, $"Loaded manufacturer '{name}' interrupted on a previous run; completing it now.",
                null, OpenCartEntityType.Manufacturer, row.SourceKey, manufacturer!.Id);

        var createdByPlugin = map?.CreatedByPlugin ?? true;

        // No map yet: by a previous run that saved the manufacturer but died before writing the
        // map, or by the merchant as their own.
        if (manufacturer is null && map is null)
        {
            manufacturer = await FindByNameAsync(name);
            if (manufacturer is not null)
            {
                createdByPlugin = false;
                await LogAsync(context, MigrationLogLevel.Info,
                    $"Found manufacturer '{name}' by name (no map): linked to existing {manufacturer.Name}",
                    null, OpenCartEntityType.Manufacturer, row.SourceKey, manufacturer.Id);
            }
        }

        var isNew = manufacturer is null;
        if (isNew) createdByPlugin = true;

        var now = DateTime.UtcNow;

        if (manufacturer is null)
        {
            manufacturer = new Manufacturer
            {
                ManufacturerTemplateId = await context.GetOrAddAsync("default-manufacturer-template", async () =>
                    (await _manufacturerTemplateService.GetAllManufacturerTemplatesAsync()).FirstOrDefault()?.Id ?? 0),
                PageSize = _catalogSettings.DefaultManufacturerPageSize > 0 ? _catalogSettings.DefaultManufacturerPageSize : 6,
                AllowCustomersToSelectPageSize = true,
                PageSizeOptions = string.IsNullOrEmpty(_catalogSettings.DefaultManufacturerPageSizeOptions) ? "6, 3, 9" : _catalogSettings.DefaultManufacturerPageSizeOptions,
                Published = true,
                PriceRangeFiltering = false,
                CreatedOnUtc = now
            };
        }

        var overwriteAdminFields = isNew || completing || settings.OverwriteAdminEditableFields && settings.OverwriteExisting;

        if (overwriteAdminFields)
            manufacturer.DisplayOrder = OpenCartJson.Int(json, "sort_order") ?? 0;

        if (isNew || createdByPlugin)
        {
            manufacturer.Name = name;
            manufacturer.MetaTitle = name;
            manufacturer.LimitedToStores = settings.LimitToTargetStore;
        }
        manufacturer.UpdatedOnUtc = now;

        if (isNew)
        {
            await _manufacturerService.InsertManufacturerAsync(manufacturer);

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Manufacturer, row.SourceKey, LoadedToTable,
                manufacturer.Id, context.Run.Id, createdByPlugin: createdByPlugin, keyword: keyword ?? string.Empty, contentHash: string.Empty);
        }
        else
            await _manufacturerService.UpdateManufacturerAsync(manufacturer);

        if (overwriteAdminFields || string.IsNullOrEmpty(await _services.UrlRecordService.GetActiveSlugAsync(manufacturer.Id, LoadedToTable)))
            await _services.SlugHelper.EnsureSlugAsync(manufacturer, keyword, manufacturer.Name);
        await SaveStoreMappingAsync(context, manufacturer);

        // Manufacturer logo. Only downloaded for manufacturers the plugin created
        var imagePath = OpenCartJson.Str(json, "image")?.Trim();
        if (settings.DownloadImages && (isNew || createdByPlugin) && !string.IsNullOrEmpty(imagePath) && !OpenCartFileDownloader.IsNoImage(imagePath))
            await SaveImageAsync(context, manufacturer, manufacturerId, imagePath);

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Manufacturer, row.SourceKey, LoadedToTable,
            manufacturer.Id, context.Run.Id, createdByPlugin, keyword ?? string.Empty, 0, null, hash);

        return isNew || completing ? LoadResult.Inserted(manufacturer.Id) : LoadResult.Updated(manufacturer.Id);
    }

    #endregion

    #region Properties

    public override MigrationStepType StepType => MigrationStepType.Manufacturers;

    #endregion

    #region Base class members

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);

        await ExtractPagedAsync(context, OpenCartTables.Manufacturer,
            OpenCartQueries.ManufacturerPage(context.Schema, context.StoreFilter), ColManufacturerId,
            page => BuildRowsAsync(context, page));

        await EndExtractAsync(context);
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        await _services.MapService.PreloadAsync(context.StoreId, OpenCartEntityType.Manufacturer);

        await LoadRootsAsync(context, [OpenCartEntityType.Manufacturer],
            OpenCartMigrationDefaults.LoadBatchDefault, null,
            (row, json) => LoadManufacturerAsync(context, row, json));
    }

    #endregion
}

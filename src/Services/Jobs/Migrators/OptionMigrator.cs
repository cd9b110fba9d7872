using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public class OptionMigrator : EntityMigratorBase
{
    protected readonly IProductAttributeService _productAttributeService;

    public OptionMigrator(MigrationServices services, IProductAttributeService productAttributeService) : base(services)
    {
        _productAttributeService = productAttributeService;
    }

    public override MigrationStepType StepType => MigrationStepType.Options;

    public override async Task ExtractAsync(MigrationContext context)
    {
        if (!context.Settings.ImportOptions)
            throw new MigrationStepSkippedException("Attribute import is disabled.");

        await BeginExtractAsync(context);
        await ExtractPagedAsync(
            context,
            "option",
            OpenCartQueries.OptionPage,
            "option_id",
            page => BuildRowsAsync(context, page));
        await EndExtractAsync(context);
    }

    protected static Dictionary<long, JsonObject> GetNames(IEnumerable<OpenCartRow> rows, string idColumn)
    {
        var names = new Dictionary<long, JsonObject>();
        foreach (var row in rows)
        {
            var id = row.Long(idColumn);
            if (!names.TryGetValue(id, out var json))
            {
                json = [];
                names[id] = json;
            }

            json[row.Int("language_id").ToString()] = row.Str("name");
        }

        return names;
    }

    protected async Task<IList<MigrationStaging>> BuildRowsAsync(MigrationContext context, IList<OpenCartRow> page)
    {
        var ids = page.Select(row => row.Long("option_id")).ToList();
        var names = GetNames(await ChildrenAsync(context, OpenCartQueries.OptionDescriptions, ids), "option_id");
        var values = (await ChildrenAsync(context, OpenCartQueries.OptionValues, ids))
            .ToLookup(row => row.Long("option_id"));
        var valueNames = GetNames(await ChildrenAsync(context, OpenCartQueries.OptionValueDescriptions, ids), "option_value_id");
        var rows = new List<MigrationStaging>();
        var extracted = context.Step.Extracted;

        foreach (var row in page)
        {
            var optionId = row.Long("option_id");
            var option = OpenCartJson.Put(new JsonObject(), row,
                ("id", "option_id"),
                ("sort_order", "sort_order"),
                ("type", "type"));
            option["names"] = names.TryGetValue(optionId, out var optionNames) ? optionNames : [];

            JsonArray valueJson = [];
            foreach (var valueRow in values[optionId])
            {
                var valueId = valueRow.Long("option_value_id");
                var value = OpenCartJson.Put(new JsonObject(), valueRow,
                    ("value_id", "option_value_id"),
                    ("sort_order", "sort_order"),
                    ("image", "image"));
                value["names"] = valueNames.TryGetValue(valueId, out var valueNameJson) ? valueNameJson.DeepClone() : new JsonObject();
                valueJson.Add(value);
            }

            option["values"] = valueJson;
            rows.Add(NewRow(context, OpenCartEntityType.Option, SourceKeys.Option(optionId), null, extracted++, OpenCartJson.ToCompactJson(option)));
        }

        return rows;
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        if (!context.Settings.ImportOptions)
            throw new MigrationStepSkippedException("Attribute import is disabled.");

        await _services.MapService.PreloadAsync(context.StoreId, OpenCartEntityType.Option);
        await _services.MapService.PreloadAsync(context.StoreId, OpenCartEntityType.OptionValue);
        await _services.MapService.PreloadAsync(context.StoreId, OpenCartEntityType.OptionValueImage);

        await LoadRootsAsync(context, [OpenCartEntityType.Option], OpenCartMigrationDefaults.LoadBatchDefault, null, (row, json) => LoadOptionAsync(context, row, json));
    }

    protected async Task<LoadResult> LoadOptionAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var settings = context.Settings;
        var openCartId = OpenCartJson.Long(json, "id") ?? SourceKeys.Parse(row.SourceKey).Id;
        var nameJson = OpenCartJson.Get(json, "names");
        var name = HtmlHelper.SingleLine(DefaultText(context, nameJson)) ?? $"Option {openCartId}";
        name = CommonHelper.EnsureMaximumLength(name, 400);
        var optionType = OpenCartJson.Str(json, "type")?.Trim().ToLowerInvariant() ?? "select";
        var jsonHash = TextHelper.GetHash(row.Json);
        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);

        ProductAttribute attribute = null;
        if (map?.NopEntityId > 0)
            attribute = await _productAttributeService.GetProductAttributeByIdAsync(map.NopEntityId);

        if (attribute != null && !ShouldUpdate(context, map, null, jsonHash))
            return LoadResult.Skipped(null, attribute.Id);

        var (resolvedAttribute, attributeCreated) = await GetAttributeAsync(context, map, name);
        attribute = resolvedAttribute;
        var createdByPlugin = map?.NopEntityId == attribute.Id ? map.CreatedByPlugin : attributeCreated;
        var mapExtra = new JsonObject { ["option_type"] = optionType };
        if (map is null || map.NopEntityId != attribute.Id)
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Option, row.SourceKey, nameof(ProductAttribute),
                attribute.Id, context.Run.Id, createdByPlugin, name, contentHash: string.Empty, extraJson: mapExtra.ToJsonString());

        if (createdByPlugin && attribute.Name != name && !attributeCreated)
        {
            attribute.Name = name;
            await _productAttributeService.UpdateProductAttributeAsync(attribute);
        }

        if (settings.TranslateAttributes && createdByPlugin)
            await SaveLocalizedAsync(
                context,
                attribute,
                x => x.Name,
                nameJson,
                null,
                text => CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(text), 400));

        await SaveValuesAsync(context, attribute, createdByPlugin, name, OpenCartJson.Arr(json, "values").ToList());

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Option, row.SourceKey, nameof(ProductAttribute),
            attribute.Id, context.Run.Id, createdByPlugin, name, contentHash: jsonHash, extraJson: mapExtra.ToJsonString());
        return attributeCreated ? LoadResult.Inserted(attribute.Id) : LoadResult.Updated(attribute.Id);
    }

    protected async Task<(ProductAttribute Attribute, bool Created)> GetAttributeAsync(MigrationContext context, MigrationMap map, string name)
    {
        if (map?.NopEntityId > 0)
        {
            var mapped = await _productAttributeService.GetProductAttributeByIdAsync(map.NopEntityId);
            if (mapped != null) return (mapped, false);
        }

        var byName = await context.GetOrAddAsync("options:by-name",
            () => Task.FromResult(new Dictionary<string, ProductAttribute>(StringComparer.OrdinalIgnoreCase)));
        if (byName.TryGetValue(name, out var cached)) return (cached, false);

        var existing = await _productAttributeService.GetAllProductAttributesAsync(name, 0, int.MaxValue);
        var attribute = existing.FirstOrDefault(item => string.Equals(HtmlHelper.SingleLine(item.Name), name, StringComparison.OrdinalIgnoreCase));
        var created = attribute is null;
        if (attribute is null)
        {
            attribute = new ProductAttribute { Name = name, Description = string.Empty };
            await _productAttributeService.InsertProductAttributeAsync(attribute);
        }

        byName[name] = attribute;
        return (attribute, created);
    }

    protected async Task<IDictionary<long, int>> SaveValueImagesAsync(
        MigrationContext context,
        string optionName,
        IList<JsonElement> values)
    {
        Dictionary<long, int> pictures = [];
        if (!context.Settings.DownloadImages)
            return pictures;

        var images = values
            .Select(value => (
                Id: OpenCartJson.Long(value, "value_id") ?? 0,
                Path: OpenCartJson.Str(value, "image")?.Trim(),
                Name: DefaultText(context, OpenCartJson.Get(value, "names"))))
            .Where(value => value.Id > 0 && !string.IsNullOrEmpty(value.Path) && !OpenCartFileDownloader.IsNoImage(value.Path))
            .ToList();
        if (!images.Any())
            return pictures;

        var toDownload = new List<(long Id, string Path, string Name, Picture Existing)>();
        foreach (var image in images)
        {
            var imageMap = await _services.MapService.GetAsync(context.StoreId, SourceKeys.OptionValueImage(image.Id));
            var existing = imageMap is null ? null : await _services.PictureService.GetPictureByIdAsync(imageMap.NopEntityId);
            if (existing != null && string.Equals(imageMap.ExtraJson, image.Path, StringComparison.Ordinal))
            {
                pictures[image.Id] = existing.Id;
                continue;
            }

            toDownload.Add((image.Id, image.Path, image.Name, existing));
        }

        if (!toDownload.Any())
            return pictures;

        var downloads = await DownloadImagesAsync(context, toDownload.Select(image => image.Path));
        foreach (var (id, path, name, existing) in toDownload)
        {
            var key = SourceKeys.OptionValueImage(id);
            var defaultName = CommonHelper.EnsureMaximumLength($"{optionName} - {name}".Trim(), 400);
            var (bytes, mime, result) = downloads.TryGetValue(path, out var download) ? download : (null, null, "download failed");
            if (bytes is null)
            {
                await WarnAsync(context, $"Option value image {path} for {defaultName} was not imported: {result}", OpenCartEntityType.OptionValueImage, key);
                continue;
            }

            var title = HtmlHelper.SingleLine(defaultName);
            var picture = existing is null
                ? await InsertPictureAsync(bytes, mime, defaultName, defaultName)
                : await UpdatePictureAsync(existing.Id, bytes, mime, defaultName, title);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.OptionValueImage, key, nameof(Picture),
                picture.Id, context.Run.Id, true, extraJson: path);
            pictures[id] = picture.Id;
        }

        return pictures;
    }

    protected async Task SaveValuesAsync(
        MigrationContext context,
        ProductAttribute attribute,
        bool attributeCreated,
        string optionName,
        IList<JsonElement> values)
    {
        var settings = context.Settings;
        var pictures = await SaveValueImagesAsync(context, optionName, values);

        var predefined = settings.CreatePredefinedAttributeValues
            ? (await _productAttributeService.GetPredefinedProductAttributeValuesAsync(attribute.Id)).ToList()
            : new List<PredefinedProductAttributeValue>();

        foreach (var value in values)
        {
            var valueId = OpenCartJson.Long(value, "value_id");
            if (valueId is not > 0) continue;

            var valueKey = SourceKeys.OptionValue(valueId.Value);
            var valueNameJson = OpenCartJson.Get(value, "names");
            var valueName = HtmlHelper.SingleLine(DefaultText(context, valueNameJson)) ?? $"Value {valueId}";
            valueName = CommonHelper.EnsureMaximumLength(valueName, 400);
            var valueMap = await _services.MapService.GetAsync(context.StoreId, valueKey);
            var createdByPlugin = valueMap?.CreatedByPlugin == true;
            var nopEntityId = 0;
            var valueExtra = new JsonObject
            {
                ["option_value_image"] = OpenCartJson.Str(value, "image"),
                ["option_value_image_attachment_id"] = pictures.TryGetValue(valueId.Value, out var pictureId) ? pictureId : 0
            };

            if (settings.CreatePredefinedAttributeValues)
            {
                var predefinedValue = valueMap?.NopEntityId > 0
                    ? predefined.FirstOrDefault(item => item.Id == valueMap.NopEntityId)
                    : null;
                predefinedValue ??= predefined.FirstOrDefault(item => string.Equals(HtmlHelper.SingleLine(item.Name), valueName, StringComparison.OrdinalIgnoreCase));
                if (predefinedValue is null)
                {
                    predefinedValue = new PredefinedProductAttributeValue
                    {
                        ProductAttributeId = attribute.Id,
                        Name = valueName,
                        PriceAdjustment = 0,
                        PriceAdjustmentUsePercentage = false,
                        WeightAdjustment = 0,
                        Cost = 0,
                        IsPreSelected = false,
                        DisplayOrder = OpenCartJson.Int(value, "sort_order") ?? 0
                    };
                    await _productAttributeService.InsertPredefinedProductAttributeValueAsync(predefinedValue);
                    predefined.Add(predefinedValue);
                    createdByPlugin = true;
                }
                else if ((createdByPlugin || attributeCreated) &&
                         (predefinedValue.Name != valueName || predefinedValue.DisplayOrder != (OpenCartJson.Int(value, "sort_order") ?? 0)))
                {
                    predefinedValue.Name = valueName;
                    predefinedValue.DisplayOrder = OpenCartJson.Int(value, "sort_order") ?? 0;
                    await _productAttributeService.UpdatePredefinedProductAttributeValueAsync(predefinedValue);
                }

                if (settings.TranslateAttributes && (createdByPlugin || attributeCreated))
                    await SaveLocalizedAsync(
                        context,
                        predefinedValue,
                        x => x.Name,
                        valueNameJson,
                        null,
                        text => CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(text), 400));

                nopEntityId = predefinedValue.Id;
            }

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.OptionValue, valueKey, nameof(PredefinedProductAttributeValue),
                nopEntityId,
                context.Run.Id, createdByPlugin, valueName, attribute.Id, extraJson: valueExtra.ToJsonString());
        }
    }
}

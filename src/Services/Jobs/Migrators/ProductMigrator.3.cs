using System.Data;
using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart products and their related data.
/// </summary>
public partial class ProductMigrator : EntityMigratorBase
{
    /// <summary>
    /// Gets the migration step type.
    /// </summary>
    public override MigrationStepType StepType => MigrationStepType.Products;

    /// <summary>
    /// Gets the source keys of the product images of a staging row.
    /// </summary>
    protected static IEnumerable<string> GetImageKeys(MigrationStaging row)
    {
        try
        {
            return GetImages(SourceKeys.Parse(row.SourceKey).Item2, OpenCartJson.Parse(row.Json)).Select(image => image.Item1);
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Adds related-product links from a list of product ids.
    /// </summary>
    protected async Task<int> AddRelatedProductsAsync(int productId, IList<int> relatedIds)
    {
        var existing = (await _productService.GetRelatedProductsByProductId1Async(productId, true)).ToList();
        var added = 0;

        for (var i = 0; i < relatedIds.Count; i++)
        {
            var relatedProductId = relatedIds[i];

            if (relatedProductId == productId || _productService.FindRelatedProduct(existing, productId, relatedProductId) != null)
                continue;

            var link = new RelatedProduct { ProductId1 = productId, ProductId2 = relatedProductId, DisplayOrder = i };

            await _productService.InsertRelatedProductAsync(link);

            existing.Add(link);

            added++;
        }

        return added;
    }

    /// <summary>
    /// Extracts product source rows.
    /// </summary>
    public override async Task ExtractAsync(MigrationContext context)
    {
        if (IsCurrencyBlocked(context))
            throw new MigrationStepSkippedException($"Products are disabled because default currency '{context.Source?.DefaultCurrencyCode}' is not active.");

        await BeginExtractAsync(context);

        await ExtractPagedAsync(
            context,
            "product",
            OpenCartQueries.ProductPage(context.Schema, context.StoreFilter),
            "product_id",
            page => BuildRowsAsync(context, page));

        await EndExtractAsync(context);
    }

    /// <summary>
    /// Loads products after preloading the maps of related entities.
    /// </summary>
    public override async Task LoadAsync(MigrationContext context)
    {
        if (IsCurrencyBlocked(context))
            throw new MigrationStepSkippedException($"Products are disabled because default currency '{context.Source?.DefaultCurrencyCode}' is not active.");

        foreach (var entityType in new[]
        {
            OpenCartEntityType.Category, OpenCartEntityType.Manufacturer,
            OpenCartEntityType.Option, OpenCartEntityType.Attribute, OpenCartEntityType.Filter,
            OpenCartEntityType.TaxClass, OpenCartEntityType.CustomerGroup
        })
        {
            await _services.MapService.PreloadAsync(context.StoreId, entityType);
        }

        await LoadRootsAsync(
            context,
            new[] { OpenCartEntityType.Product },
            OpenCartMigrationDefaults.LoadBatchProducts,
            batch => _services.MapService.GetManyAsync(
                context.StoreId,
                batch.Select(row => row.SourceKey).Concat(batch.SelectMany(GetImageKeys))),
            (row, json) => LoadProductAsync(context, row, json));
    }

    /// <summary>
    /// Gets a source SKU using the configured SKU source rule.
    /// </summary>
    protected static string GetSku(OpenCartMigrationSettings settings, JsonElement json)
    {
        var sku = HtmlHelper.Code(Decode(OpenCartJson.Str(json, "sku")));
        var model = HtmlHelper.Code(Decode(OpenCartJson.Str(json, "model")));

        return settings.SkuSource switch
        {
            SkuSource.Model => model,
            SkuSource.Sku => sku,
            _ => string.IsNullOrEmpty(sku) ? model : sku
        };
    }

    /// <summary>
    /// Confirms that a candidate product's existing map belongs to the same source row.
    /// </summary>
    protected virtual async Task<bool> CanMatchProductAsync(MigrationContext context, Product candidate, string sourceKey, string value)
    {
        var owner = await _services.MapService.GetByNopIdAsync(context.StoreId, OpenCartEntityType.Product, candidate.Id, NopEntityName.Product);

        if (owner == null || string.Equals(owner.SourceKey, sourceKey, StringComparison.Ordinal))
            return true;

        await WarnOnceAsync(context, $"product-match-conflict:{value}", $"{value} already belongs to nopCommerce product '{candidate.Name}'/{candidate.Id}, which is mapped to OpenCart product '{owner.SourceKey}'. The current source row '{sourceKey}' was not matched.");
        return false;
    }

    /// <summary>
    /// Matches an existing nopCommerce product by SKU or slug.
    /// </summary>
    protected async Task<Product> FindExistingProductAsync(MigrationContext context, string sourceKey, string sku, string keyword)
    {
        switch (context.Settings.MatchExistingProductsBy)
        {
            case MatchExistingProductsBy.Sku:
                if (!string.IsNullOrWhiteSpace(sku))
                {
                    var bySku = await _productService.GetProductBySkuAsync(sku);

                    if (bySku != null && !bySku.Deleted && await CanMatchProductAsync(context, bySku, sourceKey, sku))
                        return bySku;

                    var combination = await _productAttributeService.GetProductAttributeCombinationBySkuAsync(sku);

                    if (combination != null)
                    {
                        var parentBySku = await _productService.GetProductByIdAsync(combination.ProductId);

                        if (parentBySku != null && !parentBySku.Deleted && await CanMatchProductAsync(context, parentBySku, sourceKey, sku))
                            return parentBySku;
                    }
                }
                break;
            case MatchExistingProductsBy.Slug:
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    var urlRecord = await _services.UrlRecordService.GetBySlugAsync(keyword.Trim().ToLowerInvariant());
                    if (urlRecord?.EntityName == NopEntityName.Product) 
                    {
                        var bySlug = await _productService.GetProductByIdAsync(urlRecord.EntityId);

                        if (bySlug != null && !bySlug.Deleted && await CanMatchProductAsync(context, bySlug, sourceKey, keyword))
                            return bySlug;
                    }
                }
                break;
        }

        return null;
    }

    /// <summary>
    /// Determines whether publish mode accepts the source product status.
    /// </summary>
    protected static bool IsPublished(MigrationContext context, JsonElement json)
        => context.Settings.ProductPublishMode switch
        {
            ProductPublishMode.AllUnpublished => false,
            ProductPublishMode.AllPublished => true,
            _ => OpenCartJson.Bool(json, "status")
        };

    /// <summary>
    /// Determines whether a source stock-status name represents preordering.
    /// </summary>
    protected static bool IsPreorderStatus(MigrationContext context, int stockStatusId)
    {
        var name = Decode(context.Source?.StockStatuses.FirstOrDefault(status => status.Id == stockStatusId)?.Name);

        return !string.IsNullOrWhiteSpace(name)
            && (name.Contains("pre", StringComparison.OrdinalIgnoreCase)
                || name.Contains("预售", StringComparison.Ordinal)
                || name.Contains("banderole", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Converts weight using resolved source classes; warns when conversion is unavailable.
    /// </summary>
    protected async Task<decimal> ConvertWeightAsync(MigrationContext context, decimal value, int weightClassId)
    {
        var weight = await _services.WeightHelper.ToBaseWeightAsync(value, weightClassId, context.Source);

        if (!weight.Converted)
            await WarnOnceAsync(context, $"weight:class:{weightClassId}", $"Weight class {weightClassId} could not be converted; migrated value left unconverted.");

        return weight.Value;
    }

    /// <summary>
    /// Converts a dimension using resolved source classes.
    /// </summary>
    protected async Task<decimal> ConvertDimensionAsync(MigrationContext context, decimal value, int lengthClassId)
    {
        var length = await _services.DimensionHelper.ToBaseDimensionAsync(value, lengthClassId, context.Source);

        if (!length.Converted)
            await WarnOnceAsync(context, $"length:class:{lengthClassId}", $"Length class {lengthClassId} could not be converted; migrated value left unconverted.");

        return length.Value;
    }

    /// <summary>
    /// Collects distinct source image keys and paths for a product.
    /// </summary>
    public static IList<(string SourceKey, string Path, int Order)> GetImages(long productId, JsonElement json)
    {
        var result = new List<(string, string, int)>();
        var seen = new HashSet<string>(StringComparer.Ordinal);

        var main = OpenCartJson.Str(json, "image")?.Trim();

        if (!string.IsNullOrEmpty(main) && !OpenCartFileDownloader.IsNoImage(main) && seen.Add(main))
            result.Add((SourceKeys.ProductMainImage(productId), main, 0));

        var order = 1;

        foreach (var image in OpenCartJson.Arr(json, "images").OrderBy(image => OpenCartJson.Int(image, "sort_order") ?? 0).ThenBy(image => OpenCartJson.Long(image, "product_image_id") ?? 0))
        {
            var path = OpenCartJson.Str(image, "image")?.Trim();

            if (!string.IsNullOrEmpty(path) && !OpenCartFileDownloader.IsNoImage(path) && seen.Add(path))
                result.Add((SourceKeys.ProductImage(OpenCartJson.Long(image, "product_image_id") ?? 0), path, order++));
        }

        return result;
    }

    /// <summary>
    /// Checks whether any product image is missing.
    /// </summary>
    protected async Task<bool> HasMissingImagesAsync(MigrationContext context, long productId, JsonElement json)
    {
        foreach (var (sourceKey, path, _) in GetImages(productId, json))
        {
            if (await IsImageMissingAsync(context, sourceKey, path))
                return true;
        }

        return false;
    }
}

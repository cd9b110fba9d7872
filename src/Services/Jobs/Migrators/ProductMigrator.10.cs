using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.Json;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Seo;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>Migrates OpenCart product records, variants, images, tags, options, and related storefront records.</summary>
public partial class ProductMigrator : EntityMigratorBase
{
    /// <summary>Inserts or updates one OpenCart product and its optional related records.</summary>
    /// <param name="context">The current migration context.</param>
    /// <param name="row">The staged source row being processed.</param>
    /// <param name="json">The source product data.</param>
    /// <returns>A load result with the Nop record ID and any skip message.</returns>
    protected async Task<LoadResult> LoadProductAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var settings = context.Settings;
        var sourceId = OpenCartJson.Long(json, "product_id") ?? SourceKeys.Parse(row.SourceKey).Item2;
        var baseProductId = OpenCartJson.Long(json, "main_product_id") ?? 0;
        var combination = OpenCartJson.Get(json, Fields.Descriptions);
        var code = HtmlHelper.Code(Decode(OpenCartJson.Str(json, "model")));
        var defaultName = HtmlHelper.SingleLine(DefaultText(context, combination, "name"));
        if (baseProductId > 0 && settings.VariantMode == VariantMode.SkipVariants)
            return LoadResult.Skipped($"Variant product {baseProductId} is skipped by the current variant setting.", 0);

        if (OpenCartJson.Arr(json, Fields.Rewards).Any() && settings.SkipRecurringProducts)
        {
            await WarnAsync(context, $"Product {defaultName ?? code ?? sourceId.ToString()} skipped because it has recurring options.", OpenCartEntityType.Product, row.SourceKey, 0);
            return LoadResult.Skipped("Product has recurring options.", 0);
        }

        if (string.IsNullOrEmpty(defaultName))
        {
            defaultName = !string.IsNullOrEmpty(code) ? code : $"Product {sourceId}";

            await WarnAsync(context, $"Product {sourceId} imported with missing name using fallback '{defaultName}'.", OpenCartEntityType.Product, row.SourceKey, 0);
        }

        var keyword = CategoryMigrator.GetKeyword(context, json);
        var dateAvailable = OpenCartJson.OcDate(json, Fields.DateModified, context.TimeZone);
        var contentHash = TextHelper.GetHash(row.Json);
        var existingMap = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var product = existingMap is null ? null : await _productService.GetProductByIdAsync(existingMap.NopEntityId);
        if (product?.Deleted == true)
            product = null;
        if (product is not null
            && !(settings.OverwriteExisting && HasExpiredSale(existingMap))
            && !ShouldUpdate(context, existingMap, dateAvailable, contentHash))
        {
            // Pictures can be configured or fail independently, so recover them even when the record itself is unchanged.
            if (await HasMissingImagesAsync(context, sourceId, json))
                await SavePicturesAsync(context, product, sourceId, json);
            return LoadResult.Skipped(null, product.Id);
        }

        var forceReimport = product is not null && string.IsNullOrEmpty(existingMap!.ContentHash);
        if (forceReimport)
            await LogAsync(context, MigrationLogLevel.Info, $"Product {defaultName} has no content hash recorded in migration map, forcing re-import.", entityType: OpenCartEntityType.Product, key: row.SourceKey, nopEntityId: product!.Id);

        var createdByPlugin = existingMap == null || existingMap.CreatedByPlugin;
        if (product == null && existingMap == null)
        {
            product = await FindExistingProductAsync(context, row.SourceKey, GetSku(settings, json), keyword);
            if (product != null)
            {
                createdByPlugin = false;
                await LogAsync(context, MigrationLogLevel.Info, $"Product {defaultName} already exists in nopCommerce, skipping import: {product.Name}", entityType: OpenCartEntityType.Product, key: row.SourceKey, nopEntityId: product.Id);
            }
        }

        var insert = product is null;
        if (insert)
            createdByPlugin = true;

        // Insert new nop records or update an existing mapped record with freshly imported data.
        var oldStock = insert ? 0 : product!.StockQuantity;
        product ??= new Product();
        var options = new List<string>();
        var price = await FillProductAsync(context, product, json, defaultName!, insert | forceReimport, options);
        var specialPriceEnd = await ApplySpecialPriceAsync(context, product, json, price);

        if (insert)
        {
            await _productService.InsertProductAsync(product);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Product, row.SourceKey, TableNames.Products, product.Id, context.Run.Id, createdByPlugin, keyword ?? string.Empty, 0, null, string.Empty);

        }
        else
        {
            await _productService.UpdateProductAsync(product);
        }

        // Translatable content is owned by OpenCart, so translations are refreshed on creation and on product updates.
        var ownsSeo = insert | forceReimport || settings.OverwriteAdminEditableFields;
        if (!ownsSeo && string.IsNullOrEmpty(await _services.UrlRecordService.GetActiveSlugAsync(product.Id, TableNames.Products, 0)))
            ownsSeo = true;

        if (ownsSeo)
            await _services.SlugHelper.EnsureSlugAsync(product, keyword, product.Name);

        if (!string.IsNullOrEmpty(product.Sku) && await _productService.GetProductBySkuAsync(product.Sku) is { } duplicateSkuProduct && duplicateSkuProduct.Id != product.Id)
            await WarnAsync(context, $"Product SKU '{product.Sku}' already exists for '{product.Name}' (Id {duplicateSkuProduct.Name}, Id {duplicateSkuProduct.Id}). Skipping product.", OpenCartEntityType.Product, row.SourceKey, product.Id);

        await SavePicturesAsync(context, product, sourceId, json);
        var options2 = settings.ImportOptions ? await SaveOptionsAsync(context, product, json, price, options) : false;
        await SaveStockAsync(product, json, oldStock, options2);
        await SaveDownloadsAsync(context, product, json, options);
        var adminComment = string.Join(Environment.NewLine, options);

        if (createdByPlugin)
        {
            product.AdminComment = adminComment;
        }
        else
        {
            var value = product.AdminComment ?? string.Empty;
            var index = value.IndexOf($"# OpenCart product_id: {sourceId}", StringComparison.Ordinal);
            if (index >= 0)
                value = value[..index];

            product.AdminComment = (value.TrimEnd() + Environment.NewLine + adminComment).Trim();
        }
        await _productService.UpdateProductAsync(product);

        if (settings.ImportTags)
        {
            var tags = (DefaultText(context, combination, "tag") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(tag => CommonHelper.EnsureMaximumLength(tag, 400)!).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            if (!createdByPlugin)
            {
                var existingTags = (await _productTagService.GetAllProductTagsByProductIdAsync(product.Id)).Select(tag => tag.Name);
                tags = existingTags.Concat(tags).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            }

            if (tags.Any() || !insert)
                await _productTagService.UpdateProductTagsAsync(product, tags);
        }

        await SaveCategoriesAsync(context, product, json);
        await SaveManufacturerAsync(context, product, json);
        await SaveSpecificationsAsync(context, product, sourceId, json);
        var specialDealTimestamp = await SaveTierPricesAsync(context, product, json, price, specialPriceEnd);
        await SaveStoreMappingAsync(context, product);
        await SaveLocalizedAsync(context, product, _ => product.Name, combination, "name", text => CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(text), 400));
        await SaveLocalizedAsync(context, product, _ => product.FullDescription, combination, "description", text => Body(context, text));
        if (settings.GenerateShortDescription)
            await SaveLocalizedAsync(context, product, _ => product.ShortDescription, combination, "description", text => HtmlHelper.ShortText(HtmlHelper.Sanitize(text, true), 400));

        await SaveLocalizedAsync(context, product, _ => product.MetaTitle, combination, "meta_title", text => CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(text), 400));
        await SaveLocalizedAsync(context, product, _ => product.MetaDescription, combination, "meta_description");
        await SaveLocalizedAsync(context, product, _ => product.MetaKeywords, combination, "meta_keyword", text => CommonHelper.EnsureMaximumLength(text, 400));

        var metadata = new JsonObject { ["model"] = code, ["sku"] = product.Sku, ["main_product_id"] = baseProductId, ["combination_index"] = OpenCartJson.TryGet(json, "combination_index", out var combinationIndex) && combinationIndex.ValueKind == JsonValueKind.Object && combinationIndex.EnumerateObject().Any() ? JsonNode.Parse(combinationIndex.GetRawText()) : null, ["saleEnd"] = specialDealTimestamp };

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Product, row.SourceKey, TableNames.Products, product.Id, context.Run.Id, createdByPlugin, keyword ?? string.Empty, 0, dateAvailable, contentHash, extraJson: metadata.ToJsonString());

        return insert | forceReimport ? LoadResult.Inserted(product.Id) : LoadResult.Updated(product.Id);
    }
}

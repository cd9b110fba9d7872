using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class ProductMigrator : EntityMigratorBase
{
    protected const string ProductSpecificationEntityName = nameof(ProductSpecificationAttribute);

    private async Task SaveSpecificationsAsync(MigrationContext context, Product product, long productId, System.Text.Json.JsonElement json)
    {
        var settings = context.Settings;

        var attributeRows = settings.ImportAttributes
            ? OpenCartJson.Arr(json, "attributes").ToList()
            : [];
        var filterIds = settings.ImportFilters
            ? OpenCartJson.Ids(json, "filters")
            : [];

        if (!settings.ImportAttributes && !settings.ImportFilters)
            return;

        // Specification attributes that an earlier import created for this
        // product but that the current import no longer supplies are removed,
        // together with their mapping.
        var sync = await _specificationAttributeService.GetProductSpecificationAttributesAsync(
            product.Id);

        var productAttributes = sync.ToList();

        if (productAttributes.Any())
        {
            // Source keys this import places on the product: its attribute
            // rows and its filters.
            var importedSpecials = attributeRows
                .Select(e => SourceKeys.ProductAttribute(productId, OpenCartJson.Long(e, "attribute_id").GetValueOrDefault()))
                .Concat(filterIds.Select(id => SourceKeys.ProductFilter(productId, id)))
                .ToHashSet(StringComparer.Ordinal);

            // only the kinds this import handles are reconciled
            var byFlavour = new List<OpenCartEntityType>();
            if (settings.ImportAttributes)
                byFlavour.Add(OpenCartEntityType.ProductAttribute);
            if (settings.ImportFilters)
                byFlavour.Add(OpenCartEntityType.ProductFilter);

            foreach (var attribute in productAttributes.ToList())
            {
                foreach (var flavour in byFlavour)
                {
                    // resolve the attribute's stored identity for this flavour
                    var map = await _services.MapService.GetByNopIdAsync(context.StoreId,
                        flavour, attribute.Id, ProductSpecificationEntityName);

                    if (map is null)
                        continue;

                    if (map.ParentNopEntityId != product.Id || importedSpecials.Contains(map.SourceKey))
                        break;

                    // no longer imported: remove the attribute and its mapping
                    await _specificationAttributeService.DeleteProductSpecificationAttributeAsync(attribute);
                    await _services.MapService.DeleteAsync(map);
                    productAttributes.Remove(attribute);

                    break; // the attribute is gone; move to the next one
                }
            }
        }

        // Attributes =======================================================
        foreach (var row in attributeRows)
        {
            var attrId = OpenCartJson.Long(row, "attribute_id").GetValueOrDefault();

            var attrMap = await _services.MapService.GetAsync(context.StoreId,
                SourceKeys.Attribute(attrId));

            var optionId = attrMap is not null && CategoryMigrator.ReadExtra(attrMap)["optionId"] is System.Text.Json.Nodes.JsonValue idV && idV.TryGetValue<int>(out var id) ? id : 0;

            if (optionId == 0)
            {
                await WarnOnceAsync(context, "ProductAttribute:orphan-attr",
                    "Skipped product attributes referencing unmigrated attribute_ids — the attribute's owning group is not migrated.");

                continue;
            }

            var textElement = OpenCartJson.Get(row, "text");
            var text = DefaultText(context, textElement, null) ?? string.Empty;

            // cap at 4000 characters
            text = Nop.Core.CommonHelper.EnsureMaximumLength(text, 4000);

            var displayOrder = await GetAttributeDisplayOrderAsync(context, attrMap!.NopEntityId);

            var relKey = SourceKeys.ProductAttribute(productId, attrId);

            var rowMap = await _services.MapService.GetAsync(context.StoreId, relKey);

            var productSpecificationAttribute = productAttributes.FirstOrDefault(m => m.Id == rowMap?.NopEntityId) ??
                                                productAttributes.FirstOrDefault(m => m.SpecificationAttributeOptionId == optionId);

            if (productSpecificationAttribute is null)
            {
                productSpecificationAttribute = new ProductSpecificationAttribute
                {
                    ProductId = product.Id,
                    AttributeType = SpecificationAttributeType.CustomText,
                    SpecificationAttributeOptionId = optionId,
                    CustomValue = text,
                    AllowFiltering = false,
                    ShowOnProductPage = true,
                    DisplayOrder = displayOrder
                };

                await _specificationAttributeService.InsertProductSpecificationAttributeAsync(productSpecificationAttribute);

                productAttributes.Add(productSpecificationAttribute);
            }
            else if (productSpecificationAttribute.CustomValue != text || productSpecificationAttribute.DisplayOrder != displayOrder)
            {
                productSpecificationAttribute.CustomValue = text;
                productSpecificationAttribute.DisplayOrder = displayOrder;

                await _specificationAttributeService.UpdateProductSpecificationAttributeAsync(productSpecificationAttribute);
            }

            await SaveLocalizedAsync(context, productSpecificationAttribute, x => x.CustomValue, textElement, null,
                value => Nop.Core.CommonHelper.EnsureMaximumLength(value, 4000));

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.ProductAttribute, relKey,
                ProductSpecificationEntityName, productSpecificationAttribute.Id,
                context.Run.Id, true, null, product.Id);
        }

        // Filters ==========================================================
        foreach (var filterId in filterIds)
        {
            var filterMap = await _services.MapService.GetNopIdAsync(context.StoreId,
                SourceKeys.Filter(filterId));

            var optionId = filterMap;

            if (optionId == 0)
            {
                await WarnOnceAsync(context, "ProductFilter:orphan-filter",
                    "Skipped product filters referencing unmigrated filter_ids — the filter's owning filter group is not migrated.");

                continue;
            }

            var relKey = SourceKeys.ProductFilter(productId, filterId);

            var rowMap = await _services.MapService.GetAsync(context.StoreId, relKey);

            var productSpecificationAttribute = productAttributes.FirstOrDefault(m => m.Id == rowMap?.NopEntityId) ??
                                                productAttributes.FirstOrDefault(m => m.SpecificationAttributeOptionId == optionId);

            if (productSpecificationAttribute is null)
            {
                productSpecificationAttribute = new ProductSpecificationAttribute
                {
                    ProductId = product.Id,
                    AttributeType = SpecificationAttributeType.Option,
                    SpecificationAttributeOptionId = optionId,
                    AllowFiltering = true,
                    ShowOnProductPage = false,
                    DisplayOrder = 0
                };

                await _specificationAttributeService.InsertProductSpecificationAttributeAsync(productSpecificationAttribute);

                productAttributes.Add(productSpecificationAttribute);
            }

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.ProductFilter, relKey,
                ProductSpecificationEntityName, productSpecificationAttribute.Id,
                context.Run.Id, true, null, product.Id);
        }
    }
}

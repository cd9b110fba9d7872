using System.Text.Json;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class ProductMigrator : EntityMigratorBase
{
    protected async Task<bool> SaveCombinationsAsync(MigrationContext context, Product product, JsonElement json, IList<OptionState> states)
    {
        var stocked = states.Where(state => state.Type is OpenCartOptionType.Select or OpenCartOptionType.Radio or OpenCartOptionType.Checkbox && state.Values.Any(value => value.Subtract)).ToList();
        if (!stocked.Any()) return false;
        var mappings = await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id);
        var required = mappings.Where(mapping => mapping.ShouldHaveValues() && !mapping.IsNonCombinable()).ToList();
        var requiredIds = new HashSet<int>();
        double generated = 1, count = 1;
        foreach (var mapping in required)
        {
            var size = (await _productAttributeService.GetProductAttributeValuesAsync(mapping.Id)).Count;
            if (size == 0) continue;
            var variants = mapping.AttributeControlType is AttributeControlType.Checkboxes or AttributeControlType.ReadonlyCheckboxes ? Math.Pow(2, size) - 1 : size;
            generated *= variants + 1;
            count *= mapping.IsRequired ? variants : variants + 1;
            if (mapping.IsRequired) requiredIds.Add(mapping.Id);
        }
        var limit = Math.Clamp(context.Settings.MaxCombinationsPerProduct, 1, 5000);
        if (count > limit || generated > OpenCartMigrationDefaults.MaxGeneratedCombinations)
        {
            await WarnAsync(context, $"Product {product.Name} has {count} combinations; the nopCommerce limit is {limit}. No combinations imported.", OpenCartEntityType.Product, SourceKeys.Product(OpenCartJson.Long(json, "product_id") ?? 0), product.Id);
            return false;
        }
        var byValueId = stocked.SelectMany(state => state.Values).GroupBy(value => value.Nop.Id).ToDictionary(group => group.Key, group => group.First());
        var productQuantity = OpenCartJson.Int(json, "quantity") ?? 0;
        var productSubtract = OpenCartJson.Bool(json, "subtract", true);
        var existing = new Dictionary<string, ProductAttributeCombination>();
        foreach (var item in await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id)) existing.TryAdd(await GetCombinationKeyAsync(item.AttributesXml), item);
        var keys = new HashSet<string>();
        var saved = 0;
        foreach (var attributesXml in await _productAttributeParser.GenerateAllCombinationsAsync(product, true))
        {
            var values = await _productAttributeParser.ParseProductAttributeValuesAsync(attributesXml, 0);
            if (!requiredIds.All(mappingId => values.Any(value => value.ProductAttributeMappingId == mappingId))) continue;
            var key = string.Join(".", values.Select(value => value.Id).OrderBy(id => id));
            if (!keys.Add(key)) continue;
            var generatedValues = values.Where(value => byValueId.TryGetValue(value.Id, out var ov) && ov.Subtract).Select(value => byValueId[value.Id].Quantity).ToList();
            if (productSubtract) generatedValues.Add(productQuantity);
            var stock = generatedValues.Any() ? generatedValues.Min() : productQuantity;
            existing.TryGetValue(key, out var item);
            var created = item is null;
            var oldStock = item?.StockQuantity ?? 0;
            item ??= new ProductAttributeCombination
            {
                ProductId = product.Id,
                AttributesXml = attributesXml,
                Sku = null,
                Gtin = null,
                ManufacturerPartNumber = string.Empty,
                OverriddenPrice = null,
                NotifyAdminForQuantityBelow = 1,
                MinStockQuantity = 0
            };
            item.StockQuantity = stock;
            item.AllowOutOfStockOrders = product.BackorderMode == BackorderMode.AllowQtyBelow0 || !generatedValues.Any();
            if (created) await _productAttributeService.InsertProductAttributeCombinationAsync(item);
            else await _productAttributeService.UpdateProductAttributeCombinationAsync(item);
            if (stock != oldStock) await _productService.AddStockQuantityHistoryEntryAsync(product, stock - oldStock, stock, 0, "OpenCart migration", item.Id);
            saved++;
        }
        return saved > 0;
    }

    protected async Task SaveStockAsync(Product product, JsonElement json, int oldStock, bool byCombinations)
    {
        var quantity = OpenCartJson.Int(json, "quantity") ?? 0;
        product.ManageInventoryMethod = byCombinations ? ManageInventoryMethod.ManageStockByAttributes : OpenCartJson.Bool(json, "subtract", true) ? ManageInventoryMethod.ManageStock : ManageInventoryMethod.DontManageStock;
        product.UseMultipleWarehouses = false;
        product.StockQuantity = quantity;
        if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock && quantity != oldStock)
            await _productService.AddStockQuantityHistoryEntryAsync(product, quantity - oldStock, quantity, product.WarehouseId, "OpenCart migration");
    }

    protected async Task SaveCategoriesAsync(MigrationContext context, Product product, JsonElement json)
    {
        var ids = OpenCartJson.Ids(json, "categories");
        if (!ids.Any()) return;
        var existing = (await _categoryService.GetProductCategoriesByProductIdAsync(product.Id, true)).Select(item => item.CategoryId).ToHashSet();
        foreach (var sourceId in ids)
        {
            var categoryId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Category(sourceId));
            if (categoryId == 0) await WarnOnceAsync(context, "CategoryMapping", "One or more OpenCart categories were not migrated");
            else if (existing.Add(categoryId)) await _categoryService.InsertProductCategoryAsync(new ProductCategory { ProductId = product.Id, CategoryId = categoryId, IsFeaturedProduct = false, DisplayOrder = 0 });
        }
    }

    protected async Task SaveManufacturerAsync(MigrationContext context, Product product, JsonElement json)
    {
        var sourceId = OpenCartJson.Long(json, "manufacturer_id") ?? 0;
        if (sourceId <= 0) return;
        var manufacturerId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Manufacturer(sourceId));
        if (manufacturerId == 0)
        {
            await WarnOnceAsync(context, "ManufacturerMapping", "One or more OpenCart products reference a manufacturer that was not migrated");
            return;
        }
        var existing = await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id, true);
        if (existing.Any(item => item.ManufacturerId == manufacturerId)) return;
        await _manufacturerService.InsertProductManufacturerAsync(new ProductManufacturer { ProductId = product.Id, ManufacturerId = manufacturerId, IsFeaturedProduct = false, DisplayOrder = 0 });
    }

    protected async Task<int> GetAttributeDisplayOrderAsync(MigrationContext context, int specificationAttributeId)
    {
        var orders = await context.GetOrAddAsync("SpecificationAttributeOrders", () => Task.FromResult(new Dictionary<int, int>()));
        if (!orders.TryGetValue(specificationAttributeId, out var order))
        {
            order = (await _specificationAttributeService.GetSpecificationAttributeByIdAsync(specificationAttributeId))?.DisplayOrder ?? 0;
            orders[specificationAttributeId] = order;
        }
        return order;
    }
}

using System.Text.Json;
using System.Text.Json.Nodes;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>Migrates OpenCart products.</summary>
public partial class ProductMigrator : EntityMigratorBase
{
    #region Migrators

    protected async Task<DateTime?> SaveTierPricesAsync(MigrationContext context, Product product, JsonElement json, decimal regularPrice, string specialKey)
    {
        var settings = context.Settings!;
        var defaultGroupId = context.Source?.DefaultCustomerGroupId ?? 0;
        var now = DateTime.UtcNow;
        var items = (await GetPriceItemsAsync(context, json, regularPrice, settings.ImportQuantityDiscounts))
            .Where(item => item.Key != specialKey)
            .Where(item => item.EntityType != OpenCartEntityType.ProductSpecial || settings.SpecialsMode != SpecialsMode.PriceOnly
                || item.CustomerGroup != defaultGroupId || IsDated(item.StartUtc, item.EndUtc))
            .Where(item => !item.EndUtc.HasValue || item.EndUtc.Value > now).ToList();
        if (settings.SpecialsMode == SpecialsMode.PriceOnly && items.Any(item => item.EntityType == OpenCartEntityType.ProductSpecial) && context.WarnedOnce.Add("tierprice-specials-inert"))
        {
            await LogAsync(context, MigrationLogLevel.Info, "Specials are imported as non-default-group or dated tier prices only; undated default-group specials use product.price.");
        }

        var existing = (await _productService.GetTierPricesByProductAsync(product.Id)).ToList();
        var wanted = items.Select(item => item.Key).ToHashSet(StringComparer.Ordinal);
        var managedTypes = settings.ImportQuantityDiscounts
            ? new[] { OpenCartEntityType.ProductSpecial, OpenCartEntityType.ProductDiscount }
            : new[] { OpenCartEntityType.ProductSpecial };
        foreach (var tierPrice in existing.ToList())
        {
            foreach (var entityType in managedTypes)
            {
                var tierPriceMap = await _services.MapService.GetByNopIdAsync(context.StoreId, entityType, tierPrice.Id, "TierPrice");
                if (tierPriceMap == null)
                {
                    continue;
                }

                if (tierPriceMap.ParentNopEntityId != product.Id || wanted.Contains(tierPriceMap.SourceKey))
                {
                    break;
                }

                await _productService.DeleteTierPriceAsync(tierPrice);
                await _services.MapService.DeleteAsync(tierPriceMap);
                existing.Remove(tierPrice);
                break;
            }
        }

        DateTime? saleEndUtc = null;
        foreach (var item in items)
        {
            var roleId = (int?)null;
            if (item.CustomerGroup > 0 && item.CustomerGroup != defaultGroupId)
            {
                roleId = await GetRoleIdAsync(context, item.CustomerGroup);
                if (roleId == null)
                {
                    await WarnOnceAsync(context, $"customer group {item.CustomerGroup}", $"customer group '{Decode(context.Source?.GetCustomerGroupName(item.CustomerGroup))}' is not mapped - the tier price was skipped");
                    continue;
                }
            }

            var map = await _services.MapService.GetAsync(context.StoreId, item.Key);
            var tierPrice = map == null ? null : existing.FirstOrDefault(candidate => candidate.Id == map.NopEntityId);
            var isNew = tierPrice == null;
            tierPrice ??= new TierPrice { ProductId = product.Id };
            tierPrice.StoreId = 0;
            tierPrice.CustomerRoleId = roleId;
            tierPrice.Quantity = item.Quantity;
            tierPrice.Price = item.Price;
            tierPrice.StartDateTimeUtc = item.StartUtc;
            tierPrice.EndDateTimeUtc = item.EndUtc;
            if (isNew)
            {
                await _productService.InsertTierPriceAsync(tierPrice);
                existing.Add(tierPrice);
            }
            else
            {
                await _productService.UpdateTierPriceAsync(tierPrice);
            }

            await _services.MapService.SaveAsync(context.StoreId, item.EntityType, item.Key, "TierPrice", tierPrice.Id, context.Run.Id, true, parentNopEntityId: product.Id);

            if (item.EndUtc.HasValue && (saleEndUtc == null || item.EndUtc.Value < saleEndUtc.Value))
            {
                saleEndUtc = item.EndUtc;
            }
        }

        return saleEndUtc;
    }

    /// <summary>Holds the data of a product option retained for product_option_value ingestion.</summary>
    protected class OptionState
    {
        public ProductAttributeMapping? Mapping { get; set; }
        public string? Type { get; set; }
        public List<(ProductAttributeValue Nop, int Quantity, bool Subtract)> Values { get; } = new();
    }

    #endregion

    #region Utilities

    internal static IEnumerable<long> IdsFromNode(JsonNode? node)
    {
        if (node is not JsonArray array)
        {
            return [long.TryParse(NodeText(node), out var value) ? value : 0];
        }

        return array.Select(NodeText).Select(text => long.TryParse(text, out var value) ? value : 0);
    }

    #endregion
}

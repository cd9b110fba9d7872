using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Plugins;
using Nop.Services.Seo;
using Nop.Services.Stores;
using LinqToDB;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class ProductMigrator : EntityMigratorBase
{
    protected async Task<IList<MigrationStaging>> BuildRowsAsync(MigrationContext context, IList<OpenCartRow> page)
    {
        var schema = context.Schema;
        var settings = context.Settings;
        var ids = page.Select(static row => row.Long("product_id")).ToList();

        var descriptions = (await ChildrenAsync(context, OpenCartQueries.ProductDescriptions(schema), ids))
            .ToLookup(static row => row.Long("product_id"));
        var tags = (await ChildrenIfAsync(
                context,
                settings.ImportTags && !schema.HasColumn(Table.ProductDescription, "tag") && schema.HasTable(Table.ProductTag),
                OpenCartQueries.ProductTags,
                ids))
            .ToLookup(static row => (row.Long("product_id"), row.Int("language_id")));
        var images = (await ChildrenIfAsync(context, schema.HasTable(Table.ProductImage), OpenCartQueries.ProductImages, ids))
            .ToLookup(static row => row.Long("product_id"));
        var categories = (await ChildrenIfAsync(context, schema.HasTable(Table.ProductToCategory), OpenCartQueries.ProductCategories, ids))
            .ToLookup(static row => row.Long("product_id"));
        var stores = (await ChildrenIfAsync(context, schema.HasTable(Table.ProductToStore), OpenCartQueries.ProductStores, ids))
            .ToLookup(static row => row.Long("product_id"));
        var related = (await ChildrenIfAsync(context, settings.ImportRelatedProducts && schema.HasTable(Table.ProductRelated), OpenCartQueries.ProductRelated, ids))
            .ToLookup(static row => row.Long("product_id"));
        var options = await ChildrenIfAsync(context, settings.ImportOptions && schema.HasTable(Table.ProductOption), OpenCartQueries.ProductOptions(schema), ids);
        var optionValues = (await ChildrenIfAsync(context, options.Any() && schema.HasTable(Table.ProductOptionValue), OpenCartQueries.ProductOptionValues, ids))
            .ToLookup(static row => row.Long("product_option_id"));
        var optionsByProduct = options.ToLookup(static row => row.Long("product_id"));
        var optionIds = options.Select(static row => row.Long("option_id")).Distinct().ToList();
        var catalog = (await ChildrenAsync(context, OPTIONS_BY_IDS_SQL, optionIds))
            .GroupBy(static row => row.Long("option_id")).ToDictionary(static group => group.Key, static group => group.First());
        var optionNames = GetNames(await ChildrenIfAsync(context, schema.HasTable(Table.OptionDescription), OpenCartQueries.OptionDescriptions, optionIds), "option_id");
        var catalogValues = (await ChildrenIfAsync(context, schema.HasTable(Table.OptionValue), OpenCartQueries.OptionValues, optionIds))
            .GroupBy(static row => row.Long("option_value_id")).ToDictionary(static group => group.Key, static group => group.First());
        var valueNames = GetNames(await ChildrenIfAsync(context, schema.HasTable(Table.OptionValueDescription), OpenCartQueries.OptionValueDescriptions, optionIds), "option_value_id");
        var attributes = (await ChildrenIfAsync(context, settings.ImportAttributes && schema.HasTable(Table.ProductAttribute), OpenCartQueries.ProductAttributes, ids))
            .ToLookup(static row => row.Long("product_id"));
        var filters = (await ChildrenIfAsync(context, settings.ImportFilters && schema.HasFilters, OpenCartQueries.ProductFilters, ids))
            .ToLookup(static row => row.Long("product_id"));
        var specials = (await ChildrenIfAsync(context, schema.HasProductSpecial, OpenCartQueries.ProductSpecials, ids))
            .ToLookup(static row => row.Long("product_id"));
        var discounts = (await ChildrenIfAsync(
                context,
                schema.HasTable(Table.ProductDiscount) && (settings.ImportQuantityDiscounts || schema.HasProductDiscountSpecial),
                OpenCartQueries.ProductDiscounts(schema),
                ids))
            .ToLookup(static row => row.Long("product_id"));
        var downloads = (await ChildrenIfAsync(context, schema.HasDownload, OpenCartQueries.ProductDownloads, ids))
            .ToLookup(static row => row.Long("product_id"));
        var recurring = (await ChildrenIfAsync(context, schema.HasRecurring, OpenCartQueries.ProductRecurring, ids))
            .Concat(await ChildrenIfAsync(context, schema.HasProfile, OpenCartQueries.ProductProfiles, ids))
            .Concat(await ChildrenIfAsync(context, schema.HasSubscription, OpenCartQueries.ProductSubscriptions, ids))
            .ToLookup(static row => row.Long("product_id"));
        var rewards = (await ChildrenIfAsync(context, schema.HasTable(Table.ProductReward), PRODUCT_REWARDS_SQL, ids))
            .ToLookup(static row => row.Long("product_id"));
        var variantTexts = await ReadVariantTextsAsync(context, page);
        var keywords = await ReadKeywordsAsync(context, "product_id", ids);

        var rows = new List<MigrationStaging>();
        var order = context.Step.Extracted;
        foreach (var row in page)
        {
            var id = row.Long("product_id");
            var data = OpenCartJson.Put(new JsonObject(), row,
                ("product_id", "product_id"), ("model", "model"), ("sku", "sku"), ("upc", "upc"), ("ean", "ean"),
                ("jan", "jan"), ("isbn", "isbn"), ("mpn", "mpn"), ("location", "location"), ("quantity", "quantity"),
                ("stock_status_id", "stock_status_id"), ("manufacturer_id", "manufacturer_id"),
                ("vendor_id", "vendor_id"), ("tax_class_id", "tax_class_id"),
                ("image", "image"), ("date_available", "date_available"), ("weight", "weight"),
                ("weight_class_id", "weight_class_id"), ("length", "length"), ("width", "width"), ("height", "height"),
                ("length_class_id", "length_class_id"), ("subtract", "subtract"), ("minimum", "minimum"), ("sort_order", "sort_order"),
                ("status", "status"), ("viewed", "viewed"), ("shipping", "shipping"), ("price", "price"), ("points", "points"),
                ("storage_location", "storage_location"), ("date_added", "date_added"), ("date_modified", "date_modified"));
            data[Table.Tag] = ParseObject(row.Str(Table.Tag));
            data[Table.Attribute] = ParseObject(row.Str(Table.Attribute));

            var descriptionsNode = new JsonObject();
            foreach (var description in descriptions[id])
            {
                var language = description.Int("language_id");
                var descriptionNode = OpenCartJson.Put(new JsonObject(), description,
                    ("name", "name"), ("description", "description"), ("tag", "tag"),
                    ("meta_title", "meta_title"), ("meta_description", "meta_description"),
                    ("meta_keyword", "meta_keyword"));
                var tagsValue = tags[(id, language)].Select(static tag => tag.Str("tag")?.Trim()).Where(static tag => !string.IsNullOrEmpty(tag)).ToList();
                if (tagsValue.Any()) descriptionNode["tag"] = string.Join(", ", tagsValue);
                descriptionsNode[language.ToString()] = descriptionNode;
            }

            data["descriptions"] = descriptionsNode;
            data[Table.Image] = new JsonArray(images[id].Select(static image => OpenCartJson.Put(new JsonObject(), image,
                ("product_image_id", "product_image_id"), ("image", "image"), ("sort_order", "sort_order"), ("extension_id", "extension_id"))).ToArray());
            data["categories"] = ToJsonArray(categories[id].Select(static item => item.Long("category_id")).Distinct());
            data[Table.ProductToStore] = ToJsonArray(stores[id].Select(static item => item.Long("store_id")).Distinct());
            data["related"] = ToJsonArray(related[id].Select(static item => item.Long("related_id")).Distinct());
            data[Table.ProductOption] = BuildOptions(optionsByProduct[id], optionValues, catalog, optionNames, catalogValues, valueNames);
            data["attributes"] = new JsonArray(attributes[id].GroupBy(static item => item.Long("attribute_id")).Select(static group =>
            {
                var textValues = new JsonObject();
                foreach (var attribute in group) textValues[attribute.Int("language_id").ToString()] = attribute.Str("text");
                return new JsonObject { ["attribute_id"] = group.Key, ["text"] = textValues };
            }).ToArray());
            data["filters"] = ToJsonArray(filters[id].Select(static item => item.Long("filter_id")).Distinct());
            var specialsNode = new JsonArray();
            foreach (var special in specials[id])
                specialsNode.Add(OpenCartJson.Put(new JsonObject(), special, ("product_special_id", "product_special_id"), ("customer_group_id", "customer_group_id"), ("priority", "priority"),
                    ("price", "price"), ("date_start", "date_start"), ("date_end", "date_end")));
            var quantityDiscounts = new JsonArray();
            foreach (var discount in discounts[id])
            {
                var special = discount.Bool("is_special");
                var node = OpenCartJson.Put(new JsonObject(), discount, ("product_discount_id", "product_discount_id"), ("customer_group_id", "customer_group_id"), ("quantity", "quantity"), ("priority", "priority"),
                    ("price", "price"), ("date_start", "date_start"), ("date_end", "date_end"), ("is_special", "is_special"));
                if (special) specialsNode.Add(node);
                else if (settings.ImportQuantityDiscounts) quantityDiscounts.Add(node);
            }

            data["product_specials"] = specialsNode;
            data[Fields.Discounts] = quantityDiscounts;
            data["downloads"] = new JsonArray(downloads[id].Select(static download => OpenCartJson.Put(new JsonObject(), download,
                ("download_id", "download_id"), ("filename", "filename"), ("mask", "mask"), ("name", "name"))).ToArray());
            data["profiles"] = new JsonArray(recurring[id].Select(static plan => OpenCartJson.Put(new JsonObject(), plan,
                ("recurring_id", "plan_id"), ("profile_id", "plan_id"))).ToArray());
            data["rewards"] = new JsonArray(rewards[id].Select(static reward => OpenCartJson.Put(new JsonObject(), reward, ("group_id", "customer_group_id"), ("points", "points"))).ToArray());
            if (variantTexts.TryGetValue(id, out var variantText)) data["variant_texts"] = variantText;
            data[Table.ProductUrl] = KeywordsNode(keywords, id);
            rows.Add(NewRow(context, OpenCartEntityType.Product, SourceKeys.Product(id), null, order++, OpenCartJson.ToCompactJson(data)));
        }

        return rows;
    }
}

using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Media;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class ProductMigrator : EntityMigratorBase
{
    protected const string OPTIONS_BY_IDS_SQL = "SELECT o.option_id, o.`type`, o.sort_order FROM `{p}option` o WHERE o.option_id IN (@ids)";
    protected const string PRODUCT_REWARDS_SQL = "SELECT product_id, customer_group_id, points FROM `{p}product_reward` WHERE product_id IN (@ids)";

    protected const string VARIANT_OPTION_NAMES_SQL =
        "SELECT po.product_option_id, od.name FROM `{p}product_option` po "
        + "LEFT JOIN `{p}option_description` od ON od.option_id = po.option_id AND od.language_id = @lang WHERE po.product_option_id IN (@ids)";

    protected const string VARIANT_VALUE_NAMES_SQL =
        "SELECT pov.product_option_value_id, ovd.name FROM `{p}product_option_value` pov "
        + "LEFT JOIN `{p}option_value_description` ovd ON ovd.option_value_id = pov.option_value_id AND ovd.language_id = @lang "
        + "WHERE pov.product_option_value_id IN (@ids)";

    protected readonly CatalogSettings _catalogSettings;
    protected readonly ICategoryService _categoryService;
    protected readonly IDownloadService _downloadService;
    protected readonly IManufacturerService _manufacturerService;
    protected readonly IProductAttributeParser _productAttributeParser;
    protected readonly IProductAttributeService _productAttributeService;
    protected readonly IProductService _productService;
    protected readonly IProductTagService _productTagService;
    protected readonly IProductTemplateService _productTemplateService;
    protected readonly ISpecificationAttributeService _specificationAttributeService;

    public ProductMigrator(MigrationServices services, CatalogSettings catalogSettings,
        ICategoryService categoryService, IDownloadService downloadService, IManufacturerService manufacturerService,
        IProductAttributeParser productAttributeParser, IProductAttributeService productAttributeService,
        IProductService productService, IProductTagService productTagService, IProductTemplateService productTemplateService,
        ISpecificationAttributeService specificationAttributeService) : base(services)
    {
        _catalogSettings = catalogSettings;
        _categoryService = categoryService;
        _downloadService = downloadService;
        _manufacturerService = manufacturerService;
        _productAttributeParser = productAttributeParser;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _productTagService = productTagService;
        _productTemplateService = productTemplateService;
        _specificationAttributeService = specificationAttributeService;
    }

    protected async Task<IList<OpenCartRow>> ChildrenIfAsync(MigrationContext context, bool condition, string sql, IEnumerable<long> ids)
        => condition ? await ChildrenAsync(context, sql, ids) : [];

    /// <summary>
    /// Builds an id → {locale index → name} map from description rows
    /// </summary>
    protected static Dictionary<long, JsonObject> GetNames(IEnumerable<OpenCartRow> rows, string idColumn)
    {
        var map = new Dictionary<long, JsonObject>();
        foreach (var row in rows)
        {
            var id = row.Long(idColumn);
            if (!map.TryGetValue(id, out var names))
                map[id] = names = [];
            names[row.Int("language_id").ToString()] = row.Str("name");
        }
        return map;
    }

    protected static JsonObject ParseObject(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return [];
        try
        {
            return JsonNode.Parse(text) as JsonObject ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    protected static string? NodeText(JsonNode? node) => node is JsonValue v
        ? v.TryGetValue(out string? str) ? str : v.TryGetValue(out long number) ? number.ToString() : node.ToJsonString()
        : node?.ToJsonString();

    /// <summary>
    /// Collects the stored OpenCart option/value texts of variant rows and resolves the matching admin-side
    /// names in one extra round trip each, returning a display label per nopCommerce combination
    /// </summary>
    protected async Task<IDictionary<long, string>> ReadVariantTextsAsync(MigrationContext context, IList<OpenCartRow> page)
    {
        var result = new Dictionary<long, string>();
        if (!context.Schema.HasProductVariant)
            return result;

        var variants = page.Where(row => row.Long("product_variant_id") > 0)
            .Select(row => (combinationId: row.Long("product_variant_combination_id"), data: ParseObject(row.Str("data"))))
            .Where(item => item.data.Count > 0).ToList();
        if (variants.Count == 0)
            return result;

        var optionIds = variants.SelectMany(item => item.data.Select(property => long.TryParse(property.Key, out var id) ? id : 0L)).Where(id => id > 0).Distinct().ToList();
        var valueIds = variants.SelectMany(item => item.data.SelectMany(property => IdsFromNode(property.Value))).Where(id => id > 0).Distinct().ToList();

        var optionNames = await ChildrenAsync(context, VARIANT_OPTION_NAMES_SQL, optionIds);
        var optionNameBy = optionNames.GroupBy(row => row.Long("product_option_id")).ToDictionary(group => group.Key, group => group.First().Str("name"));

        var valueNames = await ChildrenAsync(context, VARIANT_VALUE_NAMES_SQL, valueIds);
        var valueNameBy = valueNames.GroupBy(row => row.Long("product_option_value_id")).ToDictionary(group => group.Key, group => group.First().Str("name"));

        foreach (var (combinationId, data) in variants)
        {
            var parts = data.Select(property => $"{optionNameBy.GetValueOrDefault(long.TryParse(property.Key, out var id) ? id : 0L) ?? property.Key}: {string.Join(", ", IdsFromNode(property.Value).Select(value => valueNameBy.GetValueOrDefault(value) ?? value.ToString()))}");
            result[combinationId] = string.Join(" · ", parts);
        }
        return result;
    }
}

// Stand-in for nopCommerce's product attribute XML parser and formatter (Nop.Services.Catalog).
// XML: <Attributes><ProductAttribute ID="mappingId"><ProductAttributeValue><Value>valueId or text</Value>…
using System.Net;
using System.Xml.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Data;
namespace Nop.Services.Catalog;

public interface IProductAttributeParser
{
    string AddProductAttribute(string attributesXml, ProductAttributeMapping productAttributeMapping, string value, int? quantity = null);
    Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0);
    Task<ProductAttributeCombination> FindProductAttributeCombinationAsync(Product product, string attributesXml, bool ignoreNonCombinableAttributes = true);
    Task<IList<string>> GenerateAllCombinationsAsync(Product product, bool ignoreNonCombinableAttributes = false);
}

public interface IProductAttributeFormatter
{
    Task<string> FormatAttributesAsync(Product product, string attributesXml);
}

public class ProductAttributeParser(IProductAttributeService productAttributeService,
    IRepository<ProductAttributeValue> valueRepository) : IProductAttributeParser
{
    // (mapping id, its values) in document order; empty for empty or broken XML.
    public static List<(int MappingId, List<string> Values)> Parse(string attributesXml)
    {
        var result = new List<(int, List<string>)>();
        if (string.IsNullOrWhiteSpace(attributesXml))
            return result;
        XElement root;
        try { root = XElement.Parse(attributesXml); }
        catch (System.Xml.XmlException) { return result; }
        foreach (var element in root.Elements("ProductAttribute"))
            if (int.TryParse((string)element.Attribute("ID"), out var id))
                result.Add((id, element.Elements("ProductAttributeValue").Select(v => ((string)v.Element("Value"))?.Trim() ?? string.Empty).ToList()));
        return result;
    }

    public string AddProductAttribute(string attributesXml, ProductAttributeMapping productAttributeMapping, string value, int? quantity = null)
    {
        XElement root;
        try { root = string.IsNullOrWhiteSpace(attributesXml) ? new XElement("Attributes") : XElement.Parse(attributesXml); }
        catch (System.Xml.XmlException) { root = new XElement("Attributes"); }
        var id = productAttributeMapping.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        var attribute = root.Elements("ProductAttribute").FirstOrDefault(e => (string)e.Attribute("ID") == id);
        if (attribute == null)
            root.Add(attribute = new XElement("ProductAttribute", new XAttribute("ID", id)));
        var valueElement = new XElement("ProductAttributeValue", new XElement("Value", value));
        if (quantity > 1)
            valueElement.Add(new XElement("Quantity", quantity.Value));
        attribute.Add(valueElement);
        return root.ToString(SaveOptions.DisableFormatting);
    }

    public async Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0)
    {
        var result = new List<ProductAttributeValue>();
        foreach (var (mappingId, values) in Parse(attributesXml))
        {
            if (productAttributeMappingId > 0 && mappingId != productAttributeMappingId)
                continue;
            var mapping = await productAttributeService.GetProductAttributeMappingByIdAsync(mappingId);
            if (mapping == null || !mapping.ShouldHaveValues())
                continue;
            // Any Quantity element is ignored, so each value comes back as stored. nopCommerce
            // instead returns a copy carrying the customer-entered quantity when it differs from
            // the stored one.
            foreach (var text in values)
                if (int.TryParse(text, out var valueId) && await valueRepository.GetByIdAsync(valueId) is { } value
                    && value.ProductAttributeMappingId == mapping.Id)
                    result.Add(value);
        }
        return result;
    }

    // The combination whose attributes equal the given ones, whatever their order.
    public async Task<ProductAttributeCombination> FindProductAttributeCombinationAsync(Product product, string attributesXml,
        bool ignoreNonCombinableAttributes = true)
    {
        if (string.IsNullOrEmpty(attributesXml))
            return null;
        var mappings = (await productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id)).ToDictionary(m => m.Id);
        Dictionary<int, HashSet<string>> Key(string xml) => Parse(xml)
            .Where(a => !ignoreNonCombinableAttributes || (mappings.TryGetValue(a.MappingId, out var m) && !m.IsNonCombinable()))
            .GroupBy(a => a.MappingId)
            .ToDictionary(g => g.Key, g => g.SelectMany(a => a.Values).ToHashSet(StringComparer.OrdinalIgnoreCase));
        var wanted = Key(attributesXml);
        foreach (var combination in await productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id))
        {
            var key = Key(combination.AttributesXml);
            if (key.Count == wanted.Count && key.All(kv => wanted.TryGetValue(kv.Key, out var values) && values.SetEquals(kv.Value)))
                return combination;
        }
        return null;
    }

    // Every non-empty choice: each mapping with values is left out or takes one value (checkboxes: any non-empty set of values).
    public async Task<IList<string>> GenerateAllCombinationsAsync(Product product, bool ignoreNonCombinableAttributes = false)
    {
        var combinations = new List<string> { string.Empty };
        foreach (var mapping in await productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id))
        {
            if (ignoreNonCombinableAttributes && mapping.IsNonCombinable())
                continue;
            var values = await productAttributeService.GetProductAttributeValuesAsync(mapping.Id);
            if (values.Count == 0)
                continue;
            var choices = mapping.AttributeControlType is AttributeControlType.Checkboxes or AttributeControlType.ReadonlyCheckboxes
                ? Enumerable.Range(1, (1 << values.Count) - 1).Select(bits => values.Where((_, i) => (bits & (1 << i)) != 0).ToList()).ToList()
                : values.Select(v => new List<ProductAttributeValue> { v }).ToList();
            combinations = combinations.Concat(combinations.SelectMany(xml => choices.Select(choice => choice.Aggregate(xml,
                (current, v) => AddProductAttribute(current, mapping, v.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)))))).ToList();
        }
        return combinations.Where(xml => xml.Length > 0).ToList();
    }
}

public class ProductAttributeFormatter(IProductAttributeService productAttributeService,
    IProductAttributeParser productAttributeParser) : IProductAttributeFormatter
{
    // "Attribute: value" lines joined with <br />, HTML-encoded (no prices in the stand-in).
    public async Task<string> FormatAttributesAsync(Product product, string attributesXml)
    {
        var lines = new List<string>();
        foreach (var (mappingId, values) in ProductAttributeParser.Parse(attributesXml))
        {
            var mapping = await productAttributeService.GetProductAttributeMappingByIdAsync(mappingId);
            if (mapping == null || mapping.ProductId != product.Id)
                continue;
            var name = WebUtility.HtmlEncode((await productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId))?.Name);
            // File-upload values are printed as raw text here. nopCommerce looks up the download
            // and renders a link to it.
            if (!mapping.ShouldHaveValues())
                lines.AddRange(values.Select(v => $"{name}: {WebUtility.HtmlEncode(v).Replace("\n", "<br />")}"));
            else
                lines.AddRange((await productAttributeParser.ParseProductAttributeValuesAsync(attributesXml, mappingId))
                    .Select(v => $"{name}: {WebUtility.HtmlEncode(v.Name)}"));
        }
        // This stub produces no gift card sender or recipient lines. nopCommerce appends those for
        // gift card products.
        return string.Join("<br />", lines);
    }
}

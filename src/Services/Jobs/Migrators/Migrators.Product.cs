using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class ProductMigrator : EntityMigratorBase
{
    /* 
       OpenCart stores options as flat rows across several tables. 
       BuildOptions nests them: each option gets its settings, names and an array of its possible values.
     */
    protected static JsonArray BuildOptions(
      IEnumerable<OpenCartRow> options,
      ILookup<long, OpenCartRow> optionValues,
      IDictionary<long, OpenCartRow> catalog,
      IDictionary<long, JsonObject> optionNames,
      IDictionary<long, OpenCartRow> catalogValues,
      IDictionary<long, JsonObject> valueNames)
    {
        var result = new JsonArray();
        foreach (var option in options)
        {
            var optionId = option.Long("option_id");
            var objOption = OpenCartJson.Put(new JsonObject(), option,
                ("product_option_id", "product_option_id"),
                ("option_id", "option_id"),
                ("value", "value"),
                ("required", "required"));
            if (catalog.TryGetValue(optionId, out var cat))
            {
                objOption["type"] = cat.Str("type");
                objOption["sort_order"] = cat.Int("sort_order");
            }
            objOption["names"] = optionNames.TryGetValue(optionId, out var names) ? names.DeepClone() : new JsonObject();
            var values = new JsonArray();
            foreach (var value in optionValues[option.Long("product_option_id")])
            {
                var valueId = value.Long("option_value_id");
                var objV = OpenCartJson.Put(new JsonObject(), value,
                    ("product_option_value_id", "product_option_value_id"),
                    ("option_value_id", "option_value_id"),
                    ("quantity", "quantity"),
                    ("subtract", "subtract"),
                    ("price", "price"),
                    ("price_prefix", "price_prefix"),
                    ("points", "points"),
                    ("points_prefix", "points_prefix"),
                    ("weight", "weight"),
                    ("weight_prefix", "weight_prefix"));
                if (catalogValues.TryGetValue(valueId, out var cv))
                {
                    objV["sort_order"] = cv.Int("sort_order");
                    objV["optionId"] = cv.Str("option_id");
                    objV["image"] = cv.Str("image");
                }
                objV["names"] = valueNames.TryGetValue(valueId, out var valueNameSet) ? valueNameSet.DeepClone() : new JsonObject();
                values.Add(objV);
            }
            objOption["product_option_value"] = values;
            result.Add(objOption);
        }
        return result;
    }

    protected static JsonArray ToJsonArray(IEnumerable<long> ids) =>
      new(ids.Select(id => JsonValue.Create(id)).ToArray());
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Inspects an OpenCart database's prefix, discovers its tables and columns, and decides which
/// OpenCart schema family it belongs to (1.5.x / 2.x / 3.0.x / 4.0.x / 4.1.x).
/// </summary>
public class SchemaDetector
{
    private static readonly string[] ImportantTables =
    {
        "product", "category", "customer", "order", "manufacturer", "information",
        "coupon", "review", "product_option", "language", "url_alias", "setting",
        "custom_field", "order_status", "cart", "product_description", "category_description",
        "customer_group", "stock_status", "product_option_value", "store", "address", "product_discount",
        "order_product", "order_total", "information_description", "seo_url", "coupon_history"
    };

    public virtual async Task<SchemaInfo> DetectAsync(IOpenCartSource source, SchemaFamily familyOverride, CancellationToken cancellationToken)
    {
        var prefix = source.Prefix ?? string.Empty;
        var schema = new SchemaInfo { Prefix = prefix };

        // Server identification.
        var version = await source.ScalarAsync<string>("SELECT VERSION()", null, cancellationToken) ?? string.Empty;
        schema.ServerVersion = version;
        schema.IsMariaDb = version.Contains("MariaDB", StringComparison.OrdinalIgnoreCase);

        // Discover tables: strip the prefix and lowercase the names.
        const string tablesSql =
            "SELECT CAST(TABLE_NAME AS CHAR) AS TABLE_NAME FROM information_schema.TABLES " +
            "WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE @like ESCAPE '\\\\';";
        var tableRows = await source.QueryAsync(tablesSql, new Dictionary<string, object?> { ["like"] = LikePattern(prefix) }, cancellationToken);
        foreach (var row in tableRows)
        {
            var tableName = row.Str("TABLE_NAME") ?? string.Empty;
            if (!tableName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                continue;
            var stripped = tableName[prefix.Length..].ToLowerInvariant();
            schema.Tables.Add(stripped);
        }

        // Discover columns for the prefixed important tables.
        var tablesOfInterest = ImportantTables.Where(schema.HasTable).Select(table => prefix + table).ToList();
        if (tablesOfInterest.Any())
        {
            const string columnsSql =
                "SELECT CAST(TABLE_NAME AS CHAR) AS TABLE_NAME, CAST(COLUMN_NAME AS CHAR) AS COLUMN_NAME, " +
                "CAST(COLUMN_TYPE AS CHAR) AS COLUMN_TYPE FROM information_schema.COLUMNS " +
                "WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME IN (@tables);";
            var columnRows = await source.QueryAsync(columnsSql, new Dictionary<string, object?> { ["tables"] = tablesOfInterest }, cancellationToken);
            foreach (var row in columnRows)
            {
                var tableName = (row.Str("TABLE_NAME") ?? string.Empty).Substring(prefix.Length).ToLowerInvariant();
                if (!schema.Columns.TryGetValue(tableName, out var columns))
                {
                    columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    schema.Columns[tableName] = columns;
                }
                columns[row.Str("COLUMN_NAME") ?? string.Empty] = (row.Str("COLUMN_TYPE") ?? string.Empty).ToLowerInvariant();
            }
        }

        // Detect the schema family and apply any override.
        schema.DetectedFamily = DetectFamily(schema);
        schema.Family = familyOverride != SchemaFamily.Auto ? familyOverride : schema.DetectedFamily;

        if (schema.DetectedFamily == SchemaFamily.Auto)
        {
            var probedTables = await source.QueryAsync(
                "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE @like ESCAPE '\\\\';",
                new Dictionary<string, object?> { ["like"] = "%product" },
                cancellationToken);
            var suggested = probedTables
                .Select(row => row.Str("TABLE_NAME") ?? string.Empty)
                .Select(name => name[..(name.Length - "product".Length)])
                .FirstOrDefault(candidate => !string.Equals(candidate, prefix, StringComparison.OrdinalIgnoreCase));

            schema.PrefixSuggestion = suggested;
            var detected = string.Join(", ", schema.Tables.Take(10).Select(table => prefix + table));
            schema.Error = schema.Tables.Any()
                ? "Could not identify a supported OpenCart schema family automatically. Found tables: " + detected
                : "No table found with prefix '" + prefix + "'." +
                  (string.IsNullOrEmpty(suggested) ? string.Empty : " Did you mean '" + suggested + "'.");
        }

        return schema;
    }

    public static SchemaFamily DetectFamily(SchemaInfo schema)
    {
        // Not OpenCart at all.
        if (!schema.HasTable("setting") || !schema.HasTable("product"))
            return SchemaFamily.Auto;

        if (schema.HasTable("product") && schema.HasColumn("product", "store_id"))
        {
            if (!schema.HasTable("product_attribute_override"))
                return SchemaFamily.V41;
            return SchemaFamily.V40;
        }
        if (schema.HasTable("product") && schema.HasColumn("product", "ean"))
            return SchemaFamily.V30;
        if (schema.HasTable("product_description") && schema.HasColumn("product", "edate"))
            return SchemaFamily.V20;
        if (schema.HasTable("product_description") && schema.HasColumn("product", "date_available"))
            return SchemaFamily.V15;
        return SchemaFamily.Auto;
    }

    /// <summary>Escapes MySQL LIKE wildcards in the prefix so the LIKE below behaves as a STARTS WITH match.</summary>
    protected static string LikePattern(string prefix)
        => (prefix ?? string.Empty).Replace("\\", "\\\\", StringComparison.Ordinal).Replace("_", "\\_", StringComparison.Ordinal).Replace("%", "\\%", StringComparison.Ordinal) + "%";
}

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class SourceInfo
{
    public string Name { get; set; }
    public string Url { get; set; }
    public string SslUrl { get; set; }
    public string DefaultLanguageCode { get; set; }
    public int DefaultLanguageId { get; set; }
    public string DefaultCurrencyCode { get; set; }
    public decimal DefaultCurrencyValue { get; set; } = 1;
    public int WeightClassId { get; set; }
    public int LengthClassId { get; set; }
    public bool TaxEnabled { get; set; }
    public int DefaultCustomerGroupId { get; set; }
    public int DefaultOrderStatusId { get; set; }
    public IList<int> CompleteStatusIds { get; set; } = [];
    public IList<int> ProcessingStatusIds { get; set; } = [];
    public string TimeZone { get; set; }
    public bool SeoUrlEnabled { get; set; }
    public bool StockDisplay { get; set; }
    public bool StockCheckout { get; set; }
    public IList<SourceStore> Stores { get; set; } = [];
    public IList<SourceLanguage> Languages { get; set; } = [];
    public IList<SourceCurrency> Currencies { get; set; } = [];
    public IList<SourceMeasureClass> WeightClasses { get; set; } = [];
    public IList<SourceMeasureClass> LengthClasses { get; set; } = [];
    public IList<SourceNamedItem> TaxClasses { get; set; } = [];
    public IList<SourceNamedItem> StockStatuses { get; set; } = [];
    public IList<SourceNamedItem> OrderStatuses { get; set; } = [];
    public IList<SourceNamedItem> CustomerGroups { get; set; } = [];
    public IList<SourceCountry> Countries { get; set; } = [];
    public IList<SourceZone> Zones { get; set; } = [];
    public SchemaInfo Schema { get; set; }
    public SourcePing Ping { get; set; }
    public IList<ConnectionCountModel> Counts { get; set; } = [];

    private static IList<int> GetIdsFromDocument(JsonNode node)
    {
        if (node is null)
        {
            return [];
        }

        var text = node is JsonValue value && value.TryGetValue<string>(out var scalarText)
            ? scalarText
            : node.ToJsonString();
        return [.. PhpSerialized.ParseIds(text).Select(static id => (int)id)];
    }

    private static string GetConfigValue(JsonNode node)
    {
        if (node is null)
        {
            return null;
        }

        return node is JsonValue value && value.TryGetValue<string>(out var text)
            ? text
            : node.ToJsonString();
    }

    public SourceStore GetStore(int storeId)
    {
        return Stores.FirstOrDefault(store => store.Id == storeId);
    }

    public SourceLanguage GetLanguage(int languageId)
    {
        return Languages.FirstOrDefault(language => language.Id == languageId);
    }

    public SourceCountry GetCountry(int countryId)
    {
        return Countries.FirstOrDefault(country => country.Id == countryId);
    }

    public SourceZone GetZone(int zoneId)
    {
        return Zones.FirstOrDefault(zone => zone.Id == zoneId);
    }

    public string GetOrderStatusName(int statusId)
    {
        return OrderStatuses.FirstOrDefault(status => status.Id == statusId)?.Name ??
            $"#{statusId}";
    }

    public string GetCustomerGroupName(int groupId)
    {
        return CustomerGroups.FirstOrDefault(group => group.Id == groupId)?.Name ??
            $"#{groupId}";
    }

    public static bool TryResolveTimeZone(string id, out TimeZoneInfo timeZone)
    {
        timeZone = TimeZoneInfo.Utc;

        if (string.IsNullOrWhiteSpace(id))
        {
            return true;
        }

        id = id.Trim();

        if (TimeZoneInfo.TryFindSystemTimeZoneById(id, out var found))
        {
            timeZone = found;
            return true;
        }

        if (TimeZoneInfo.TryConvertIanaIdToWindowsId(id, out var windows) &&
            TimeZoneInfo.TryFindSystemTimeZoneById(windows, out found))
        {
            timeZone = found;
            return true;
        }

        if (TimeZoneInfo.TryConvertWindowsIdToIanaId(id, out var iana) &&
            TimeZoneInfo.TryFindSystemTimeZoneById(iana, out found))
        {
            timeZone = found;
            return true;
        }

        return false;
    }

    public static async Task<JsonObject> ReadDocumentAsync(
        IOpenCartSource source,
        SchemaInfo schema,
        OpenCartMigrationSettings settings,
        CancellationToken cancellationToken)
    {
        var config = new Dictionary<string, JsonNode>(StringComparer.OrdinalIgnoreCase);
        var defaultConfig = new Dictionary<string, JsonNode>(StringComparer.OrdinalIgnoreCase);
        var settingStoreId = Math.Max(0, settings.SourceStoreId);

        var settingRows = await source.QueryAsync(OpenCartQueries.Settings(schema),
            new Dictionary<string, object> { ["storeId"] = settingStoreId }, cancellationToken);

        foreach (var row in settingRows)
        {
            var key = row.Str("key");
            if (string.IsNullOrEmpty(key))
            {
                continue;
            }

            var parsed = PhpSerialized.ParseSetting(row.Str("value"), row.Bool("serialized"));
            config[key] = parsed?.DeepClone();
            if (row.Int("store_id") == 0)
            {
                defaultConfig[key] = parsed?.DeepClone();
            }
        }

        string Cfg(string key)
        {
            return config.TryGetValue(key, out var node) ? GetConfigValue(node) : null;
        }

        string CfgDefault(string key)
        {
            return defaultConfig.TryGetValue(key, out var node) ? GetConfigValue(node) : Cfg(key);
        }

        var defaultUrl = CfgDefault("config_url");
        if (string.IsNullOrWhiteSpace(defaultUrl))
        {
            defaultUrl = source.StoreRootUrl;
        }

        var storeRows = await source.QueryAsync(OpenCartQueries.Stores(schema), null, cancellationToken);
        var stores = new JsonArray
        {
            new JsonObject
            {
                ["id"] = 0,
                ["name"] = CfgDefault("config_name"),
                ["url"] = defaultUrl,
                ["ssl"] = CfgDefault("config_ssl")
            }
        };

        foreach (var row in storeRows.Where(row => row.Int("store_id") > 0))
        {
            stores.Add(OpenCartJson.Put(new JsonObject(), row,
                ("id", "store_id"), ("name", "name"), ("url", "url"), ("ssl", "ssl")));
        }

        var selectedStore = storeRows.FirstOrDefault(row => row.Int("store_id") == settingStoreId);

        var languageRows = await source.QueryAsync(
            "SELECT language_id, name, code, locale, sort_order, status FROM `{p}language` ORDER BY sort_order, name",
            null, cancellationToken);
        var languageCode = !string.IsNullOrWhiteSpace(settings.SourceLanguageCode)
            ? settings.SourceLanguageCode.Trim()
            : Cfg("config_language");
        var defaultLanguageRow = languageRows.FirstOrDefault(row =>
                string.Equals(row.Str("code"), languageCode, StringComparison.OrdinalIgnoreCase)) ??
            languageRows.FirstOrDefault(row =>
                string.Equals(row.Str("code"), Cfg("config_admin_language"), StringComparison.OrdinalIgnoreCase)) ??
            languageRows.FirstOrDefault(row => row.Bool("status")) ??
            languageRows.FirstOrDefault();
        var defaultLanguageId = defaultLanguageRow?.Int("language_id") ?? 1;

        var lang = new Dictionary<string, object> { ["langId"] = defaultLanguageId, ["lang"] = defaultLanguageId };

        var languages = new JsonArray();
        foreach (var row in languageRows)
        {
            languages.Add(OpenCartJson.Put(new JsonObject(), row,
                ("id", "language_id"), ("code", "code"), ("name", "name"), ("locale", "locale"),
                ("status", "status"), ("sortOrder", "sort_order")));
        }

        var result = new JsonObject
        {
            ["name"] = selectedStore?.Str("name") ?? Cfg("config_name"),
            ["url"] = selectedStore?.Str("url") ?? defaultUrl,
            ["ssl"] = selectedStore?.Str("ssl") ?? CfgDefault("config_ssl"),
            ["languageCode"] = defaultLanguageRow?.Str("code") ?? languageCode,
            ["languageId"] = defaultLanguageId,
            ["currency"] = CfgDefault("config_currency"),
            ["weight"] = int.TryParse(Cfg("config_weight_class_id"), out var weight) ? weight : 0,
            ["length"] = int.TryParse(Cfg("config_length_class_id"), out var length) ? length : 0,
            ["tax"] = Cfg("config_tax") == "1",
            ["location"] = int.TryParse(Cfg("config_tax_default"), out var taxLocation) ? taxLocation : 1,
            ["customerGroup"] = int.TryParse(Cfg("config_customer_group_id"), out var customerGroup) ? customerGroup : 1,
            ["orderCompleteStatuses"] = new JsonArray(GetIdsFromDocument(
                config.GetValueOrDefault("config_complete_status") ??
                config.GetValueOrDefault("config_complete_status_id")).Select(static id => (JsonNode)id).ToArray()),
            ["orderProcessingStatuses"] = new JsonArray(GetIdsFromDocument(
                config.GetValueOrDefault("config_processing_status")).Select(static id => (JsonNode)id).ToArray()),
            ["orderStatus"] = Cfg("config_order_status_id"),
            ["stockDisplay"] = Cfg("config_stock_display") == "1",
            ["checkout"] = int.TryParse(Cfg("config_stock_checkout"), out var stockCheckout) && stockCheckout != 0,
            ["timeZone"] = Cfg("config_timezone"),
            ["seo"] = int.TryParse(Cfg("config_seo_url"), out var seoUrl) && seoUrl != 0,
            ["stores"] = stores,
            ["languages"] = languages
        };

        result["currencies"] = await AllAsync(
            "SELECT currency_id, code, title, value, status, symbol_left, symbol_right, decimal_place FROM `{p}currency` ORDER BY code",
            null, ("id", "currency_id"), ("code", "code"), ("title", "title"), ("value", "value"), ("status", "status"),
            ("symbolLeft", "symbol_left"), ("symbolRight", "symbol_right"), ("decimalPlace", "decimal_place"));

        result["weightClasses"] = await AllAsync(
            "SELECT wc.weight_class_id, wc.value, wcd.title, wcd.unit FROM `{p}weight_class` wc LEFT JOIN `{p}weight_class_description` wcd ON wcd.weight_class_id = wc.weight_class_id AND wcd.language_id = @langId ORDER BY wc.weight_class_id",
            lang, ("id", "weight_class_id"), ("value", "value"), ("title", "title"), ("unit", "unit"));

        result["lengthClasses"] = await AllAsync(
            "SELECT lc.length_class_id, lc.value, lcd.title, lcd.unit FROM `{p}length_class` lc LEFT JOIN `{p}length_class_description` lcd ON lcd.length_class_id = lc.length_class_id AND lcd.language_id = @langId ORDER BY lc.length_class_id",
            lang, ("id", "length_class_id"), ("value", "value"), ("title", "title"), ("unit", "unit"));

        result["taxClassesAll"] = await AllAsync(
            "SELECT tax_class_id, title FROM `{p}tax_class` ORDER BY title",
            null, ("id", "tax_class_id"), ("name", "title"));

        result["stockStatuses"] = await AllAsync(
            "SELECT stock_status_id, name FROM `{p}stock_status` WHERE language_id = @langId ORDER BY name",
            lang, ("id", "stock_status_id"), ("name", "name"));

        result["orderStatuses"] = await AllAsync(
            "SELECT order_status_id, name FROM `{p}order_status` WHERE language_id = @langId ORDER BY name",
            lang, ("id", "order_status_id"), ("name", "name"));

        result["customerGroupsAll"] = await AllAsync(
            OpenCartQueries.CustomerGroups(schema),
            lang, ("id", "customer_group_id"), ("name", "name"), ("sortOrder", "sort_order"));

        result["countries"] = await AllAsync(
            OpenCartQueries.Countries(schema),
            lang, ("id", "country_id"), ("name", "name"), ("iso2", "iso_code_2"),
            ("iso3", "iso_code_3"), ("status", "status"));

        result["zones"] = await AllAsync(
            OpenCartQueries.Zones(schema),
            lang, ("id", "zone_id"), ("countryId", "country_id"), ("name", "name"), ("code", "code"),
            ("status", "status"));

        return result;

        async Task<JsonArray> AllAsync(string sql, Dictionary<string, object> parameters, params (string Path, string Column)[] map)
        {
            var array = new JsonArray();
            var rows = await source.QueryAsync(sql, parameters, cancellationToken);

            foreach (var row in rows)
            {
                array.Add(OpenCartJson.Put(new JsonObject(), row, map));
            }

            return array;
        }
    }

    public static SourceInfo Parse(JsonElement document)
    {
        var source = new SourceInfo
        {
            Name = OpenCartJson.Str(document, "name"),
            Url = OpenCartJson.Str(document, "url"),
            SslUrl = OpenCartJson.Str(document, "ssl"),
            DefaultLanguageCode = OpenCartJson.Str(document, "languageCode"),
            DefaultLanguageId = OpenCartJson.Int(document, "languageId") ?? 1,
            DefaultCurrencyCode = OpenCartJson.Str(document, "currency"),
            WeightClassId = OpenCartJson.Int(document, "weight") ?? 0,
            LengthClassId = OpenCartJson.Int(document, "length") ?? 0,
            TaxEnabled = OpenCartJson.Bool(document, "tax"),
            DefaultCustomerGroupId = OpenCartJson.Int(document, "customerGroup") ?? 1,
            DefaultOrderStatusId = OpenCartJson.Int(document, "orderStatus") ?? 1,
            CompleteStatusIds = [.. OpenCartJson.Ids(document, "orderCompleteStatuses").Select(id => (int)id)],
            ProcessingStatusIds = [.. OpenCartJson.Ids(document, "orderProcessingStatuses").Select(id => (int)id)],
            TimeZone = OpenCartJson.Str(document, "timeZone"),
            SeoUrlEnabled = OpenCartJson.Bool(document, "seo"),
            StockDisplay = OpenCartJson.Bool(document, "stockDisplay"),
            StockCheckout = OpenCartJson.Bool(document, "checkout")
        };

        foreach (var item in OpenCartJson.Arr(document, "stores"))
        {
            source.Stores.Add(new SourceStore
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Name = HtmlHelper.Decode(OpenCartJson.Str(item, "name")),
                Url = OpenCartJson.Str(item, "url"),
                SslUrl = OpenCartJson.Str(item, "ssl")
            });
        }

        foreach (var item in OpenCartJson.Arr(document, "languages"))
        {
            source.Languages.Add(new SourceLanguage
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Code = OpenCartJson.Str(item, "code"),
                Name = HtmlHelper.Decode(OpenCartJson.Str(item, "name")),
                Locale = OpenCartJson.Str(item, "locale"),
                Status = OpenCartJson.Bool(item, "status"),
                IsDefault = (OpenCartJson.Int(item, "id") ?? 0) == source.DefaultLanguageId
            });
        }

        foreach (var item in OpenCartJson.Arr(document, "currencies"))
        {
            source.Currencies.Add(new SourceCurrency
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Code = OpenCartJson.Str(item, "code"),
                Title = HtmlHelper.Decode(OpenCartJson.Str(item, "title")),
                Value = OpenCartJson.Dec(item, "value") ?? 1,
                Status = OpenCartJson.Bool(item, "status")
            });
        }

        var defaultCurrency = source.Currencies.FirstOrDefault(currency =>
            string.Equals(currency.Code, source.DefaultCurrencyCode, StringComparison.OrdinalIgnoreCase));
        source.DefaultCurrencyValue = defaultCurrency?.Value is { } currencyValue && currencyValue > 0
            ? defaultCurrency.Value
            : 1;

        foreach (var item in OpenCartJson.Arr(document, "weightClasses"))
        {
            source.WeightClasses.Add(new SourceMeasureClass
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Value = OpenCartJson.Dec(item, "value") ?? 1,
                Title = HtmlHelper.Decode(OpenCartJson.Str(item, "title")),
                Unit = HtmlHelper.Decode(OpenCartJson.Str(item, "unit"))
            });
        }

        foreach (var item in OpenCartJson.Arr(document, "lengthClasses"))
        {
            source.LengthClasses.Add(new SourceMeasureClass
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Value = OpenCartJson.Dec(item, "value") ?? 1,
                Title = HtmlHelper.Decode(OpenCartJson.Str(item, "title")),
                Unit = HtmlHelper.Decode(OpenCartJson.Str(item, "unit"))
            });
        }

        foreach (var item in OpenCartJson.Arr(document, "taxClassesAll"))
        {
            source.TaxClasses.Add(new SourceNamedItem
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Name = HtmlHelper.Decode(OpenCartJson.Str(item, "name"))
            });
        }

        foreach (var item in OpenCartJson.Arr(document, "stockStatuses"))
        {
            source.StockStatuses.Add(new SourceNamedItem
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Name = HtmlHelper.Decode(OpenCartJson.Str(item, "name"))
            });
        }

        foreach (var item in OpenCartJson.Arr(document, "orderStatuses"))
        {
            source.OrderStatuses.Add(new SourceNamedItem
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Name = HtmlHelper.Decode(OpenCartJson.Str(item, "name"))
            });
        }

        foreach (var item in OpenCartJson.Arr(document, "customerGroupsAll"))
        {
            source.CustomerGroups.Add(new SourceNamedItem
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Name = HtmlHelper.Decode(OpenCartJson.Str(item, "name")),
                SortOrder = OpenCartJson.Int(item, "sortOrder") ?? 0
            });
        }

        foreach (var item in OpenCartJson.Arr(document, "countries"))
        {
            source.Countries.Add(new SourceCountry
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                Name = HtmlHelper.Decode(OpenCartJson.Str(item, "name")),
                IsoCode2 = OpenCartJson.Str(item, "iso2")?.Trim().ToUpperInvariant(),
                IsoCode3 = OpenCartJson.Str(item, "iso3")?.Trim().ToUpperInvariant(),
                Status = OpenCartJson.Bool(item, "status")
            });
        }

        foreach (var item in OpenCartJson.Arr(document, "zones"))
        {
            source.Zones.Add(new SourceZone
            {
                Id = OpenCartJson.Int(item, "id") ?? 0,
                CountryId = OpenCartJson.Int(item, "countryId") ?? 0,
                Name = HtmlHelper.Decode(OpenCartJson.Str(item, "name")),
                Code = OpenCartJson.Str(item, "code")?.Trim(),
                Status = OpenCartJson.Bool(item, "status")
            });
        }

        return source;
    }

    public static async Task<IList<ConnectionCountModel>> ReadCountsAsync(
        IOpenCartSource source,
        SchemaInfo schema,
        OpenCartMigrationSettings settings,
        TimeZoneInfo timeZone,
        CancellationToken cancellationToken)
    {
        var storeFilter = settings.SourceStoreId >= 0;
        var parameters = new Dictionary<string, object> { ["store"] = settings.SourceStoreId };
        var fromDate = OpenCartJson.FromUtc(settings.OrdersFromDateUtc, timeZone);
        var toDate = OpenCartJson.FromUtc(settings.OrdersToDateUtc, timeZone);

        if (fromDate.HasValue)
        {
            parameters["from_date"] = fromDate.Value;
        }

        if (toDate.HasValue)
        {
            parameters["to_date"] = toDate.Value;
        }

        var counts = new List<ConnectionCountModel>();

        async Task CountAsync(MigrationStepType step, params string[] sqls)
        {
            var item = new ConnectionCountModel
            {
                StepTypeId = (int)step,
                Name = step.ToString()
            };

            try
            {
                var total = 0L;

                foreach (var sql in sqls.Where(sql => !string.IsNullOrEmpty(sql)))
                {
                    total += await source.ScalarAsync<long>(sql, parameters, cancellationToken);
                }

                item.Count = (int)Math.Min(int.MaxValue, total);
            }
            catch (OpenCartSourceException exception)
            {
                item.Error = exception.Message;
            }

            counts.Add(item);
        }

        await CountAsync(MigrationStepType.Localization,
            OpenCartQueries.CountTable("currency"), OpenCartQueries.CountTable("country"));
        await CountAsync(MigrationStepType.Categories, OpenCartQueries.CountCategories(storeFilter));
        await CountAsync(MigrationStepType.Manufacturers, OpenCartQueries.CountManufacturers(schema, storeFilter));
        await CountAsync(MigrationStepType.Options, OpenCartQueries.CountTable("option"));
        await CountAsync(MigrationStepType.Attributes,
            OpenCartQueries.CountTable("attribute_group"), OpenCartQueries.CountTable("attribute"),
            schema.HasFilters ? OpenCartQueries.CountTable("filter_group") : null,
            schema.HasFilters ? OpenCartQueries.CountTable("filter") : null);
        await CountAsync(MigrationStepType.Products, OpenCartQueries.CountProducts(storeFilter));
        await CountAsync(MigrationStepType.Customers, OpenCartQueries.CountCustomers(storeFilter));
        await CountAsync(MigrationStepType.Coupons, schema.HasCoupon ? OpenCartQueries.CountTable("coupon") : null);
        await CountAsync(MigrationStepType.Vouchers, schema.HasVoucher ? OpenCartQueries.CountTable("voucher") : null);
        await CountAsync(MigrationStepType.Orders, OpenCartQueries.CountOrders(storeFilter,
            settings.ImportMissingOrders, fromDate.HasValue, toDate.HasValue));
        await CountAsync(MigrationStepType.Returns, schema.HasReturn ? OpenCartQueries.CountTable("return") : null);
        await CountAsync(MigrationStepType.Reviews,
            schema.HasReview ? OpenCartQueries.CountReviews(!settings.ImportUnapprovedReviews) : null);
        await CountAsync(MigrationStepType.Information, OpenCartQueries.CountInformation(schema, storeFilter));
        await CountAsync(MigrationStepType.SeoUrls, OpenCartQueries.CountSeoUrls(schema));

        return counts;
    }
}

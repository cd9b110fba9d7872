using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

public static class OpenCartQueries
{
    #region configuration references

    public const string Languages = "SELECT language_id, name, code, locale, status, sort_order FROM `{p}language` ORDER BY sort_order, language_id";
    public const string Currencies = "SELECT currency_id, title, code, symbol_left, symbol_right, decimal_place, value, status FROM `{p}currency` ORDER BY currency_id";
    public const string WeightClasses = "SELECT wc.weight_class_id, wc.value, wcd.title, wcd.unit FROM `{p}weight_class` wc LEFT JOIN `{p}weight_class_description` wcd ON wcd.weight_class_id = wc.weight_class_id AND wcd.language_id = @lang ORDER BY wc.weight_class_id";
    public const string LengthClasses = "SELECT lc.length_class_id, lc.value, lcd.title, lcd.unit FROM `{p}length_class` lc LEFT JOIN `{p}length_class_description` lcd ON lcd.length_class_id = lc.length_class_id AND lcd.language_id = @lang ORDER BY lc.length_class_id";
    public const string TaxClasses = "SELECT tax_class_id, title, description FROM `{p}tax_class` ORDER BY tax_class_id";
    public const string StockStatuses = "SELECT stock_status_id, name FROM `{p}stock_status` WHERE language_id = @lang ORDER BY stock_status_id";
    public const string OrderStatuses = "SELECT order_status_id, name FROM `{p}order_status` WHERE language_id = @lang ORDER BY order_status_id";

    public const string FirstProductImage = "SELECT image FROM `{p}product` WHERE image IS NOT NULL AND image <> '' AND image NOT LIKE '%no\\_image%' AND image NOT LIKE '%placeholder%' ORDER BY product_id LIMIT 1";
    public const string CountMissingOrders = "SELECT COUNT(*) FROM `{p}order` WHERE order_status_id = 0";
    public const string CountVariants = "SELECT COUNT(*) FROM `{p}product` WHERE master_id > 0";

    #endregion

    public const string CategoryPaths = "SELECT category_id, path_id, `level` FROM `{p}category_path` WHERE category_id IN (@ids) ORDER BY category_id, `level`";
    public const string CategoryStores = "SELECT category_id, store_id FROM `{p}category_to_store` WHERE category_id IN (@ids)";
    public const string CategoryParents = "SELECT category_id, parent_id FROM `{p}category`";
    public const string ManufacturerStores = "SELECT manufacturer_id, store_id FROM `{p}manufacturer_to_store` WHERE manufacturer_id IN (@ids)";
    public const string OptionPage = "SELECT o.option_id, o.type, o.sort_order FROM `{p}option` o WHERE o.option_id > @last ORDER BY o.option_id LIMIT @n";
    public const string OptionDescriptions = "SELECT option_id, language_id, name FROM `{p}option_description` WHERE option_id IN (@ids)";
    public const string OptionValues = "SELECT ov.option_value_id, ov.option_id, ov.image, ov.sort_order FROM `{p}option_value` ov WHERE ov.option_id IN (@ids) ORDER BY ov.sort_order, ov.option_value_id";
    public const string OptionValueDescriptions = "SELECT option_value_id, option_id, language_id, name FROM `{p}option_value_description` WHERE option_id IN (@ids)";
    public const string AttributeGroupPage = "SELECT ag.attribute_group_id, ag.sort_order FROM `{p}attribute_group` ag WHERE ag.attribute_group_id > @last ORDER BY ag.attribute_group_id LIMIT @n";
    public const string AttributeGroupDescriptions = "SELECT attribute_group_id, language_id, name FROM `{p}attribute_group_description` WHERE attribute_group_id IN (@ids)";
    public const string AttributePage = "SELECT a.attribute_id, a.attribute_group_id, a.sort_order FROM `{p}attribute` a WHERE a.attribute_id > @last ORDER BY a.attribute_id LIMIT @n";
    public const string AttributeDescriptions = "SELECT attribute_id, language_id, name FROM `{p}attribute_description` WHERE attribute_id IN (@ids)";
    public const string FilterGroupPage = "SELECT fg.filter_group_id, fg.sort_order FROM `{p}filter_group` fg WHERE fg.filter_group_id > @last ORDER BY fg.filter_group_id LIMIT @n";
    public const string FilterGroupDescriptions = "SELECT filter_group_id, language_id, name FROM `{p}filter_group_description` WHERE filter_group_id IN (@ids)";
    public const string FilterPage = "SELECT f.filter_id, f.filter_group_id, f.sort_order FROM `{p}filter` f WHERE f.filter_id > @last ORDER BY f.filter_id LIMIT @n";
    public const string FilterDescriptions = "SELECT filter_id, language_id, name FROM `{p}filter_description` WHERE filter_id IN (@ids)";
    public const string ProductImages = "SELECT product_image_id, product_id, image, sort_order FROM `{p}product_image` WHERE product_id IN (@ids) ORDER BY product_id, sort_order, product_image_id";
    public const string ProductCategories = "SELECT product_id, category_id FROM `{p}product_to_category` WHERE product_id IN (@ids)";
    public const string ProductStores = "SELECT product_id, store_id FROM `{p}product_to_store` WHERE product_id IN (@ids)";
    public const string ProductRelated = "SELECT product_id, related_id FROM `{p}product_related` WHERE product_id IN (@ids)";
    public const string ProductOptionValues = "SELECT pov.product_option_value_id, pov.product_option_id, pov.product_id, pov.option_id, pov.option_value_id, pov.quantity, pov.subtract, pov.price, pov.price_prefix, pov.points, pov.points_prefix, pov.weight, pov.weight_prefix FROM `{p}product_option_value` pov WHERE pov.product_id IN (@ids) ORDER BY pov.product_option_id, pov.product_option_value_id";
    public const string ProductAttributes = "SELECT product_id, attribute_id, language_id, `text` FROM `{p}product_attribute` WHERE product_id IN (@ids)";
    public const string ProductFilters = "SELECT product_id, filter_id FROM `{p}product_filter` WHERE product_id IN (@ids)";
    public const string ProductSpecials = "SELECT product_special_id, product_id, customer_group_id, priority, price, date_start, date_end FROM `{p}product_special` WHERE product_id IN (@ids) ORDER BY product_id, priority, product_special_id";
    public const string ProductDownloads = "SELECT ptd.product_id, d.download_id, d.filename, d.mask, d.date_added, dd.name FROM `{p}product_to_download` ptd INNER JOIN `{p}download` d ON d.download_id = ptd.download_id LEFT JOIN `{p}download_description` dd ON dd.download_id = d.download_id AND dd.language_id = @lang WHERE ptd.product_id IN (@ids)";
    public const string ProductRecurring = "SELECT product_id, recurring_id AS plan_id, customer_group_id FROM `{p}product_recurring` WHERE product_id IN (@ids)";
    public const string ProductProfiles = "SELECT product_id, profile_id AS plan_id, customer_group_id FROM `{p}product_profile` WHERE product_id IN (@ids)";
    public const string ProductSubscriptions = "SELECT product_id, subscription_plan_id AS plan_id, customer_group_id FROM `{p}product_subscription` WHERE product_id IN (@ids)";
    public const string ProductTags = "SELECT product_id, language_id, tag FROM `{p}product_tag` WHERE product_id IN (@ids)";
    public const string CustomerWishlists = "SELECT customer_id, product_id, date_added FROM `{p}customer_wishlist` WHERE customer_id IN (@ids)";
    public const string CustomerRewards = "SELECT customer_reward_id, customer_id, order_id, description, points, date_added FROM `{p}customer_reward` WHERE customer_id IN (@ids) ORDER BY customer_reward_id";
    public const string CustomerOrderCounts = "SELECT customer_id, COUNT(*) AS orders FROM `{p}order` WHERE customer_id IN (@ids) AND order_status_id > 0 GROUP BY customer_id";
    public const string CouponPage = "SELECT c.coupon_id, c.name, c.code, c.type, c.discount, c.logged, c.shipping, c.total, c.date_start, c.date_end, c.uses_total, c.uses_customer, c.status, c.date_added FROM `{p}coupon` c WHERE c.coupon_id > @last ORDER BY c.coupon_id LIMIT @n";
    public const string CouponProducts = "SELECT coupon_id, product_id FROM `{p}coupon_product` WHERE coupon_id IN (@ids)";
    public const string CouponCategories = "SELECT coupon_id, category_id FROM `{p}coupon_category` WHERE coupon_id IN (@ids)";
    public const string VoucherPage = "SELECT v.voucher_id, v.order_id, v.code, v.from_name, v.from_email, v.to_name, v.to_email, v.voucher_theme_id, v.message, v.amount, v.status, v.date_added, o.order_status_id FROM `{p}voucher` v LEFT JOIN `{p}order` o ON o.order_id = v.order_id WHERE v.voucher_id > @last ORDER BY v.voucher_id LIMIT @n";
    public const string VoucherUsage = "SELECT voucher_id, SUM(amount) AS used FROM `{p}voucher_history` WHERE voucher_id IN (@ids) GROUP BY voucher_id";
    public const string OrderOptions = "SELECT order_option_id, order_id, order_product_id, product_option_id, product_option_value_id, name, `value`, `type` FROM `{p}order_option` WHERE order_id IN (@ids) ORDER BY order_id, order_option_id";
    public const string OrderHistory = "SELECT order_history_id, order_id, order_status_id, notify, comment, date_added FROM `{p}order_history` WHERE order_id IN (@ids) ORDER BY order_id, date_added, order_history_id";
    public const string OrderCoupons = "SELECT coupon_history_id, coupon_id, order_id, customer_id, amount, date_added FROM `{p}coupon_history` WHERE order_id IN (@ids)";
    public const string OrderVouchers = "SELECT voucher_history_id, voucher_id, order_id, amount, date_added FROM `{p}voucher_history` WHERE order_id IN (@ids)";
    public const string ReturnPage = "SELECT r.return_id, r.order_id, r.product_id, r.customer_id, r.firstname, r.lastname, r.email, r.telephone, r.product, r.model, r.quantity, r.opened, r.return_reason_id, r.return_action_id, r.return_status_id, r.comment, r.date_ordered, r.date_added, r.date_modified FROM `{p}return` r WHERE r.return_id > @last ORDER BY r.return_id LIMIT @n";
    public const string ReturnHistory = "SELECT return_history_id, return_id, return_status_id, notify, comment, date_added FROM `{p}return_history` WHERE return_id IN (@ids) ORDER BY return_id, date_added, return_history_id";
    public const string ReturnReasons = "SELECT return_reason_id, name FROM `{p}return_reason` WHERE language_id = @lang";
    public const string ReturnActions = "SELECT return_action_id, name FROM `{p}return_action` WHERE language_id = @lang";
    public const string ReturnStatuses = "SELECT return_status_id, name FROM `{p}return_status` WHERE language_id = @lang";
    public const string InformationStores = "SELECT information_id, store_id FROM `{p}information_to_store` WHERE information_id IN (@ids)";
    public const string SeoUrlIdColumn = "seo_url_id";

    public static string Col(SchemaInfo schema, string table, string column, string alias = null, string fallback = "NULL", string name = null)
    {
        name = name ?? column;
        return schema.HasColumn(table, column)
            ? string.IsNullOrEmpty(alias) ? $"`{column}` AS `{name}`" : $"{alias}.`{column}` AS `{name}`"
            : $"{fallback} AS `{name}`";
    }

    public static string StoreJoin(bool filter, string table, string idColumn, string alias) =>
        filter ? $" INNER JOIN `{{p}}{table}` st ON st.`{idColumn}` = {alias}.`{idColumn}` AND st.store_id = @store" : string.Empty;

    public static (string Name, string Join) LocalName(bool hasDescription, string table, string alias) =>
        hasDescription
            ? ("ld.name AS name", $" LEFT JOIN `{{p}}{table}_description` ld ON ld.{table}_id = {alias}.{table}_id AND ld.language_id = @lang")
            : (alias + ".name", string.Empty);

    public static string Settings(SchemaInfo schema) => $"SELECT `store_id`, `{schema.SettingKeyColumn}` AS `key`, `value` FROM `{{p}}setting`";
    public static string Stores(SchemaInfo schema) => $"SELECT store_id, name, url, {Col(schema, "store", "ssl", null, "NULL")} FROM `{{p}}store` ORDER BY store_id";
    public static string CustomerGroups(SchemaInfo schema) => schema.HasCustomerGroupDescription
        ? "SELECT cg.customer_group_id, cgd.name, cg.approval FROM `{p}customer_group` cg LEFT JOIN `{p}customer_group_description` cgd ON cgd.customer_group_id = cg.customer_group_id AND cgd.language_id = @lang ORDER BY cg.customer_group_id"
        : "SELECT customer_group_id, NULL AS name, approval FROM `{p}customer_group` ORDER BY customer_group_id";
    public static string Countries(SchemaInfo schema)
    {
        var local = LocalName(schema.HasCountryDescription, "country", "c");
        return $"SELECT c.country_id, {local.Name}, c.iso_code_2, c.iso_code_3, c.status FROM `{{p}}country` c{local.Join} ORDER BY name";
    }

    public static string Zones(SchemaInfo schema)
    {
        var local = LocalName(schema.HasZoneDescription, "zone", "z");
        return $"SELECT z.zone_id, z.country_id, {local.Name}, z.code, z.status FROM `{{p}}zone` z{local.Join} ORDER BY country_id, name";
    }

    public static string CountProducts(bool storeFilter) => $"SELECT COUNT(*) FROM `{{p}}product` p{StoreJoin(storeFilter, "product_to_store", "product_id", "p")}";
    public static string CountCategories(bool storeFilter) => $"SELECT COUNT(*) FROM `{{p}}category` c{StoreJoin(storeFilter, "category_to_store", "category_id", "c")}";
    public static string CountManufacturers(SchemaInfo schema, bool storeFilter) => $"SELECT COUNT(*) FROM `{{p}}manufacturer` m{StoreJoin(storeFilter && schema.HasManufacturerToStore, "manufacturer_to_store", "manufacturer_id", "m")}";
    public static string CountInformation(SchemaInfo schema, bool storeFilter) => $"SELECT COUNT(*) FROM `{{p}}information` i{StoreJoin(storeFilter && schema.HasInformationToStore, "information_to_store", "information_id", "i")}";
    public static string CountCustomers(bool storeFilter) => $"SELECT COUNT(*) FROM `{{p}}customer` c{(storeFilter ? " WHERE c.store_id = @store" : string.Empty)}";
    public static string CountOrders(bool storeFilter, bool includeMissing, bool fromDate, bool toDate) =>
        $"SELECT COUNT(*) FROM `{{p}}order` o WHERE o.order_status_id {(includeMissing ? ">= 0" : "> 0")}{(storeFilter ? " AND o.store_id = @store" : string.Empty)}{(fromDate ? " AND o.date_added >= @from_date" : string.Empty)}{(toDate ? " AND o.date_added <= @to_date" : string.Empty)}";
    public static string CountTable(string table) => "SELECT COUNT(*) FROM `{p}" + table + "`";
    public static string CountReviews(bool approvedOnly) => "SELECT COUNT(*) FROM `{p}review`" + (approvedOnly ? " WHERE status = 1" : string.Empty);
    public static string CountSeoUrls(SchemaInfo schema) => schema.HasSeoUrl
        ? "SELECT COUNT(*) FROM `{p}seo_url` WHERE keyword <> ''"
        : "SELECT 0";

    public static string CountRecurringProducts(SchemaInfo schema)
    {
        var parts = new List<string>();
        if (schema.HasRecurring) parts.Add("SELECT product_id FROM `{p}product_recurring`");
        if (schema.HasProfile) parts.Add("SELECT product_id FROM `{p}product_profile`");
        if (schema.HasSubscription) parts.Add("SELECT product_id FROM `{p}product_subscription`");
        return parts.Any() ? $"SELECT COUNT(*) FROM (SELECT DISTINCT product_id FROM ({string.Join(" UNION ", parts)}) x) x" : null;
    }

    public static string UsedCountries(SchemaInfo schema)
    {
        var local = LocalName(schema.HasCountryDescription, "country", "c");
        return $"SELECT c.country_id, {local.Name}, c.iso_code_2, c.iso_code_3 FROM `{{p}}country` c{local.Join} WHERE EXISTS(SELECT 1 FROM `{{p}}address` a WHERE a.country_id=c.country_id) OR EXISTS(SELECT 1 FROM `{{p}}order` o WHERE o.shipping_country_id=c.country_id OR o.payment_country_id=c.country_id) ORDER BY name";
    }

    public static string UsedZones(SchemaInfo schema)
    {
        var local = LocalName(schema.HasZoneDescription, "zone", "z");
        return $"SELECT z.zone_id, z.country_id, {local.Name}, z.code FROM `{{p}}zone` z{local.Join} WHERE EXISTS(SELECT 1 FROM `{{p}}address` a WHERE a.zone_id=z.zone_id) OR EXISTS(SELECT 1 FROM `{{p}}order` o WHERE o.shipping_zone_id=z.zone_id OR o.payment_zone_id=z.zone_id) ORDER BY name";
    }

    public static string Keywords(SchemaInfo schema, string key) => schema.HasSeoUrlKey
        ? "SELECT store_id, language_id, `value` AS entity_id, keyword FROM `{p}seo_url` WHERE `key` = @key AND `value` IN (@ids) AND keyword <> ''"
        : schema.HasSeoUrl ? "SELECT store_id, language_id, SUBSTRING(`query`, LOCATE('=', `query`) + 1) AS entity_id, keyword FROM `{p}seo_url` WHERE `query` IN (@queries) AND keyword <> ''"
        : "SELECT 0 AS store_id, @default_lang AS language_id, SUBSTRING(`query`, LOCATE('=', `query`) + 1) AS entity_id, keyword FROM `{p}url_alias` WHERE `query` IN (@queries) AND keyword <> ''";
    public static Dictionary<string, object> KeywordParameters(SchemaInfo schema, string key, IEnumerable<long> ids, int defaultLanguageId)
    {
        var values = ids.Distinct().ToList();
        if (!schema.HasSeoUrlKey)
            return new Dictionary<string, object> { ["queries"] = values.Select(id => key + "=" + id).ToList(), ["default_lang"] = defaultLanguageId };
        return new Dictionary<string, object> { ["key"] = key, ["ids"] = values.Select(id => id.ToString()).ToList(), ["default_lang"] = defaultLanguageId };
    }

    public static string CategoryPage(SchemaInfo schema, bool storeFilter) =>
        $"SELECT c.category_id, c.parent_id, c.image, c.sort_order, {Col(schema, "category", "type", "c", "'C'")}, {Col(schema, "category", "column", "c", "1")}, {Col(schema, "category", "status", "c", "1")}, {Col(schema, "category", "date_added", "c", "NULL")}, {Col(schema, "category", "date_modified", "c", "NULL")}, {Col(schema, "category", "top", "c", "0")} FROM `{{p}}category` c{StoreJoin(storeFilter, "category_to_store", "category_id", "c")} WHERE c.category_id > @last ORDER BY c.category_id LIMIT @n";
    public static string CategoryDescriptions(SchemaInfo schema) =>
        $"SELECT category_id, language_id, name, description, {Col(schema, "category_description", "meta_title", null, "''")}, {Col(schema, "category_description", "meta_description")}, {Col(schema, "category_description", "meta_keyword")} FROM `{{p}}category_description` WHERE category_id IN (@ids)";
    public static string ManufacturerPage(SchemaInfo schema, bool storeFilter) => $"SELECT m.manufacturer_id, m.name, m.image, m.sort_order FROM `{{p}}manufacturer` m{StoreJoin(storeFilter && schema.HasManufacturerToStore, "manufacturer_to_store", "manufacturer_id", "m")} WHERE m.manufacturer_id > @last ORDER BY m.manufacturer_id LIMIT @n";

    public static string ProductPage(SchemaInfo schema, bool storeFilter) =>
        "SELECT p.product_id, " +
        $"{Col(schema, "product", "sku", "p")}, {Col(schema, "product", "upc", "p")}, {Col(schema, "product", "ean", "p")}, " +
        $"p.model, {Col(schema, "product", "mpn", "p")}, {Col(schema, "product", "quantity", "p")}, {Col(schema, "product", "stock_status_id", "p")}, {Col(schema, "product", "shipping", "p")}, " +
        $"{Col(schema, "product", "length", "p")}, {Col(schema, "product", "width", "p")}, {Col(schema, "product", "height", "p")}, p.weight, p.weight_class_id, p.length_class_id, " +
        "COALESCE(p.manufacturer_id, 0) AS manufacturer_id, p.image, p.price, p.tax_class_id, p.subtract, p.minimum, p.sort_order, " +
        Col(schema, "product", "status", "p") +
        $", {Col(schema, "product", "jan", "p")}, {Col(schema, "product", "isbn", "p")}, {Col(schema, "product", "location", "p")}, {Col(schema, "product", "points", "p")}, {Col(schema, "product", "viewed", "p")}, {Col(schema, "product", "date_available", "p")}, {Col(schema, "product", "date_added", "p")}, {Col(schema, "product", "date_modified", "p")}" +
        " FROM `{p}product` p" + StoreJoin(storeFilter, "product_to_store", "product_id", "p") + " WHERE p.product_id > @last ORDER BY p.product_id LIMIT @n";
    public static string ProductDescriptions(SchemaInfo schema) => $"SELECT product_id, language_id, name, {Col(schema, "product_description", "tag")}, {Col(schema, "product_description", "description", null, "''")}, {Col(schema, "product_description", "meta_title", null, "''")}, {Col(schema, "product_description", "meta_description")}, {Col(schema, "product_description", "meta_keyword")} FROM `{{p}}product_description` WHERE product_id IN (@ids)";
    public static string ProductOptions(SchemaInfo schema) => "SELECT product_option_id, product_id, option_id, required, " + Col(schema, "product_option", "value") + " FROM `{p}product_option` WHERE product_id IN (@ids)";
    public static string ProductDiscounts(SchemaInfo schema) => $"SELECT product_discount_id, product_id, customer_group_id, quantity, priority, price, {Col(schema, "product_discount", "date_start")}, {Col(schema, "product_discount", "date_end")} FROM `{{p}}product_discount` WHERE product_id IN (@ids) ORDER BY product_id, priority, product_discount_id";

    public static string CustomerPage(SchemaInfo schema, bool storeFilter) =>
        "SELECT c.customer_id, c.firstname, c.lastname, c.email, " + Col(schema, "customer", "telephone", "c") + ", c.password, " + Col(schema, "customer", "salt", "c") + ", c.newsletter, " +
        $"{Col(schema, "customer", "ip", "c")}, {Col(schema, "customer", "safe", "c")}, c.status, {Col(schema, "customer", "customer_group_id", "c", "0")}, " +
        Col(schema, "customer", "token", "c") + ", " + Col(schema, "customer", "address_id", "c", "0") +
        ", c.date_added FROM `{p}customer` c WHERE customer_id > @last" + (storeFilter ? " AND store_id = @store" : string.Empty) + " ORDER BY customer_id LIMIT @n";
    public static string CustomerAddresses(SchemaInfo schema) => "SELECT a.address_id, a.customer_id, a.firstname, a.lastname, " + Col(schema, "address", "company", "a", "''") + ", a.address_1, a.city, a.postcode, a.country_id, " + Col(schema, "address", "zone_id", "a", "0", "zone_id") + " FROM `{p}address` a";

    public static string OrderPage(SchemaInfo schema, bool storeFilter, bool includeMissing, bool fromDate, bool toDate) =>
        "SELECT o.order_id, o.customer_id, o.invoice_no, o.invoice_prefix, o.store_id, o.store_name, o.store_url, o.firstname, o.lastname, o.email, o.telephone, o.payment_firstname, o.payment_lastname, " + Col(schema, "order", "payment_company", "o") + ", o.payment_address_1, o.payment_city, o.payment_postcode, o.payment_country, o.payment_country_id, o.payment_zone, o.payment_zone_id, " + Col(schema, "order", "payment_method", "o") + ", " + Col(schema, "order", "payment_code", "o") + ", o.order_status_id, o.currency_code, o.currency_value, " + Col(schema, "order", "ip", "o") + ", o.date_added, " +
        "o.shipping_firstname, o.shipping_lastname, " + Col(schema, "order", "shipping_company", "o") + ", o.shipping_address_1, o.shipping_city, o.shipping_postcode, o.shipping_country, o.shipping_country_id, o.shipping_zone, o.shipping_zone_id, " + Col(schema, "order", "shipping_method", "o") + ", " + Col(schema, "order", "shipping_code", "o") + ", " + Col(schema, "order", "comment", "o") + ", o.date_modified FROM `{p}order` o WHERE o.order_id > @last AND o.order_status_id " + (includeMissing ? ">= 0" : "> 0") + (storeFilter ? " AND o.store_id = @store" : string.Empty) + (fromDate ? " AND o.date_added >= @from_date" : string.Empty) + (toDate ? " AND o.date_added <= @to_date" : string.Empty) + " ORDER BY o.order_id LIMIT @n";
    public static string OrderProducts(SchemaInfo schema) => "SELECT op.order_product_id, op.order_id, op.product_id, op.name, op.model, op.quantity, op.price, op.total, " + Col(schema, "order_product", "tax", null, "0") + ", " + Col(schema, "order_product", "reward", null, "0") + " FROM `{p}order_product` op WHERE op.order_id IN (@ids)";
    public static string OrderTotals(SchemaInfo schema) => "SELECT order_total_id, order_id, code, title, value, " + Col(schema, "order_total", "sort_order", null, "0") + " FROM `{p}order_total` WHERE order_id IN (@ids)";
    public static string ReviewPage(bool approvedOnly) => "SELECT r.review_id, r.product_id, r.customer_id, r.author, r.rating, r.text, COALESCE(r.status,1) AS status, COALESCE(r.date_added, r.date_modified) AS date_added FROM `{p}review` r WHERE r.review_id > @last" + (approvedOnly ? " AND r.status = 1" : string.Empty) + " ORDER BY r.review_id LIMIT @n";
    public static string InformationPage(SchemaInfo schema, bool storeFilter) => $"SELECT i.information_id, {Col(schema, "information", "bottom", "i")}, i.sort_order, i.status FROM `{{p}}information` i{StoreJoin(storeFilter && schema.HasInformationToStore, "information_to_store", "information_id", "i")} WHERE i.information_id > @last ORDER BY i.information_id LIMIT @n";
    public static string InformationDescriptions(SchemaInfo schema) => $"SELECT information_id, language_id, title, description, {Col(schema, "information_description", "meta_title", null, "''")}, {Col(schema, "information_description", "meta_description")}, {Col(schema, "information_description", "meta_keyword")} FROM `{{p}}information_description` WHERE information_id IN (@ids)";
    public static string SeoUrlPage(SchemaInfo schema) => schema.HasSeoUrlKey
        ? "SELECT seo_url_id, store_id, language_id, `key`, `value`, keyword, " + Col(schema, "seo_url", "sort_order", null, "0") + " FROM `{p}seo_url` WHERE keyword <> '' AND seo_url_id > @last ORDER BY seo_url_id LIMIT @n"
        : schema.HasSeoUrl ? "SELECT seo_url_id, store_id, language_id, `query`, keyword FROM `{p}seo_url` WHERE keyword <> '' AND seo_url_id > @last ORDER BY seo_url_id LIMIT @n"
        : "SELECT url_alias_id AS seo_url_id, 0 AS store_id, 0 AS language_id, `query`, keyword FROM `{p}url_alias` WHERE keyword <> '' AND url_alias_id > @last ORDER BY url_alias_id LIMIT @n";
}

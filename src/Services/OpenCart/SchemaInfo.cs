using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart
{
    /// <summary>
    /// Snapshot of an OpenCart schema this plugin can consume: family, table
    /// prefix, every table present and every column (with data type) of each.
    /// </summary>
    public class SchemaInfo
    {
        public ISet<string> Tables { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Table → column → data type, with tables matched case-insensitively.
        /// </summary>
        public IDictionary<string, IDictionary<string, string>> Columns { get; set; }
            = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public SchemaFamily Family { get; set; }
        public SchemaFamily DetectedFamily { get; set; }
        public string Prefix { get; set; }
        public string ServerVersion { get; set; }
        public bool IsMariaDb { get; set; }
        public string PrefixSuggestion { get; set; }
        public string Error { get; set; }

        public bool IsSupported => Family != SchemaFamily.Auto;

        public bool HasCustomerSalt => HasColumn("customer", "salt");
        public bool HasCustomerLanguage => HasColumn("customer", "language_id");
        public bool HasCustomerAddressId => HasColumn("customer", "address_id");
        public bool HasCustomerFax => HasColumn("customer", "fax");
        public bool HasCustomerCustomField => HasColumn("customer", "custom_field");
        public bool HasCustomerWishlistColumn => HasColumn("customer", "wishlist");
        public bool HasAddressDefault => HasColumn("address", "default");
        public bool HasAddressCustomField => HasColumn("address", "custom_field");
        public bool HasMetaTitle => HasColumn("product_description", "meta_title");
        public bool HasCategoryMetaTitle => HasColumn("category_description", "meta_title");
        public bool HasInformationMeta => HasColumn("information_description", "meta_title");
        public bool HasProductMaster => HasColumn("product", "master_id");
        public bool HasProductVariant => HasColumn("product", "variant");
        public bool HasProductOverride => HasColumn("product", "override");
        public bool HasProductRating => HasColumn("product", "rating");
        public bool HasOrderProductMaster => HasColumn("product_option", "master_id");
        public bool HasOrderPaymentCode => HasColumn("order", "payment_code");
        public bool HasOrderShippingCode => HasColumn("order", "shipping_code");
        public bool HasOrderLanguageCode => HasColumn("order", "language_code");
        public bool HasOrderCustomField => HasColumn("order", "custom_field");
        public bool HasOrderFax => HasColumn("order", "fax");
        public bool HasOrderTotalExtension => HasColumn("order_total", "extension");
        public bool HasOrderTotalText => HasColumn("order_total", "text");
        public bool HasProductOptionValueColumn =>
            HasColumn("product_option_value", "product_option_value_id");
        public bool HasProductSpecial => HasTable("product_special");
        public bool HasProductDiscountType => HasColumn("product_discount", "type");
        public bool HasProductDiscountSpecial => HasColumn("product_discount", "special");
        public bool HasRecurring => HasTable("recurring");
        public bool HasProfile => HasTable("profile");
        public bool HasSubscription => HasTable("subscription");
        public bool HasFilters => HasTable("filter") && HasTable("filter_group");
        public bool HasCategoryPath => HasTable("category_path");
        public bool HasCustomerWishlistTable => HasTable("customer_wishlist");
        public bool HasCustomerGroupDescription => HasTable("customer_group_description");
        public bool HasCountryDescription => HasTable("country_description");
        public bool HasZoneDescription => HasTable("zone_description");
        public bool HasStoreSsl => HasColumn("store", "ssl");
        public bool HasSeoUrl => HasTable("seo_url");
        public bool HasSeoUrlKey => HasColumn("seo_url", "key");
        public bool HasSeoUrlSortOrder => HasColumn("seo_url", "sort_order");
        public bool HasUrlAlias => HasTable("url_alias");
        public bool HasCouponUsesCustomerString =>
            Columns.TryGetValue("coupon_history", out var d) && d.TryGetValue("customer_id", out var t)
            && (t == "varchar" || t == "char" || t == "text");
        public bool HasReturn => HasTable("return");
        public bool HasReview => HasTable("review");
        public bool HasVoucher => HasTable("voucher");
        public bool HasVoucherHistory => HasTable("voucher_history");
        public bool HasCoupon => HasTable("coupon");
        public bool HasCouponHistory => HasTable("coupon_history");
        public bool HasDownload => HasTable("download") && HasTable("download_description");
        public bool HasCustomerReward => HasTable("customer_reward");
        public bool HasOrderOption => HasTable("order_option");
        public bool HasManufacturerToStore => HasTable("manufacturer_to_store");
        public bool HasInformationToStore => HasTable("information_to_store");

        /// <summary>
        /// Name of the setting key column: <c>key_col</c> where that column
        /// exists, otherwise <c>key</c>.
        /// </summary>
        public string SettingKeyColumn =>
            HasColumn("setting", "key_col") ? "key_col" : "key";

        public bool IsV4 => Family == SchemaFamily.V40 || Family == SchemaFamily.V41;

        public bool HasTable(string table) => Tables.Contains(table);

        public bool HasColumn(string table, string column) =>
            Columns.TryGetValue(table, out var cols) && cols.ContainsKey(column);

        public IList<string> GetFlags()
        {
            var flags = new List<(string Name, bool Active)>
            {
                ("flag_customer_salt", HasCustomerSalt),
                ("flag_customer_language", HasCustomerLanguage),
                ("flag_customer_address_id", HasCustomerAddressId),
                ("flag_address_default", HasAddressDefault),
                ("flag_meta_title", HasMetaTitle),
                ("flag_information_meta", HasInformationMeta),
                ("flag_product_master", HasProductMaster),
                ("flag_product_rating", HasProductRating),
                ("flag_order_payment_code", HasOrderPaymentCode),
                ("flag_order_language_code", HasOrderLanguageCode),
                ("flag_order_custom_field", HasOrderCustomField),
                ("flag_order_fax", HasOrderFax),
                ("flag_order_total_extension", HasOrderTotalExtension),
                ("flag_order_total_text", HasOrderTotalText),
                ("flag_product_option_value_pk", HasProductOptionValueColumn),
                ("flag_product_special", HasProductSpecial),
                ("flag_product_discount_type", HasProductDiscountType),
                ("flag_recurring", HasRecurring),
                ("flag_profile", HasProfile),
                ("flag_subscription", HasSubscription),
                ("flag_filters", HasFilters),
                ("flag_category_path", HasCategoryPath),
                ("flag_customer_wishlist_table", HasCustomerWishlistTable),
                ("flag_store_ssl", HasStoreSsl),
                ("flag_seo_url_sort_order", HasSeoUrlSortOrder),
                ("flag_coupon_history_varchar", HasCouponUsesCustomerString),
                ("flag_return", HasReturn),
                ("flag_review", HasReview),
                ("flag_voucher", HasVoucher),
                ("flag_coupon", HasCoupon),
                ("flag_download", HasDownload),
                ("flag_customer_reward", HasCustomerReward),
                ("flag_order_option", HasOrderOption),
                ("flag_mariadb", IsMariaDb)
            };

            return flags.Where(flag => flag.Active).Select(flag => flag.Name).ToList();
        }
    }
}

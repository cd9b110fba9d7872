using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Source item key helpers
/// </summary>
public static class SourceKeys
{
    private const string LongPrefix = "long:";

    /// <summary>
    /// Builds a key for the source item
    /// </summary>
    /// <param name="type">Source entity type</param>
    /// <param name="id">Source primary key</param>
    /// <returns>Normalized source key</returns>
    public static string Of(string type, long id) => $"{type}:{id}";

    /// <summary>
    /// Builds a key from more than one source value
    /// </summary>
    /// <param name="type">Source entity type</param>
    /// <param name="parts">Source value parts</param>
    /// <returns>Normalized source key</returns>
    public static string Of(string type, params object[] parts)
    {
        return $"{type}:{string.Join(":", parts)}";
    }

    /// <summary>
    /// Builds the source system identity key
    /// </summary>
    /// <returns>Source identity key</returns>
    public static string Source() => "source";

    /// <summary>
    /// Builds a store key
    /// </summary>
    /// <param name="id">Source store identifier</param>
    /// <returns>Store key</returns>
    public static string Store(long id) => Of("store", id);

    /// <summary>
    /// Builds a language key
    /// </summary>
    /// <param name="id">Source language identifier</param>
    /// <returns>Language key</returns>
    public static string Language(long id) => Of("language", id);

    /// <summary>
    /// Builds a currency key
    /// </summary>
    /// <param name="id">Source currency identifier</param>
    /// <returns>Currency key</returns>
    public static string Currency(long id) => Of("currency", id);

    /// <summary>
    /// Builds a country key
    /// </summary>
    /// <param name="isoCode">ISO 3166-1 alpha-2 code</param>
    /// <returns>Country key</returns>
    public static string Country(string isoCode) => "country:" + isoCode?.Trim().ToUpperInvariant();

    /// <summary>
    /// Builds a zone key
    /// </summary>
    /// <param name="id">Source zone identifier</param>
    /// <returns>Zone key</returns>
    public static string Zone(long id) => Of("zone", id);

    /// <summary>
    /// Builds a source weight class key
    /// </summary>
    /// <param name="id">Source weight class identifier</param>
    /// <returns>Weight class key</returns>
    public static string WeightClass(long id) => Of("weight_class", id);

    /// <summary>
    /// Builds a source length class key
    /// </summary>
    /// <param name="id">Source length class identifier</param>
    /// <returns>Length class key</returns>
    public static string LengthClass(long id) => Of("length_class", id);

    /// <summary>
    /// Builds a source tax class key
    /// </summary>
    /// <param name="id">Source tax class identifier</param>
    /// <returns>Tax class key</returns>
    public static string TaxClass(long id) => Of("tax_class", id);

    /// <summary>
    /// Builds a source customer group key
    /// </summary>
    /// <param name="id">Source customer group identifier</param>
    /// <returns>Customer group key</returns>
    public static string CustomerGroup(long id) => Of("customer_group", id);

    /// <summary>
    /// Builds a category key
    /// </summary>
    /// <param name="id">Source category identifier</param>
    /// <returns>Category key</returns>
    public static string Category(long id) => Of("category", id);

    /// <summary>
    /// Builds a category image key
    /// </summary>
    /// <param name="id">Source category identifier</param>
    /// <returns>Category image key</returns>
    public static string CategoryImage(long id) => Of("category_image", id);

    /// <summary>
    /// Builds a manufacturer key
    /// </summary>
    /// <param name="id">Source manufacturer identifier</param>
    /// <returns>Manufacturer key</returns>
    public static string Manufacturer(long id) => Of("manufacturer", id);

    /// <summary>
    /// Builds a manufacturer image key
    /// </summary>
    /// <param name="id">Source manufacturer identifier</param>
    /// <returns>Manufacturer image key</returns>
    public static string ManufacturerImage(long id) => Of("manufacturer_image", id);

    /// <summary>
    /// Builds an option key
    /// </summary>
    /// <param name="id">Source option identifier</param>
    /// <returns>Option key</returns>
    public static string Option(long id) => Of("option", id);

    /// <summary>
    /// Builds an option value key
    /// </summary>
    /// <param name="id">Source option value identifier</param>
    /// <returns>Option value key</returns>
    public static string OptionValue(long id) => Of("option_value", id);

    /// <summary>
    /// Builds an option value image key
    /// </summary>
    /// <param name="id">Source option value image identifier</param>
    /// <returns>Option value image key</returns>
    public static string OptionValueImage(long id) => Of("option_value_image", id);

    /// <summary>
    /// Builds an attribute group key
    /// </summary>
    /// <param name="id">Source attribute group identifier</param>
    /// <returns>Attribute group key</returns>
    public static string AttributeGroup(long id) => Of("attribute_group", id);

    /// <summary>
    /// Builds an attribute key
    /// </summary>
    /// <param name="id">Source attribute identifier</param>
    /// <returns>Attribute key</returns>
    public static string Attribute(long id) => Of("attribute", id);

    /// <summary>
    /// Builds a filter group key
    /// </summary>
    /// <param name="id">Source filter group identifier</param>
    /// <returns>Filter group key</returns>
    public static string FilterGroup(long id) => Of("filter_group", id);

    /// <summary>
    /// Builds a filter key
    /// </summary>
    /// <param name="id">Source filter identifier</param>
    /// <returns>Filter key</returns>
    public static string Filter(long id) => Of("filter", id);

    /// <summary>
    /// Builds a product key
    /// </summary>
    /// <param name="id">Source product identifier</param>
    /// <returns>Product key</returns>
    public static string Product(long id) => Of("product", id);

    /// <summary>
    /// Builds a product image key
    /// </summary>
    /// <param name="productImageId">Source product image identifier</param>
    /// <returns>Product image key</returns>
    public static string ProductImage(long productImageId) => Of("product_image", productImageId);

    /// <summary>
    /// Builds a product main image key
    /// </summary>
    /// <param name="productId">Source product identifier</param>
    /// <returns>Product main image key</returns>
    public static string ProductMainImage(long productId) => $"product_main_image:{productId}";

    /// <summary>
    /// Builds a product option key
    /// </summary>
    /// <param name="id">Source product option identifier</param>
    /// <returns>Product option key</returns>
    public static string ProductOption(long id) => Of("product_option", id);

    /// <summary>
    /// Builds a product option value key
    /// </summary>
    /// <param name="id">Source product option value identifier</param>
    /// <returns>Product option value key</returns>
    public static string ProductOptionValue(long id) => Of("product_option_value", id);

    /// <summary>
    /// Builds a product attribute key
    /// </summary>
    /// <param name="productId">Source product identifier</param>
    /// <param name="attributeId">Source attribute identifier</param>
    /// <returns>Product attribute key</returns>
    public static string ProductAttribute(long productId, long attributeId) => $"product_attribute:{productId}:{attributeId}";

    /// <summary>
    /// Builds a product filter key
    /// </summary>
    /// <param name="productId">Source product identifier</param>
    /// <param name="filterId">Source filter identifier</param>
    /// <returns>Product filter key</returns>
    public static string ProductFilter(long productId, long filterId) => $"product_filter:{productId}:{filterId}";

    /// <summary>
    /// Builds a product special key
    /// </summary>
    /// <param name="id">Source product special identifier</param>
    /// <returns>Product special key</returns>
    public static string ProductSpecial(long id) => Of("product_special", id);

    /// <summary>
    /// Builds a product discount key
    /// </summary>
    /// <param name="id">Source product discount identifier</param>
    /// <returns>Product discount key</returns>
    public static string ProductDiscount(long id) => Of("product_discount", id);

    /// <summary>
    /// Builds a download key
    /// </summary>
    /// <param name="id">Source download identifier</param>
    /// <returns>Download key</returns>
    public static string Download(long id) => Of("download", id);

    /// <summary>
    /// Builds a customer key
    /// </summary>
    /// <param name="id">Source customer identifier</param>
    /// <returns>Customer key</returns>
    public static string Customer(long id) => Of("customer", id);

    /// <summary>
    /// Builds an address key
    /// </summary>
    /// <param name="id">Source address identifier</param>
    /// <returns>Address key</returns>
    public static string Address(long id) => Of("address", id);

    /// <summary>
    /// Builds a wishlist key
    /// </summary>
    /// <param name="customerId">Source customer identifier</param>
    /// <param name="productId">Source product identifier</param>
    /// <returns>Wishlist key</returns>
    public static string Wishlist(long customerId, long productId) => $"wishlist:{customerId}:{productId}";

    /// <summary>
    /// Builds a customer reward key
    /// </summary>
    /// <param name="id">Source customer reward identifier</param>
    /// <returns>Customer reward key</returns>
    public static string CustomerReward(long id) => Of("customer_reward", id);

    /// <summary>
    /// Builds a coupon key
    /// </summary>
    /// <param name="id">Source coupon identifier</param>
    /// <returns>Coupon key</returns>
    public static string Coupon(long id) => Of("coupon", id);

    /// <summary>
    /// Builds a coupon shipping key
    /// </summary>
    /// <param name="id">Source coupon identifier</param>
    /// <returns>Coupon shipping key</returns>
    public static string CouponShipping(long id) => $"coupon_shipping:{id}:0";

    /// <summary>
    /// Builds a coupon history key
    /// </summary>
    /// <param name="id">Source coupon history identifier</param>
    /// <returns>Coupon history key</returns>
    public static string CouponHistory(long id) => Of("coupon_history", id);

    /// <summary>
    /// Builds a voucher key
    /// </summary>
    /// <param name="id">Source voucher identifier</param>
    /// <returns>Voucher key</returns>
    public static string Voucher(long id) => Of("voucher", id);

    /// <summary>
    /// Builds a voucher history key
    /// </summary>
    /// <param name="id">Source voucher history identifier</param>
    /// <returns>Voucher history key</returns>
    public static string VoucherHistory(long id) => Of("voucher_history", id);

    /// <summary>
    /// Builds an order key
    /// </summary>
    /// <param name="id">Source order identifier</param>
    /// <returns>Order key</returns>
    public static string Order(long id) => Of("order", id);

    /// <summary>
    /// Builds an order shipment key
    /// </summary>
    /// <param name="id">Source order identifier</param>
    /// <returns>Order shipment key</returns>
    public static string OrderShipment(long id) => $"order_shipment:{id}:0";

    /// <summary>
    /// Builds an order product key
    /// </summary>
    /// <param name="id">Source order product identifier</param>
    /// <returns>Order product key</returns>
    public static string OrderProduct(long id) => Of("order_product", id);

    /// <summary>
    /// Builds an order history key
    /// </summary>
    /// <param name="id">Source order history identifier</param>
    /// <returns>Order history key</returns>
    public static string OrderHistory(long id) => Of("order_history", id);

    /// <summary>
    /// Builds an order status key
    /// </summary>
    /// <param name="id">Source order status identifier</param>
    /// <returns>Order status key</returns>
    public static string OrderStatus(long id) => Of("order_status", id);

    /// <summary>
    /// Builds a return key
    /// </summary>
    /// <param name="id">Source return identifier</param>
    /// <returns>Return key</returns>
    public static string Return(long id) => Of("return", id);

    /// <summary>
    /// Builds a return reason key
    /// </summary>
    /// <param name="id">Source return reason identifier</param>
    /// <returns>Return reason key</returns>
    public static string ReturnReason(long id) => Of("return_reason", id);

    /// <summary>
    /// Builds a return action key
    /// </summary>
    /// <param name="id">Source return action identifier</param>
    /// <returns>Return action key</returns>
    public static string ReturnAction(long id) => Of("return_action", id);

    /// <summary>
    /// Builds a review key
    /// </summary>
    /// <param name="id">Source review identifier</param>
    /// <returns>Review key</returns>
    public static string Review(long id) => Of("review", id);

    /// <summary>
    /// Builds an anonymized review author key
    /// </summary>
    /// <param name="author">Review author</param>
    /// <returns>Review author key</returns>
    public static string ReviewAuthor(string author) => $"review_author:{TextHelper.GetHash((author ?? string.Empty).Trim().ToLowerInvariant())}";

    /// <summary>
    /// Builds an information page key
    /// </summary>
    /// <param name="id">Source information page identifier</param>
    /// <returns>Information page key</returns>
    public static string Information(long id) => Of("information", id);

    /// <summary>
    /// Builds an SEO URL key
    /// </summary>
    /// <param name="id">Source SEO URL identifier</param>
    /// <returns>SEO URL key</returns>
    public static string SeoUrl(long id) => Of("seo_url", id);

    /// <summary>
    /// Builds an SEO route key
    /// </summary>
    /// <param name="keyword">SEO keyword</param>
    /// <returns>SEO route key</returns>
    public static string SeoRoute(string keyword) => "seo_route:" + keyword?.Trim().ToLowerInvariant();

    /// <summary>
    /// Builds an anonymized customer key for guest references
    /// </summary>
    /// <param name="email">Customer email</param>
    /// <returns>Guest key</returns>
    public static string Guest(string email) => $"guest:{TextHelper.GetHash((email ?? string.Empty).Trim().ToLowerInvariant())}";

    /// <summary>
    /// Builds the deleted product reference key
    /// </summary>
    /// <param name="model">Product model</param>
    /// <param name="name">Product name</param>
    /// <returns>Deleted product key</returns>
    public static string DeletedProduct(string model, string name)
    {
        return "deleted_product:" + (string.IsNullOrWhiteSpace(model) ? TextHelper.GetHash((name ?? string.Empty).Trim().ToLowerInvariant()) : model.Trim());
    }

    /// <summary>
    /// Normalizes a source key to fit log fields
    /// </summary>
    /// <param name="key">Source key</param>
    /// <returns>Normalized key</returns>
    public static string Normalize(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return null;

        key = key.Trim();
        return key.Length <= 255 ? key : $"long_key:{TextHelper.GetHash(key)}";
    }

    /// <summary>
    /// Extracts the source type and source number
    /// </summary>
    /// <param name="key">Log key</param>
    /// <returns>Source type and source number</returns>
    public static (string Type, long Id) Parse(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return (string.Empty, 0);

        var parts = key.Split(':');
        if (parts.Length < 2)
            return (parts[0], 0);

        return (parts[0], long.TryParse(parts[1], out var id) ? id : 0);
    }
}

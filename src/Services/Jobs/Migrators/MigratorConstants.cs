/*
 * Collects the string constants the migrators use: OpenCart table and column names, keys of staged
 * JSON rows, nopCommerce entity names and message texts. Several constants are defined from
 * others, such as SourceJsonPaths.ProductId from Fields.ProductId, and every OpenCartJsonKeys
 * entry but four comes from OrderMigrationAttributes. Changing a base value therefore changes all
 * its aliases, while equal values declared separately, like OpenCartTables.Filter and
 * MigrationTables.Filter, do not follow each other. The Plugin class here shares its name with
 * Infrastructure.Plugin, so code that imports both namespaces must qualify it.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>OpenCart product tables (without prefix) and the keys the product step stages them under.</summary>
public static class Table
{
    public const string ProductDescription = "product_description";
    public const string ProductTag = "product_tag";
    public const string ProductImage = "product_image";
    public const string ProductToCategory = "product_to_category";
    public const string ProductToStore = "product_to_store";
    public const string ProductRelated = "product_related";
    public const string ProductOption = "product_option";
    public const string ProductOptionValue = "product_option_value";
    public const string OptionDescription = "option_description";
    public const string OptionValue = "option_value";
    public const string OptionValueDescription = "option_value_description";
    public const string ProductAttribute = "product_attribute";
    public const string ProductDiscount = "product_discount";
    public const string ProductReward = "product_reward";
    public const string Tag = "tag";
    public const string Attribute = "attribute";
    /// <summary>
    /// Image holds "images" and ProductUrl holds "keywords", so neither constant name matches the
    /// text of the key it stands for.
    /// </summary>
    public const string Image = "images";
    public const string ProductUrl = "keywords";
}

/// <summary>Keys of the staged product.</summary>
public static class Fields
{
    /// <summary>
    /// The values are the staged keys, and several differ from their constant names: ShippingNeeded
    /// is "shipping", Discounts "product_discounts", Rewards "profiles" and SubscriptionPlanId
    /// "recurring_id". Match a staged key by its value, not by the constant's name.
    /// </summary>
    public const string Descriptions = "descriptions";
    public const string ProductId = "product_id";
    public const string Model = "model";
    public const string Description = "description";
    public const string MetaTitle = "meta_title";
    public const string MetaDescription = "meta_description";
    public const string MetaKeyword = "meta_keyword";
    public const string Isbn = "isbn";
    public const string Upc = "upc";
    public const string Ean = "ean";
    public const string Jan = "jan";
    public const string Mpn = "mpn";
    public const string Price = "price";
    public const string TaxClassId = "tax_class_id";
    public const string ShippingNeeded = "shipping";
    public const string WeightAmount = "weight";
    public const string WeightClassId = "weight_class_id";
    public const string LengthClassId = "length_class_id";
    public const string LengthAmount = "length";
    public const string WidthAmount = "width";
    public const string HeightAmount = "height";
    public const string Minimum = "minimum";
    public const string DateAvailable = "date_available";
    public const string StockStatusId = "stock_status_id";
    public const string DateModified = "date_modified";
    public const string SortOrder = "sort_order";
    public const string Location = "location";
    public const string Quantity = "quantity";
    public const string Discounts = "product_discounts";
    public const string Points = "points";
    public const string CustomerGroupId = "customer_group_id";
    public const string Viewed = "viewed";
    public const string DateViewed = "date_viewed";
    public const string Rewards = "profiles";
    public const string SubscriptionPlanId = "recurring_id";
    public const string DateAdded = "date_added";
}

/// <summary>Keys read back from the staged product by the post-load pass.</summary>
public static class SourceJsonPaths
{
    /// <summary>
    /// ProductId is Fields.ProductId itself, so the post-load pass reads the same key the staging
    /// wrote. "related" and "master_id" have no counterpart in Fields.
    /// </summary>
    public const string ProductId = Fields.ProductId;
    public const string RelatedProductIds = "related";
    public const string MasterId = "master_id";
}

public static class Locales
{
    public const string ProductImageNotDownloaded = "the image could not be downloaded";
    /// <summary>
    /// The two prompt suffixes start with a space so they attach straight to a prompt: "Delivery" +
    /// " (date)" gives "Delivery (date)".
    /// </summary>
    public const string ProductAttributeTextPromptDate = " (date)";
    public const string ProductAttributeTextPromptTimezone = " (time)";
}

public static class Elements
{
    public const string Type = "type";
}

/// <summary>OpenCart option types compared with OptionState.Type.</summary>
public static class OpenCartOptionType
{
    /// <summary>
    /// The values are lowercase, so under an ordinal comparison an option type staged in another
    /// case does not equal them.
    /// </summary>
    public const string Select = "select";
    public const string Radio = "radio";
    public const string Checkbox = "checkbox";
}

/// <summary>nopCommerce entity names kept in the ID map.</summary>
public static class NopEntityName
{
    public const string Product = "Product";
}

/// <summary>
/// TableNames.Products is NopEntityName.Product, so both give "Product". The three return values
/// are the nopCommerce return request entity names written as strings.
/// </summary>
public static class TableNames
{
    public const string Products = NopEntityName.Product;
    public const string ReturnReasonNop = "ReturnRequestReason";
    public const string ReturnActionNop = "ReturnRequestAction";
    public const string ReturnNop = "ReturnRequest";
}

public static class MigrationMapKinds
{
    /// <summary>
    /// Review and ReviewCustomer hold "ProductReview" and "Customer": nopCommerce entity names, not
    /// the snake_case OpenCart names used elsewhere here.
    /// </summary>
    public const string Review = "ProductReview";
    public const string ReviewCustomer = "Customer";
}

public static class OpenCartTables
{
    /// <summary>
    /// Filter and Manufacturer repeat the values of MigrationTables.Filter and
    /// MigrationTables.Manufacturer but are separate constants. The two description tables are
    /// named only here.
    /// </summary>
    public const string Filter = "filter";
    public const string FilterDescription = "filter_description";
    public const string FilterGroupDescription = "filter_group_description";
    public const string Manufacturer = "manufacturer";
}

/// <summary>OpenCart column names.</summary>
public static class OpenCartColumns
{
    public const string AttributeGroupId = "attribute_group_id";
    public const string AttributeId = "attribute_id";
    public const string Code = "code";
    public const string CurrencyCode = "currency_code";
    public const string CurrencyValue = "currency_value";
    public const string CustomField = "custom_field";
    public const string CustomerId = "customer_id";
    public const string DateAdded = "date_added";
    public const string Email = "email";
    public const string Fax = "fax";
    public const string FilterGroupId = "filter_group_id";
    public const string FilterId = "filter_id";
    /// <summary>
    /// FirstName and LastName are "firstname" and "lastname" without an underscore, unlike the
    /// other two-word columns.
    /// </summary>
    public const string FirstName = "firstname";
    public const string LanguageId = "language_id";
    public const string LastName = "lastname";
    public const string Name = "name";
    public const string OrderId = "order_id";
    public const string SortOrder = "sort_order";
    public const string StoreId = "store_id";
    public const string Telephone = "telephone";
}

/// <summary>Keys of the staged attribute/filter rows.</summary>
public static class SourceJsonKeys
{
    /// <summary>
    /// LanguageId reuses OpenCartColumns.LanguageId, so a staged attribute or filter row keeps the
    /// OpenCart column name for its language.
    /// </summary>
    public const string LanguageId = OpenCartColumns.LanguageId;
    public const string DefaultText = "names";
    /// <summary>
    /// DefaultText and LanguageNames are both "names", so the default text and the per-language
    /// names are read from one key of the staged row.
    /// </summary>
    public const string LanguageNames = DefaultText;
    /// <summary>
    /// NopId is the camelCase "optionId", unlike the snake_case keys around it.
    /// </summary>
    public const string NopId = "optionId";
}

/// <summary>Keys of the staged order (most are also the OpenCart column they come from).</summary>
public static class OrderMigrationAttributes
{
    /// <summary>
    /// Where the key differs from its constant name: CreatedOn is "date_added", LastModified
    /// "date_modified", Histories "history", Coupons "coupon_history", Vouchers "voucher_history"
    /// and TrackingCode "tracking".
    /// </summary>
    public const string AffiliateId = "affiliate_id";
    public const string Amount = "amount";
    public const string Comment = "comment";
    public const string Commission = "commission";
    public const string CouponId = "coupon_id";
    public const string Coupons = "coupon_history";
    public const string CreatedOn = "date_added";
    public const string CurrencyCode = "currency_code";
    public const string CurrencyValue = "currency_value";
    public const string CustomField = "custom_field";
    public const string CustomerGroupId = "customer_group_id";
    public const string CustomerId = "customer_id";
    public const string Email = "email";
    public const string Fax = "fax";
    public const string FirstName = "firstname";
    public const string Histories = "history";
    public const string InvoiceNumber = "invoice_no";
    public const string InvoicePrefix = "invoice_prefix";
    public const string LanguageCode = "language_code";
    public const string LastModified = "date_modified";
    public const string LastName = "lastname";
    public const string MarketingId = "marketing_id";
    public const string Notify = "notify";
    public const string OrderCouponId = "coupon_history_id";
    public const string OrderId = "order_id";
    public const string OrderProductId = "order_product_id";
    public const string OrderVoucherId = "voucher_history_id";
    public const string PaymentAddress = "payment_address";
    public const string PaymentCode = "payment_code";
    public const string PaymentMethod = "payment_method";
    /// <summary>
    /// PaymentMethodCode and PaymentMethodTitle alias PaymentCode and PaymentMethod, so
    /// "payment_method" is the title key. The shipping pair below follows the same pattern.
    /// </summary>
    public const string PaymentMethodCode = PaymentCode;
    public const string PaymentMethodTitle = PaymentMethod;
    public const string ProductCount = "product_count";
    public const string Products = "products";
    public const string ProductsInline = "products_inline";
    public const string ShippingAddress = "shipping_address";
    public const string ShippingCode = "shipping_code";
    public const string ShippingMethod = "shipping_method";
    public const string ShippingMethodCode = ShippingCode;
    public const string ShippingMethodTitle = ShippingMethod;
    public const string StatusId = "order_status_id";
    public const string StoreId = "store_id";
    public const string StoreName = "store_name";
    public const string StoreUrl = "store_url";
    public const string Telephone = "telephone";
    public const string Title = "title";
    /// <summary>
    /// Total, TotalValue and Totals are three different keys: "total", "value" and "totals".
    /// </summary>
    public const string Total = "total";
    public const string TotalValue = "value";
    public const string Totals = "totals";
    public const string TrackingCode = "tracking";
    public const string VoucherId = "voucher_id";
    public const string Vouchers = "voucher_history";
}

/// <summary>The order step's reader names for the staged order keys.</summary>
public static class OpenCartJsonKeys
{
    /// <summary>
    /// C898 and C139 both give "order_id", so either reads the same key. Cceb, Ca52, Cd3b and Cfeb
    /// are literals ("ip", "model", "name", "price") and do not follow OrderMigrationAttributes.
    /// </summary>
    public const string C898 = OrderMigrationAttributes.OrderId;
    public const string C139 = OrderMigrationAttributes.OrderId;
    public const string C553 = OrderMigrationAttributes.InvoiceNumber;
    public const string C779 = OrderMigrationAttributes.InvoicePrefix;
    public const string C1ab3 = OrderMigrationAttributes.CustomerId;
    public const string C287 = OrderMigrationAttributes.Email;
    public const string Cc56 = OrderMigrationAttributes.FirstName;
    public const string C504 = OrderMigrationAttributes.LastName;
    public const string C77d = OrderMigrationAttributes.Telephone;
    public const string C2aa9 = OrderMigrationAttributes.CreatedOn;
    public const string C110 = OrderMigrationAttributes.LastModified;
    public const string Cceb = "ip";
    public const string C65ff = OrderMigrationAttributes.ProductsInline;
    public const string C72c = OrderMigrationAttributes.Products;
    public const string Ca52 = "model";
    public const string Cd3b = "name";
    public const string C9a14 = OrderMigrationAttributes.OrderProductId;
    public const string Cfeb = "price";
}

/// <summary>Texts of the review step.</summary>
public static class Plugin
{
    /// <summary>
    /// ServiceTextApproveFailed and ServiceTextApproveFailed2 put a product name in quotes. With
    /// the name Mug they read "The rating totals of product 'Mug' could not be updated: ", which
    /// ends ready for a reason.
    /// </summary>
    public const string ServiceTextApproveFailed = "The rating totals of product '";
    public const string ServiceTextApproveFailed2 = "' could not be updated: ";
    public const string ServiceTextSkippedUnmappedProduct = "The review's product was not migrated.";
    public const string ServiceTextCreatedFromOpenCart = "Created by the OpenCart migration for a product review.";
    /// <summary>
    /// ServiceTextReviewAuthor opens with a space so it can follow a sentence directly.
    /// ServiceText34 ends with a space, so joined with ServiceText38 it reads "Review by a guest".
    /// </summary>
    public const string ServiceTextReviewAuthor = " Review author: ";
    public const string ServiceText34 = "Review by ";
    public const string ServiceText38 = "a guest";
}

/// <summary>OpenCart order_total codes.</summary>
public static class OpenCartOrderTotalCodes
{
    public const string SubTotal = "sub_total";
    public const string Tax = "tax";
    /// <summary>
    /// HandlingFees holds "shipping", so that order total code is read through this name.
    /// OrderTotal's "total" equals the value of OrderMigrationAttributes.Total but is declared
    /// separately.
    /// </summary>
    public const string HandlingFees = "shipping";
    public const string OrderTotal = "total";
    public const string Credit = "credit";
    public const string Coupon = "coupon";
    public const string Reward = "reward";
    public const string Voucher = "voucher";
}

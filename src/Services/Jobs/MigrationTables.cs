/*
 * Holds the OpenCart table names the migration steps check for. They are kept without the
 * configured table prefix, so one constant serves a shop with any prefix.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

/// <summary>OpenCart tables (without prefix) a step needs, as SchemaInfo.HasTable knows them.</summary>
public static class MigrationTables
{
    public const string Address = "address";
    public const string Attribute = "attribute";
    public const string AttributeGroup = "attribute_group";
    public const string Category = "category";
    public const string Coupon = "coupon";
    public const string Currency = "currency";
    public const string Customer = "customer";
    public const string CustomerGroup = "customer_group";
    public const string Filter = "filter";
    public const string Information = "information";
    public const string InformationDescription = "information_description";
    public const string Language = "language";
    public const string Manufacturer = "manufacturer";
    public const string OptionDescription = "option_description";
    /// <summary>
    /// OptionName holds "option", so the constant name differs from its value. Like "order" and
    /// "return", it is an SQL reserved word, so a query that uses it with an empty prefix has to
    /// quote the table name.
    /// </summary>
    public const string OptionName = "option";
    public const string OptionValue = "option_value";
    public const string Order = "order";
    public const string OrderHistory = "order_history";
    public const string OrderOption = "order_option";
    public const string OrderProduct = "order_product";
    public const string Product = "product";
    public const string ProductAttribute = "product_attribute";
    public const string ProductDescription = "product_description";
    public const string ProductImage = "product_image";
    public const string ProductOption = "product_option";
    public const string ReturnHistory = "return_history";
    /// <summary>
    /// Returns holds the singular "return", the table's own name.
    /// </summary>
    public const string Returns = "return";
    public const string Review = "review";
    public const string TaxClass = "tax_class";
    public const string TaxRate = "tax_rate";
    public const string Voucher = "voucher";
}

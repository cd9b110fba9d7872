using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Domain.Common;
using Nop.Data.Mapping;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart orders into nopCommerce.
/// </summary>
public partial class OrderMigrator : EntityMigratorBase
{
    protected readonly IAddressService _addressService;
    protected readonly ICustomerService _customerService;
    protected readonly ICustomNumberFormatter _customNumberFormatter;
    protected readonly IDiscountService _discountService;
    protected readonly IGiftCardService _giftCardService;
    protected readonly IOrderService _orderService;
    protected readonly IProductAttributeFormatter _productAttributeFormatter;
    protected readonly IProductAttributeParser _productAttributeParser;
    protected readonly IProductAttributeService _productAttributeService;
    protected readonly IProductService _productService;
    protected readonly IProductTemplateService _productTemplateService;
    protected readonly IShipmentService _shipmentService;
    protected readonly Nop.Core.Domain.Tax.TaxSettings _taxSettings;

    protected Dictionary<string, List<MigrationStaging>> _children =
        new(StringComparer.Ordinal);

    public OrderMigrator(
        MigrationServices services,
        IAddressService addressService,
        ICustomerService customerService,
        ICustomNumberFormatter customNumberFormatter,
        IDiscountService discountService,
        IGiftCardService giftCardService,
        IOrderService orderService,
        IProductAttributeFormatter productAttributeFormatter,
        IProductAttributeParser productAttributeParser,
        IProductAttributeService productAttributeService,
        IProductService productService,
        IProductTemplateService productTemplateService,
        IShipmentService shipmentService,
        Nop.Core.Domain.Tax.TaxSettings taxSettings) : base(services)
    {
        _addressService = addressService;
        _customerService = customerService;
        _customNumberFormatter = customNumberFormatter;
        _discountService = discountService;
        _giftCardService = giftCardService;
        _orderService = orderService;
        _productAttributeFormatter = productAttributeFormatter;
        _productAttributeParser = productAttributeParser;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _productTemplateService = productTemplateService;
        _shipmentService = shipmentService;
        _taxSettings = taxSettings;
    }

    #region Helpers

    /// <summary>
    /// Splits an OpenCart method value into a description and a code.
    /// <para>
    /// A JSON object value yields its title (or name) as the description and, when no
    /// code is given, its own code. Any other value passes through unchanged.
    /// </para>
    /// </summary>
    public static (string Description, string Code) ParseMethod(string value, string code)
    {
        var text = value?.Trim();

        if (!string.IsNullOrEmpty(text) && text.StartsWith('{'))
        {
            try
            {
                var root = OpenCartJson.Parse(text);
                var title = OpenCartJson.Str(root, "title") ?? OpenCartJson.Str(root, "name");
                return (title, string.IsNullOrWhiteSpace(code) ? OpenCartJson.Str(root, "code") : code);
            }
            catch (JsonException) { }
        }

        return (value, code);
    }

    /// <summary>
    /// Builds an address object from the row's columns under the given prefix, adding the
    /// ISO code of the country and the code of the zone.
    /// </summary>
    protected static JsonObject BuildAddress(MigrationContext context, OpenCartRow row, string prefix)
    {
        var target = OpenCartJson.Put(new JsonObject(), row,
            (nameof(Address.FirstName),     prefix + "firstname"),
            (nameof(Address.LastName),      prefix + "lastname"),
            ("address_1",                   prefix + "address_1"),
            ("address_2",                   prefix + "address_2"),
            (nameof(Address.City),          prefix + "city"),
            ("postcode",                    prefix + "postcode"),
            (nameof(Address.Company),       prefix + "company"),
            (nameof(Address.PhoneNumber),   prefix + nameof(Address.PhoneNumber)),
            ("country_id",                  prefix + "country_id"),
            ("country_code",                prefix + "country_code"),
            ("zone_id",                     prefix + "zone_id"),
            ("PaymentMethodCode",           prefix + "payment_method_code"));

        var country = context.Source?.GetCountry(row.Int(prefix + "country_id"));
        var zone = context.Source?.GetZone(row.Int(prefix + "zone_id"));

        target["iso_code_2"] = country?.IsoCode2;
        target["zone_code"] = zone?.Code;

        return target;
    }

    /// <summary>
    /// One OpenCart order-product row, with its attached option rows folded in as a
    /// nested array.
    /// </summary>
    protected static JsonObject BuildLine(OpenCartRow row, IEnumerable<OpenCartRow> options)
    {
        var target = OpenCartJson.Put(new JsonObject(), row,
            ("Product_ID",       "product_id"),
            ("Name",             "name"),
            ("Model",            "model"),
            ("Quantity",         "quantity"),
            ("Price",            "Price"),
            ("Tax",              "Tax"),
            ("Total",            "Total"),
            ("Reward",           "Reward"),
            ("Subscription_ID",  "Subscription_ID"),
            ("Order_Product_ID", "Order_Product_ID"),
            ("Order_ID",         "Order_ID"));

        var options_array = new JsonArray();
        foreach (var option_row in options)
        {
            options_array.Add(OpenCartJson.Put(new JsonObject(), option_row,
                ("Product_Option_ID", "product_option_id"),
                ("Product_Option_Value_ID", "product_option_value_id"),
                ("Name",              "name"),
                ("Price",             "Price"),
                ("Value",             "Value"),
                ("Type",              "Type")));
        }
        target["option"] = options_array;

        return target;
    }

    #endregion
}

using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using LinqToDB;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Attributes;
using Nop.Services.Authentication.External;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Services.Topics;
using Nop.Services.Vendors;
using Nop.Web.Framework.Validators;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class OrderMigrator : EntityMigratorBase
{
    /// <summary>
    /// Build the admin notes: context header plus one section per captured source fact that does
    /// NOT translate structurally - customer comment, totals, coupons, vouchers, custom fields,
    /// per-line remarks, currency mismatch and the order e-mail.
    /// </summary>
    protected IList<string> BuildNotes(MigrationContext context, JsonElement order, IList<PreparedItem> items, OrderTotals totals, Customer customer)
    {
        var notes = new List<string>();
        var customerGroupId = OpenCartJson.Int(order, "customer_group_id") ?? 0;

        //context header
        var header = new StringBuilder();
        header.Append($"Migrated from OpenCart · store #{OpenCartJson.Long(order, "store_id")}");

        (string Key, string Value)[] headerFacts =
        [
            ("OpenCart invoice", $"{Decode(OpenCartJson.Str(order, "invoice_prefix"))} ({OpenCartJson.Int(order, "invoice_no") ?? 0})"),
            ("Store", Decode(OpenCartJson.Str(order, "store_name")) + " (" + OpenCartJson.Str(order, "store_url") + ")"),
            ("Customer group", string.IsNullOrWhiteSpace(OpenCartJson.Str(order, "customer_group_name")) && string.IsNullOrWhiteSpace(OpenCartJson.Str(order, "customer_group_code")) ? null : Decode(OpenCartJson.Str(order, "customer_group_name")) + " (" + OpenCartJson.Str(order, "customer_group_code") + ")"),
            ("Customer group (source)", customerGroupId > 0 ? Decode(context.Source?.GetCustomerGroupName(customerGroupId)) : null),
            ("Customer", OpenCartJson.Long(order, "customer_id") is > 0 ? $"customer #{OpenCartJson.Long(order, "customer_id")}" : "guest " + OpenCartJson.Str(order, "email")),
            ("Affiliate", OpenCartJson.Long(order, "affiliate_id") is > 0 ? $"{OpenCartJson.Str(order, "affiliate_name")}{OpenCartJson.Long(order, "affiliate_id")}" : null),
            ("Language", OpenCartJson.Str(order, "language_code") + " (" + OpenCartJson.Str(order, "language_name") + ")"),
            ("IP", OpenCartJson.Str(order, "ip")),
            ("Forwarded IP", OpenCartJson.Str(order, "forwarded_ip")),
        ];
        foreach (var (key, value) in headerFacts)
            if (!string.IsNullOrWhiteSpace(value))
                header.Append($" · {key}: {value}");
        notes.Add(header.ToString());

        //the customer-supplied comment, written by the customer at checkout
        if (!string.IsNullOrWhiteSpace(OpenCartJson.Str(order, "comment")))
            notes.Add("Customer comment: " + Decode(OpenCartJson.Str(order, "comment")).Trim());

        //totals - every source total line with its code, amount and kind
        var totalLines = new List<string>();
        foreach (var ocTotal in OpenCartJson.Arr(order, "totals"))
        {
            var code = OpenCartJson.Str(ocTotal, "code")?.Trim().ToLowerInvariant() ?? string.Empty;
            var value = OpenCartJson.Dec(ocTotal, "value") ?? 0M;
            var title = HtmlHelper.SingleLine(Decode(OpenCartJson.Str(ocTotal, "title"))) ?? code;

            var kind = code switch
            {
                "coupon" => " (coupon discount)",
                "voucher" or "reward" or "credit" => " (deduction)",
                _ when !_knownTotalCodes.Contains(code) && value > 0M => " (surcharge)",
                _ when !_knownTotalCodes.Contains(code) && value < 0M => " (deduction)",
                _ => string.Empty
            };
            totalLines.Add($"{title} [{code}] {Money(context, value)}{kind}");

            //the coupon code is shown in brackets within the coupon total's title
            if (code == "coupon")
            {
                var match = _couponCodeRegex.Match(title);
                if (match.Success)
                    notes.Add("Coupon code: " + match.Groups[1].Value.Trim());
            }
        }
        if (totalLines.Any())
            notes.Add("Totals: " + string.Join(" · ", totalLines));

        var coupons = OpenCartJson.Arr(order, "coupon_history").ToList();
        if (coupons.Any())
            notes.Add("Coupons used: " + string.Join(" · ", coupons.Select(coupon =>
                $"coupon #{OpenCartJson.Long(coupon, "coupon_id")} amount {Money(context, OpenCartJson.Dec(coupon, "amount") ?? 0M)}")));

        var vouchers = OpenCartJson.Arr(order, "voucher_history").ToList();
        if (vouchers.Any())
            notes.Add("Vouchers used: " + string.Join(" · ", vouchers.Select(voucher =>
                $"voucher #{OpenCartJson.Long(voucher, "voucher_id")} amount {Money(context, OpenCartJson.Dec(voucher, "amount") ?? 0M)}")));

        //custom fields of the order, the payment address and the shipping address
        var customFieldLines = ReadCustomFields(OpenCartJson.Get(order, "custom_field"))
            .Concat(ReadCustomFields(OpenCartJson.Get(order, "payment_custom_field")).Select(line => "payment: " + line))
            .Concat(ReadCustomFields(OpenCartJson.Get(order, "shipping_custom_field")).Select(line => "shipping: " + line))
            .ToList();
        if (customFieldLines.Any())
            notes.Add("Custom fields (rendered at storefront checkout in OpenCart, NOT below): " + string.Join(" · ", customFieldLines));

        //per-line remarks - placeholders, name/SKU differences, subscriptions and reward points
        var foreignLines = new List<string>();
        foreach (var item in items)
        {
            var bubbleName = HtmlHelper.SingleLine(Decode(OpenCartJson.Str(item.Line, "name")));
            var bubbleSku = HtmlHelper.Code(Decode(OpenCartJson.Str(item.Line, "model")));
            var childNotes = new List<string>();
            if (item.IsPlaceholder)
                childNotes.Add($"foreign: source product #{OpenCartJson.Long(item.Line, "product_id")} - SKU did NOT resolve in the catalogue, placeholder line");
            else if (!string.IsNullOrEmpty(bubbleName) && !string.Equals(bubbleName, item.Product.Name, StringComparison.OrdinalIgnoreCase))
                childNotes.Add("internal: catalogue name " + item.Product.Name);
            if (!item.IsPlaceholder && !string.IsNullOrEmpty(bubbleSku) && !string.Equals(bubbleSku, item.Product.Sku, StringComparison.OrdinalIgnoreCase))
                childNotes.Add("internal: store SKU " + bubbleSku);
            if (OpenCartJson.Long(item.Line, "subscription_id") is > 0)
                childNotes.Add($"internal: subscription #{OpenCartJson.Long(item.Line, "subscription_id")}");
            if ((OpenCartJson.Int(item.Line, "reward") ?? 0) != 0)
                childNotes.Add($"{OpenCartJson.Int(item.Line, "reward")} reward points");
            if (childNotes.Any())
                foreignLines.Add(bubbleName + ": " + string.Join("; ", childNotes));
        }
        if (foreignLines.Any())
            notes.Add("Lines with notes (migrated, see per-line notes): " + string.Join(" · ", foreignLines));

        //amounts stay in the source currency when it has no nopCommerce counterpart
        if (context.SourceNopCurrency == null &&
            !string.Equals(context.Source?.DefaultCurrencyCode, context.PrimaryCurrency?.CurrencyCode, StringComparison.OrdinalIgnoreCase))
            notes.Add("Amounts are in the source currency " + context.Source?.DefaultCurrencyCode);

        //the order e-mail, when the customer record has none
        if (customer.Email == null && !string.IsNullOrEmpty(OpenCartJson.Str(order, "email")))
            notes.Add("Customer: " + OpenCartJson.Str(order, "email"));

        return notes;
    }
}

using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class OrderMigrator : EntityMigratorBase
{
    /// <summary>
    /// Extracts the order header rows page by page, optionally restricted to the configured date range.
    /// </summary>
    public override async Task ExtractAsync(MigrationContext context)
    {
        if (IsCurrencyBlocked(context))
            throw new MigrationStepSkippedException(
                $"Order migration skipped - the source order currency {context.Source?.DefaultCurrencyCode} is not configured in nopCommerce.");

        await BeginExtractAsync(context);
        var settings = context.Settings;

        var fromUtc = OpenCartJson.FromUtc(settings.OrdersFromDateUtc, context.TimeZone);
        var toUtc = OpenCartJson.FromUtc(settings.OrdersToDateUtc, context.TimeZone);
        var parameters = new Dictionary<string, object>();
        if (fromUtc.HasValue)
            parameters["from_date"] = fromUtc.Value;
        if (toUtc.HasValue)
            parameters["to_date"] = toUtc.Value;

        await ExtractPagedAsync(context, "Order",
            OpenCartQueries.OrderPage(context.Schema, context.StoreFilter, settings.ImportMissingOrders,
                fromUtc.HasValue, toUtc.HasValue),
            "order_id", async rows => await BuildPageAsync(context, rows), parameters);

        await EndExtractAsync(context);
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        if (IsCurrencyBlocked(context))
            throw new MigrationStepSkippedException(
                $"Order migration skipped - the source order currency {context.Source?.DefaultCurrencyCode} is not configured in nopCommerce.");

        if (context.Settings.OrderNumberMode == OrderNumberMode.PrefixedTimestamp &&
            string.IsNullOrWhiteSpace(context.Settings.OrderNumberPrefix))
        {
            await WarnOnceAsync(context, "order-number-prefix",
                "Order number mode is PrefixedTimestamp but no prefix is configured - order numbers are derived from the timestamps alone, which can collide when many orders share a timestamp.");
        }

        if (_taxSettings.PricesIncludeTax)
        {
            await WarnOnceAsync(context, "prices-include-tax",
                "The customer's configured \"prices include tax\" setting is enabled - migrated orders are written with InclTax flags derived from the totals, but re-running the migration after changing this setting can double-count tax.");
        }

        foreach (var type in new[]
                 {
                     OpenCartEntityType.Product, OpenCartEntityType.Customer, OpenCartEntityType.GuestCustomer,
                     OpenCartEntityType.DeletedProduct, OpenCartEntityType.Coupon, OpenCartEntityType.Voucher
                 })
        {
            await _services.MapService.PreloadAsync(context.StoreId, type);
        }

        await LoadRootsAsync(context, new[] { OpenCartEntityType.Order }, OpenCartMigrationDefaults.LoadBatchOrders,
            async batch => await PrepareBatchAsync(context, batch),
            async (row, json) => await LoadOrderAsync(context, row, json));
    }

    protected static string Money(MigrationContext context, decimal amount) =>
        MoneyHelper.Format(amount, context.Source?.DefaultCurrencyCode);

    /// <summary>
    /// Flattens an OpenCart <c>custom_field</c> value into display lines, one per filled field.
    /// Array values are joined; a field without a value is skipped.
    /// </summary>
    protected static IList<string> ReadCustomFields(JsonElement? value)
    {
        var result = new List<string>();
        if (PhpSerialized.ToNode(value) is not JsonObject node)
            return result;
        foreach (var (fieldId, valueNode) in node)
        {
            var raw = valueNode switch
            {
                null => null,
                JsonArray array => string.Join(", ", array.Select(element =>
                    element is JsonValue jsonValue && jsonValue.TryGetValue<string>(out var text)
                        ? text
                        : element?.ToJsonString())),
                JsonValue jsonValue when jsonValue.TryGetValue<string>(out var text) => text,
                _ => valueNode.ToJsonString()
            };
            if (!string.IsNullOrWhiteSpace(raw))
                result.Add($"Custom field {fieldId}: {Decode(raw)}");
        }

        return result;
    }

    /// <summary>
    /// Derives the nopCommerce totals from the order totals and its line items.
    /// The tax breakdown is reconstructed from the <c>tax</c> rows, whose titles carry the rate.
    /// </summary>
    protected static OrderTotals ComputeTotals(JsonElement order, IList<JsonElement> lines)
    {
        var totals = OpenCartJson.Arr(order, "totals").ToList();
        var lineTotal = lines.Sum(line => (OpenCartJson.Dec(line, "tax") ?? 0m) * Math.Max(1, OpenCartJson.Int(line, "quantity") ?? 1));
        var subTotal = totals.Any(total => TotalCode(total) == "sub_total")
            ? SumTotals(totals, "sub_total")
            : lines.Sum(line => (OpenCartJson.Dec(line, "price_tax") ?? OpenCartJson.Dec(line, "price") ?? 0m)
                                * Math.Max(1, OpenCartJson.Int(line, "quantity") ?? 1));
        var orderTotal = SumTotals(totals, "total");
        var shipping = SumTotals(totals, "shipping");
        var taxTotal = SumTotals(totals, "tax");

        var taxAmounts = new List<(decimal Rate, decimal Amount)>();
        foreach (var total in totals.Where(total => TotalCode(total) == "tax"))
        {
            var match = _taxRateRegex.Match(HtmlHelper.Decode(OpenCartJson.Str(total, "title")) ?? string.Empty);
            if (match.Success &&
                decimal.TryParse(match.Groups[1].Value.Replace(',', '.'), System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out var rate))
            {
                taxAmounts.Add((rate,OpenCartJson.Dec(total, "value") ?? 0m));
            }
        }

        var otherTotals = totals.Where(total => !_knownTotalCodes.Contains(TotalCode(total))).ToList();
        var couponTotal = totals.Where(total => TotalCode(total) == "coupon")
            .Sum(total => Math.Abs(OpenCartJson.Dec(total, "value") ?? 0m));
        var discountTotal = totals.Where(total => TotalCode(total) is "credit" or "voucher" or "reward")
                                .Sum(total => Math.Abs(OpenCartJson.Dec(total, "value") ?? 0m))
                            + otherTotals.Where(total => (OpenCartJson.Dec(total, "value") ?? 0m) < 0m)
                                .Sum(total => Math.Abs(OpenCartJson.Dec(total, "value") ?? 0m));
        var chargeTotal = otherTotals.Where(total => (OpenCartJson.Dec(total, "value") ?? 0m) > 0m)
            .Sum(total => OpenCartJson.Dec(total, "value") ?? 0m);
        var shippingTax = Math.Max(0m, taxTotal - lineTotal);
        var taxByRate = taxAmounts.GroupBy(item => item.Rate)
            .Select(group => (group.Key, group.Sum(item => item.Amount))).ToList();
        return new OrderTotals(subTotal, lineTotal, shipping, shippingTax, taxTotal, taxByRate, couponTotal,
            discountTotal, chargeTotal, orderTotal);
    }

    protected static string TotalCode(JsonElement total) =>
        OpenCartJson.Str(total, "code")?.Trim().ToLowerInvariant() ?? string.Empty;

    protected static decimal SumTotals(IEnumerable<JsonElement> totals, string code) =>
        totals.Where(total => TotalCode(total) == code).Sum(total => OpenCartJson.Dec(total, "value") ?? 0m);
}

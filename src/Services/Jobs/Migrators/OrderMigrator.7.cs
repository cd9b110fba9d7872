using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrate OpenCart orders and their line items into nopCommerce.
/// </summary>
public partial class OrderMigrator : EntityMigratorBase
{
    protected static readonly Regex _taxRateRegex = new(@"^(.+?)\s*&nbsp;\s*([0-9]+(?:\.[0-9]+)?)\s*%$", RegexOptions.Compiled);
    protected static readonly Regex _couponCodeRegex = new(@"\(([^)]+)\)", RegexOptions.Compiled);
    protected static readonly string[] _knownTotalCodes =
    [
        OpenCartOrderTotalCodes.SubTotal,
        OpenCartOrderTotalCodes.Tax,
        OpenCartOrderTotalCodes.HandlingFees,
        OpenCartOrderTotalCodes.OrderTotal,
        OpenCartOrderTotalCodes.Credit,
        OpenCartOrderTotalCodes.Coupon,
        OpenCartOrderTotalCodes.Reward,
        OpenCartOrderTotalCodes.Voucher,
    ];

    protected record PreparedItem(
        OrderItem Item,
        string Key,
        JsonElement Line,
        Product Product,
        bool IsPlaceholder);

    protected record OrderTotals(
        decimal SubTotal,
        decimal ItemTax,
        decimal Shipping,
        decimal ShippingTax,
        decimal Tax,
        IList<(decimal Rate, decimal Amount)> TaxRates,
        decimal CouponDiscount,
        decimal OrderDiscount,
        decimal Fees,
        decimal Total);

    protected async Task<decimal> GetRecordedVoucherAmountAsync(MigrationContext context, JsonElement json)
    {
        if (!context.Settings.RecordVoucherUsage)
            return 0;

        decimal amount = 0;
        foreach (JsonElement voucher in OpenCartJson.Arr(json, "voucher_history"))
        {
            MigrationMap map = await _services.MapService.GetAsync(
                context.StoreId,
                SourceKeys.Voucher(OpenCartJson.Long(voucher, "voucher_id") ?? 0));
            if (OpenCartJson.Long(voucher, "voucher_id") is > 0 && map?.NopEntityId > 0 &&
                !ReadExtraBool(map, "voucher_redemption_unmapped"))
            {
                amount += Math.Abs(OpenCartJson.Dec(voucher, "amount") ?? 0);
            }
        }
        return amount;
    }

    protected async Task<decimal> GetCurrencyRateAsync(MigrationContext context, JsonElement json)
    {
        string? code = OpenCartJson.Str(json, "currency_code")?.Trim();
        if (!string.IsNullOrEmpty(code) && !await context.GetOrAddAsync(
            "currency_" + code.ToUpperInvariant(),
            async () => await _services.CurrencyService.GetCurrencyByCodeAsync(code) != null))
            await WarnOnceAsync(context, "currency_" + code, $"Currency '{code}' was not found in nopCommerce; the primary currency code was used.");

        decimal sourceRate = OpenCartJson.Dec(json, "currency_value") ?? 1;
        if (sourceRate <= 0)
            return 1;

        decimal orderStoreRate = await GetSourceToPrimaryRateAsync(context);
        return Math.Round(sourceRate / (orderStoreRate > 0 ? orderStoreRate : 1), 8);
    }

    protected async Task<LoadResult> UpdateOrderAsync(
        MigrationContext context,
        Order order,
        MigrationStaging row,
        JsonElement json,
        MigrationOrderStatus mapping,
        string hash,
        bool stockAdjusted)
    {
        bool hasItems = (await _orderService.GetOrderItemsAsync(order.Id, isShipEnabled: true)).Any();
        (int OrderStatusId, int PaymentStatusId, int ShippingStatusId) oldStatuses =
            (order.OrderStatusId, order.PaymentStatusId, order.ShippingStatusId);
        await SetStatusesAsync(context, order, json, mapping, hasItems);

        await _orderService.UpdateOrderAsync(order);

        int notes = await SaveHistoryNotesAsync(context, order, json);
        bool shipped = await SaveShipmentAsync(context, order, json, mapping);
        await SaveUsageAsync(context, order, json);
        if (context.Settings.ImportOrderNotes &&
            (oldStatuses != (order.OrderStatusId, order.PaymentStatusId, order.ShippingStatusId) ||
                notes > 0 || shipped))
        {
            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id,
                Note = "Originally " + GetStatusName(context, OpenCartJson.Int(json, "order_status_id") ?? 0) +
                    (notes > 0 ? $" Imported {notes} OpenCart order history notes." : string.Empty) +
                    (shipped ? " Imported shipment." : string.Empty),
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow
            });
        }

        await _services.MapService.SaveAsync(
            context.StoreId,
            OpenCartEntityType.Order,
            row.SourceKey,
            nameof(Order),
            order.Id,
            context.Run.Id,
            true,
            order.CustomOrderNumber,
            0,
            OpenCartJson.OcDate(json, "date_added", context.TimeZone),
            hash,
            BuildExtra(json, stockAdjusted));

        return LoadResult.Updated(order.Id);
    }
}

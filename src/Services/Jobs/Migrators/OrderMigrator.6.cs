using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class OrderMigrator : EntityMigratorBase
{
    protected const string ImportTag = "[OpenCart import]";

    protected async Task SetStatusesAsync(MigrationContext context, Order order, JsonElement json,
        MigrationOrderStatus mapping, bool hasShippableItems)
    {
        order.OrderStatus = mapping.OrderStatus;
        order.PaymentStatus = mapping.PaymentStatus;
        order.ShippingStatus = hasShippableItems ? mapping.ShippingStatus : ShippingStatus.ShippingNotRequired;
        DateTime? paidDate = null;
        if (order.PaymentStatus == PaymentStatus.Paid)
        {
            foreach (var history in OpenCartJson.Arr(json, "history").OrderBy(h => OpenCartJson.LocalDate(h, "date_added") ?? DateTime.MaxValue).ThenBy(h => OpenCartJson.Long(h, "order_history_id") ?? 0))
                if ((await MapStatusAsync(context, OpenCartJson.Int(history, "order_status_id") ?? 0)).PaymentStatus ==
                    PaymentStatus.Paid)
                {
                    paidDate = OpenCartJson.OcDate(history, "date_added", context.TimeZone);
                    break;
                }

            paidDate ??= OpenCartJson.OcDate(json, "date_added", context.TimeZone) ?? order.CreatedOnUtc;
        }

        order.PaidDateUtc = paidDate;
    }

    protected async Task<bool> IsImportedForOrderAsync(MigrationContext context, string key, int orderId)
    {
        var map = await _services.MapService.GetAsync(context.StoreId, key);
        return map != null && map.ParentNopEntityId == orderId;
    }

    protected static bool ReadStockAdjusted(MigrationMap map) => ReadExtraBool(map, "stockAdjusted");

    protected async Task DeductStockAsync(int productId, int quantity, string attributesXml, string message)
    {
        Product product = await _productService.GetProductByIdAsync(productId);
        if (product == null || quantity <= 0)
            return;
        switch (product.ManageInventoryMethod)
        {
            case ManageInventoryMethod.ManageStock:
                if (product.UseMultipleWarehouses)
                    await _productService.AdjustInventoryAsync(product, -quantity, attributesXml, message);
                else
                {
                    product.StockQuantity -= quantity;
                    await _productService.UpdateProductAsync(product);
                    await _productService.AddStockQuantityHistoryEntryAsync(product, -quantity, product.StockQuantity, product.WarehouseId, message);
                }
                break;
            case ManageInventoryMethod.ManageStockByAttributes:
                ProductAttributeCombination combination =
                    await _productAttributeParser.FindProductAttributeCombinationAsync(product, attributesXml, true);
                if (combination == null)
                    return;
                combination.StockQuantity -= quantity;
                await _productAttributeService.UpdateProductAttributeCombinationAsync(combination);
                await _productService.AddStockQuantityHistoryEntryAsync(product, -quantity, combination.StockQuantity, 0, message, combination.Id);
                break;
        }
    }

    protected async Task<int> SaveHistoryNotesAsync(MigrationContext context, Order order, JsonElement json)
    {
        if (!context.Settings.ImportOrderHistoryAsNotes)
            return 0;
        int added = 0;
        foreach (var history in OpenCartJson.Arr(json, "history"))
        {
            long historyId = OpenCartJson.Long(history, "order_history_id") ?? 0;
            if (historyId == 0) continue;
            string key = SourceKeys.OrderHistory(historyId);
            if (await IsImportedForOrderAsync(context, key, order.Id))
                continue;
            string comment = Decode(OpenCartJson.Str(history, "comment"))?.Trim();
            var note = new OrderNote
            {
                OrderId = order.Id,
                Note = GetStatusName(context, OpenCartJson.Int(history, "order_status_id") ?? 0)
                       + (string.IsNullOrEmpty(comment) ? string.Empty : $" -- {comment}"),
                DisplayToCustomer = OpenCartJson.Bool(history, "notify"),
                CreatedOnUtc = OpenCartJson.OcDate(history, "date_added", context.TimeZone) ?? order.CreatedOnUtc
            };
            await _orderService.InsertOrderNoteAsync(note);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.OrderHistory, key, nameof(OrderNote), note.Id, context.Run.Id, true, null, order.Id);
            added++;
        }

        return added;
    }

    protected async Task<bool> SaveShipmentAsync(MigrationContext context, Order order, JsonElement json,
        MigrationOrderStatus mapping)
    {
        if (!context.Settings.CreateShipmentsForShippedStatuses || !mapping.CreateShipment || order.ShippingStatus is ShippingStatus.ShippingNotRequired)
            return false;
        long shipmentId = OpenCartJson.Long(json, "order_id") ?? 0;
        string key = SourceKeys.OrderShipment(shipmentId);
        if (await IsImportedForOrderAsync(context, key, order.Id))
            return false;
        var items = await _orderService.GetOrderItemsAsync(order.Id, isShipEnabled: true);
        if (!items.Any())
            return false;
        int statusId = OpenCartJson.Int(json, "order_status_id") ?? 0;
        JsonElement match = OpenCartJson.Arr(json, "history").Where(h => OpenCartJson.Int(h, "order_status_id") == statusId).OrderBy(h => OpenCartJson.LocalDate(h, "date_added") ?? DateTime.MaxValue).FirstOrDefault();
        DateTime shipped = (match.ValueKind == JsonValueKind.Object ? OpenCartJson.OcDate(match, "date_added", context.TimeZone) : null) ?? OpenCartJson.OcDate(json, "date_modified", context.TimeZone) ?? order.CreatedOnUtc;
        var shipment = new Shipment
        {
            OrderId = order.Id,
            TrackingNumber = string.Empty,
            TotalWeight = items.Sum(item => (item.ItemWeight ?? 0) * item.Quantity),
            ShippedDateUtc = shipped,
            DeliveryDateUtc = mapping.ShippingStatus == ShippingStatus.Delivered ? shipped : null,
            ReadyForPickupDateUtc = null,
            AdminComment = $"{ImportTag} {GetStatusName(context, statusId)}",
            CreatedOnUtc = shipped
        };
        await _shipmentService.InsertShipmentAsync(shipment);
        foreach (var item in items)
            await _shipmentService.InsertShipmentItemAsync(new ShipmentItem { ShipmentId = shipment.Id, OrderItemId = item.Id, Quantity = item.Quantity, WarehouseId = 0 });
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Order, key, nameof(Shipment), shipment.Id, context.Run.Id, true, null, order.Id);
        return true;
    }

    protected async Task SaveUsageAsync(MigrationContext context, Order order, JsonElement json)
    {
        if (context.Settings.RecordCouponUsage)
            foreach (var coupon in OpenCartJson.Arr(json, "coupon_history"))
            {
                long historyId = OpenCartJson.Long(coupon, "coupon_history_id") ?? 0;
                int discountId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Coupon(OpenCartJson.Long(coupon, "coupon_id") ?? 0));
                if (historyId != 0 && discountId != 0)
                {
                    string key = SourceKeys.CouponHistory(historyId);
                    if (!await IsImportedForOrderAsync(context, key, order.Id) && await _discountService.GetDiscountByIdAsync(discountId) != null)
                    {
                        DiscountUsageHistory usage = new() { DiscountId = discountId, OrderId = order.Id, CreatedOnUtc = OpenCartJson.OcDate(coupon, "date_added", context.TimeZone) ?? order.CreatedOnUtc };
                        await _discountService.InsertDiscountUsageHistoryAsync(usage);
                        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.CouponHistory, key, nameof(DiscountUsageHistory), usage.Id, context.Run.Id, true, null, order.Id);
                    }
                }
            }
        if (context.Settings.RecordVoucherUsage)
            foreach (var coupon in OpenCartJson.Arr(json, "voucher_history"))
            {
                long historyId = OpenCartJson.Long(coupon, "voucher_history_id") ?? 0;
                var voucherMap = await _services.MapService.GetAsync(context.StoreId, SourceKeys.Voucher(OpenCartJson.Long(coupon, "voucher_id") ?? 0));
                int giftCardId = voucherMap?.NopEntityId ?? 0;
                if (historyId != 0 && giftCardId != 0 && !ReadExtraBool(voucherMap, "isCredit"))
                {
                    string key = SourceKeys.VoucherHistory(historyId);
                    if (!await IsImportedForOrderAsync(context, key, order.Id) && await _giftCardService.GetGiftCardByIdAsync(giftCardId) != null)
                    {
                        GiftCardUsageHistory usage = new() { GiftCardId = giftCardId, UsedWithOrderId = order.Id, UsedValue = await ToPrimaryAsync(context, Math.Abs(OpenCartJson.Dec(coupon, "amount") ?? 0)), CreatedOnUtc = OpenCartJson.OcDate(coupon, "date_added", context.TimeZone) ?? order.CreatedOnUtc };
                        await _giftCardService.InsertGiftCardUsageHistoryAsync(usage);
                        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.VoucherHistory, key, nameof(GiftCardUsageHistory), usage.Id, context.Run.Id, true, null, order.Id);
                    }
                }
            }
    }

    protected static string BuildExtra(JsonElement json, bool stockAdjusted) => new JsonObject { ["orderStatusId"] = OpenCartJson.Int(json, "order_status_id"), ["total"] = OpenCartJson.Dec(json, "total"), ["fingerprint"] = OpenCartJson.Str(json, "fingerprint"), ["stockAdjusted"] = stockAdjusted }.ToJsonString();
}

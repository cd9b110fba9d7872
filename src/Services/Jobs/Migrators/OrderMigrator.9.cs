using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class OrderMigrator : EntityMigratorBase
{
    protected async Task<LoadResult> LoadOrderAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var settings = context.Settings;
        var sourceOrderId = OpenCartJson.Long(json, "order_id") ?? SourceKeys.Parse(row.SourceKey).Item2;

        var source = OpenCartJson.Int(json, "order_status_id");
        var status = await MapStatusAsync(context, source ?? 0);
        if (status.Skip && !(source is null or 0 && settings.ImportMissingOrders))
            return LoadResult.Skipped($"order status {GetStatusName(context, source ?? 0)} excluded (option enabled)");

        var dateModified = OpenCartJson.OcDate(json, "date_modified", context.TimeZone);
        var contentHash = TextHelper.GetHash(row.Json);

        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var order = map is null ? null : await _orderService.GetOrderByIdAsync(map.NopEntityId);
        var isNew = order is null || order.Deleted;

        if (!isNew && !ShouldUpdate(context, map!, dateModified, contentHash))
            return LoadResult.Skipped(null, order!.Id);

        if (!isNew && !string.IsNullOrEmpty(map!.ContentHash))
            return await UpdateOrderAsync(context, order!, row, json, status, contentHash, ReadStockAdjusted(map));

        if (!isNew)
            await LogAsync(context, MigrationLogLevel.Info,
                $"Importing order OC {sourceOrderId} as a placeholder shell (stock deducted once, per line, as each line resolves later in this run or a later one).", entityType: OpenCartEntityType.Order, key: row.SourceKey, nopEntityId: order!.Id);

        if (context.SourceNopCurrency is null && !string.Equals(context.Source?.DefaultCurrencyCode, context.PrimaryCurrency?.CurrencyCode, StringComparison.OrdinalIgnoreCase))
            await WarnOnceAsync(context, "order-import-stores-default-currency",
                $"A migrated store uses OpenCart default currency '{context.Source?.DefaultCurrencyCode}', but no matching nopCommerce currency is installed/published, so imported order monetary values are stored unconverted as a transaction-at-import-time record (prices vary by currency-match quality).");

        var customer = await GetCustomerAsync(context, json);
        var lines = GetLines(row.SourceKey, json);
        var items = await PrepareItemsAsync(context, json, lines, status.PaymentStatus);
        var hasShippableItems = items.Any(item => item.Product.IsShipEnabled);
        var needsShipping = hasShippableItems || !string.IsNullOrWhiteSpace(OpenCartJson.Str(json, "shipping_method"));
        var totals = ComputeTotals(json, lines);

        var stockAdjusted = false;
        Order nopOrder;

        if (isNew)
        {
            var paymentBlock = OpenCartJson.Get(json, OrderMigrationAttributes.PaymentAddress);
            var shippingBlock = OpenCartJson.Get(json, OrderMigrationAttributes.ShippingAddress);
            var saveToPayment = paymentBlock.HasValue && AddressHelper.HasContent(paymentBlock.Value);
            var saveToShipping = shippingBlock.HasValue && AddressHelper.HasContent(shippingBlock.Value);
            var billing = await SaveAddressAsync(context, saveToPayment ? paymentBlock : (saveToShipping ? shippingBlock : null), json, customer);

            Address? shipping = null;
            if (needsShipping)
                shipping = await SaveAddressAsync(context, saveToShipping ? shippingBlock : (saveToPayment ? paymentBlock : null), json, customer);

            var shippingCode = OpenCartJson.Str(json, OrderMigrationAttributes.ShippingMethodCode)?.Trim() ?? string.Empty;
            var pickupInStore = needsShipping && shippingCode.StartsWith("pickup.", StringComparison.OrdinalIgnoreCase);
            var voucherCode = OpenCartJson.Str(json, OrderMigrationAttributes.PaymentMethodCode)?.Trim();

            var customValues = new CustomValues
            {
                new CustomValue("Source", HtmlHelper.SingleLine(EntityMigratorBase.Decode(OpenCartJson.Str(json, "shipping_method"))) ?? string.Empty, (CustomValueDisplayLocation)2, false, null),
                new CustomValue("OpenCart order id", sourceOrderId.ToString(CultureInfo.InvariantCulture), (CustomValueDisplayLocation)2, false, null),
            };
            if ((OpenCartJson.Long(json, "affiliate_id") ?? 0) > 0)
                customValues.Add(new CustomValue("Affiliate reference", $"{OpenCartJson.Str(json, "affiliate_email")}{OpenCartJson.Long(json, "affiliate_id")}", (CustomValueDisplayLocation)2, false, null));

            var taxRateBuilder = new StringBuilder();
            foreach (var (rate, amount) in totals.TaxRates)
                taxRateBuilder.Append(FormattableString.Invariant($"{rate}:{await ToPrimaryAsync(context, amount)};"));

            nopOrder = new Order
            {
                OrderGuid = Guid.NewGuid(),
                StoreId = context.StoreId,
                CustomerId = customer.Id,
                BillingAddressId = billing.Id,
                ShippingAddressId = shipping?.Id,
                PickupInStore = pickupInStore,
                PickupAddressId = null,
                CustomerCurrencyCode = OpenCartJson.Str(json, "currency_code")?.Trim() ?? context.PrimaryCurrency?.CurrencyCode,
                CurrencyRate = await GetCurrencyRateAsync(context, json),
                CustomerTaxDisplayType = TaxDisplayType.ExcludingTax,
                VatNumber = string.Empty,
                OrderSubtotalExclTax = await ToPrimaryAsync(context, totals.SubTotal),
                OrderSubtotalInclTax = await ToPrimaryAsync(context, totals.SubTotal + totals.ItemTax),
                OrderSubTotalDiscountExclTax = await ToPrimaryAsync(context, totals.CouponDiscount),
                OrderSubTotalDiscountInclTax = await ToPrimaryAsync(context, totals.CouponDiscount),
                OrderShippingExclTax = await ToPrimaryAsync(context, totals.Shipping),
                OrderShippingInclTax = await ToPrimaryAsync(context, totals.Shipping + totals.ShippingTax),
                PaymentMethodAdditionalFeeExclTax = await ToPrimaryAsync(context, totals.Fees),
                PaymentMethodAdditionalFeeInclTax = await ToPrimaryAsync(context, totals.Fees),
                TaxRates = taxRateBuilder.ToString(),
                OrderTax = await ToPrimaryAsync(context, totals.Tax),
                OrderDiscount = await ToPrimaryAsync(context, Math.Max(0, totals.OrderDiscount - await GetRecordedVoucherAmountAsync(context, json))),
                OrderTotal = await ToPrimaryAsync(context, totals.Total),
                RefundedAmount = 0,
                RewardPointsHistoryEntryId = null,
                RedeemedRewardPointsEntryId = null,
                CheckoutAttributeDescription = string.Empty,
                CheckoutAttributesXml = string.Empty,
                CustomerLanguageId = LanguageId(context, OpenCartJson.Int(json, "language_id") ?? 0) ?? (context.DefaultLanguage?.Id ?? 0),
                AffiliateId = 0,
                CustomerIp = Nop.Core.CommonHelper.EnsureMaximumLength(OpenCartJson.Str(json, "ip")?.Trim(), 100),
                AllowStoringCreditCardNumber = false,
                CardNumber = string.Empty,
                CardCvv2 = string.Empty,
                PaymentMethodSystemName = settings.PaymentMethodFromCode
                    ? Nop.Core.CommonHelper.EnsureMaximumLength(OpenCartMigrationDefaults.PaymentMethodCodePrefix + (string.IsNullOrEmpty(voucherCode) ? "none" : voucherCode), 400)
                    : OpenCartMigrationDefaults.PaymentMethodSystemName,
                ShippingMethod = Nop.Core.CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(EntityMigratorBase.Decode(OpenCartJson.Str(json, "shipping_method"))), 400),
                ShippingRateComputationMethodSystemName = OpenCartMigrationDefaults.ShippingRateComputationMethodSystemName,
                CustomValuesXml = customValues.SerializeToXml(),
                SubscriptionTransactionId = null,
                Deleted = false,
                CreatedOnUtc = OpenCartJson.OcDate(json, "date_added", context.TimeZone) ?? DateTime.UtcNow,
            };

            await SetStatusesAsync(context, nopOrder, json, status, hasShippableItems);

            var customOrderNumber = GetCustomOrderNumber(context, json);
            if (!string.IsNullOrEmpty(customOrderNumber))
            {
                if (await _orderService.GetOrderByCustomOrderNumberAsync(customOrderNumber) is not null)
                {
                    var uniqueNumber = $"{customOrderNumber}-OC{sourceOrderId}";
                    await WarnAsync(context,
                        $"Custom order number '{customOrderNumber}' of OpenCart order {sourceOrderId} is already in use; the order is saved as {uniqueNumber}",
                        OpenCartEntityType.Order, row.SourceKey, 0);
                    customOrderNumber = uniqueNumber;
                }

                nopOrder.CustomOrderNumber = customOrderNumber;
            }
            else
            {
                nopOrder.CustomOrderNumber = string.Empty;
            }

            await _orderService.InsertOrderAsync(nopOrder);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Order, row.SourceKey,
                nameof(Order), nopOrder.Id, context.Run.Id, true, nopOrder.CustomOrderNumber, contentHash: string.Empty);

            if (string.IsNullOrEmpty(nopOrder.CustomOrderNumber))
            {
                nopOrder.CustomOrderNumber = _customNumberFormatter.GenerateOrderCustomNumber(nopOrder);
                await _orderService.UpdateOrderAsync(nopOrder);
            }

            var computedTotal = totals.SubTotal + totals.Shipping + totals.Fees + totals.Tax - totals.CouponDiscount - totals.OrderDiscount;
            if (Math.Abs(computedTotal - totals.Total) > 0.05m)
                await WarnAsync(context,
                    $"Order OC {sourceOrderId}: source total differs by {(totals.Total - computedTotal).ToString("0.00", CultureInfo.InvariantCulture)} from its components " +
                    $"(computed {computedTotal.ToString("0.00", CultureInfo.InvariantCulture)}, source {totals.Total.ToString("0.00", CultureInfo.InvariantCulture)}).",
                    OpenCartEntityType.Order, row.SourceKey, nopOrder.Id);
        }
        else
        {
            nopOrder = order!;
            stockAdjusted = ReadStockAdjusted(map!);
        }

        var existingItems = !isNew
            ? await _orderService.GetOrderItemsAsync(nopOrder.Id)
            : [];

        foreach (var item in items)
        {
            var itemMap = isNew || string.IsNullOrEmpty(item.Key)
                ? null
                : await _services.MapService.GetAsync(context.StoreId, item.Key);

            var existing = itemMap is not null && itemMap.ParentNopEntityId == nopOrder.Id
                ? existingItems.FirstOrDefault(existingItem => existingItem.Id == itemMap.NopEntityId)
                : null;

            if (existing is not null)
            {
                item.Item.Id = existing.Id;
                item.Item.Quantity = existing.Quantity;
                item.Item.AttributesXml = existing.AttributesXml;
                continue;
            }

            item.Item.OrderId = nopOrder.Id;
            await _orderService.InsertOrderItemAsync(item.Item);

            if (!string.IsNullOrEmpty(item.Key))
            {
                await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.OrderProduct, item.Key,
                    nameof(OrderItem), item.Item.Id, context.Run.Id, true, null, nopOrder.Id);
            }
        }

        if (settings.ImportOrderNotes && (isNew || !(await _orderService.GetOrderNotesByOrderIdAsync(nopOrder.Id)).Any()))
        {
            foreach (var text in BuildNotes(context, json, items, totals, customer))
            {
                await _orderService.InsertOrderNoteAsync(new OrderNote
                {
                    OrderId = nopOrder.Id,
                    Note = text,
                    DisplayToCustomer = false,
                    CreatedOnUtc = nopOrder.CreatedOnUtc
                });
            }
        }

        await SaveHistoryNotesAsync(context, nopOrder, json);

        await SaveShipmentAsync(context, nopOrder, json, status);
        await SaveUsageAsync(context, nopOrder, json);

        if (settings.AdjustStockOnOrderImport && !stockAdjusted && nopOrder.OrderStatus != OrderStatus.Cancelled
            && nopOrder.ShippingStatus == ShippingStatus.NotYetShipped)
        {
            foreach (var item in items.Where(item => !item.IsPlaceholder))
                await DeductStockAsync(item.Product.Id, item.Item.Quantity, item.Item.AttributesXml, $"Order OC#{sourceOrderId}");

            stockAdjusted = true;
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Order, row.SourceKey,
                nameof(Order), nopOrder.Id, context.Run.Id, true,
                extraJson: new JsonObject { ["stockAdjusted"] = true }.ToJsonString());
        }

        if (items.Any(item => item.IsPlaceholder))
        {
            context.Bag["PlaceholderOrdersCount"] = context.Bag.TryGetValue("PlaceholderOrdersCount", out var count) && count is int n ? n + 1 : 1;
        }

        if (context.Bag.TryGetValue("OrderMinHistoryDate", out var min) && min is DateTime current)
        {
            if (nopOrder.CreatedOnUtc < current)
                context.Bag["OrderMinHistoryDate"] = nopOrder.CreatedOnUtc;
        }
        else
        {
            context.Bag["OrderMinHistoryDate"] = nopOrder.CreatedOnUtc;
        }

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Order, row.SourceKey,
            nameof(Order), nopOrder.Id, context.Run.Id, true, nopOrder.CustomOrderNumber,
            sourceModifiedUtc: dateModified, contentHash: contentHash, extraJson: BuildExtra(json, stockAdjusted));

        return LoadResult.Inserted(nopOrder.Id);
    }
}

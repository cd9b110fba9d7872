using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class OrderMigrator : EntityMigratorBase
{
    protected async Task<IList<MigrationStaging>> BuildPageAsync(MigrationContext context, IList<OpenCartRow> page)
    {
        var schema = context.Schema;
        var ids = page.Select(row => row.Long(OpenCartColumns.OrderId)).ToList();
        var products = (await ChildrenAsync(context, OpenCartQueries.OrderProducts(schema), ids)).ToLookup(row => row.Long("order_id"));
        var options = schema.HasOrderOption ? (await ChildrenAsync(context, OpenCartQueries.OrderOptions, ids)).ToLookup(row => row.Long(OrderMigrationAttributes.OrderProductId)) : Array.Empty<OpenCartRow>().ToLookup(row => row.Long(OrderMigrationAttributes.OrderProductId));
        var totals = (await ChildrenAsync(context, OpenCartQueries.OrderTotals(schema), ids)).ToLookup(row => row.Long("order_id"));
        var history = (await ChildrenAsync(context, OpenCartQueries.OrderHistory, ids)).ToLookup(row => row.Long("order_id"));
        var coupons = schema.HasCouponHistory ? (await ChildrenAsync(context, OpenCartQueries.OrderCoupons, ids)).ToLookup(row => row.Long("order_id")) : Array.Empty<OpenCartRow>().ToLookup(row => row.Long("order_id"));
        var vouchers = schema.HasVoucherHistory ? (await ChildrenAsync(context, OpenCartQueries.OrderVouchers, ids)).ToLookup(row => row.Long("order_id")) : Array.Empty<OpenCartRow>().ToLookup(row => row.Long("order_id"));

        var result = new List<MigrationStaging>();
        var sortOrder = context.Step.Extracted;
        foreach (var r in page)
        {
            var id = r.Long(OpenCartColumns.OrderId);
            var sourceKey = SourceKeys.Order(id);

            var snapshot = OpenCartJson.Put(new JsonObject(), r,
                (OrderMigrationAttributes.OrderId, OpenCartColumns.OrderId), (OrderMigrationAttributes.InvoiceNumber, "invoice_no"),
                (OrderMigrationAttributes.InvoicePrefix, "invoice_prefix"), (OrderMigrationAttributes.StoreId, OpenCartColumns.StoreId),
                (OrderMigrationAttributes.StoreName, "store_name"), (OrderMigrationAttributes.StoreUrl, "store_url"),
                (OrderMigrationAttributes.CustomerId, OpenCartColumns.CustomerId), (OrderMigrationAttributes.CustomerGroupId, "customer_group_id"),
                (OrderMigrationAttributes.FirstName, OpenCartColumns.FirstName), (OrderMigrationAttributes.LastName, OpenCartColumns.LastName),
                (OrderMigrationAttributes.Email, OpenCartColumns.Email), (OrderMigrationAttributes.Telephone, OpenCartColumns.Telephone),
                (OrderMigrationAttributes.Fax, OpenCartColumns.Fax), (OrderMigrationAttributes.CustomField, OpenCartColumns.CustomField),
                (OrderMigrationAttributes.Comment, OrderMigrationAttributes.Comment), (OrderMigrationAttributes.Total, "total"),
                (OrderMigrationAttributes.StatusId, "order_status_id"), (OrderMigrationAttributes.AffiliateId, "affiliate_id"),
                (OrderMigrationAttributes.Commission, "commission"), (OrderMigrationAttributes.MarketingId, "marketing_id"),
                (OrderMigrationAttributes.TrackingCode, "tracking"), (OrderMigrationAttributes.LanguageCode, OpenCartColumns.Code),
                (OrderMigrationAttributes.CurrencyCode, OpenCartColumns.CurrencyCode), (OrderMigrationAttributes.CurrencyValue, OpenCartColumns.CurrencyValue),
                (OrderMigrationAttributes.CreatedOn, OpenCartColumns.DateAdded), (OrderMigrationAttributes.LastModified, "date_modified"), ("ip", "ip"));

            var (paymentTitle, paymentCode) = ParseMethod(r.Str(OrderMigrationAttributes.PaymentMethod), r.Str(OrderMigrationAttributes.PaymentCode));
            var (shippingTitle, shippingCode) = ParseMethod(r.Str(OrderMigrationAttributes.ShippingMethod), r.Str(OrderMigrationAttributes.ShippingCode));
            snapshot[OrderMigrationAttributes.PaymentAddress] = BuildAddress(context, r, "payment_");
            snapshot[OrderMigrationAttributes.PaymentMethodCode] = paymentCode;
            snapshot[OrderMigrationAttributes.PaymentMethodTitle] = paymentTitle;
            snapshot[OrderMigrationAttributes.ShippingAddress] = BuildAddress(context, r, "shipping_");
            snapshot[OrderMigrationAttributes.ShippingMethodCode] = shippingCode;
            snapshot[OrderMigrationAttributes.ShippingMethodTitle] = shippingTitle;

            // Order options ride with their product.
            var lines = products[id].ToList();
            var inline = lines.Count <= OpenCartMigrationDefaults.OrderProductsInlineLimit;
            var lineItems = new JsonArray();
            var lineSortOrder = 0;
            foreach (var line in lines)
            {
                var item = BuildLine(line, options[line.Long(OrderMigrationAttributes.OrderProductId)]);
                if (inline)
                    lineItems.Add(item);
                else
                    result.Add(NewRow(context, OpenCartEntityType.OrderProduct, SourceKeys.OrderProduct(line.Long(OrderMigrationAttributes.OrderProductId)),
                        sourceKey, lineSortOrder++, item.ToCompactJson()));
            }

            // Small orders keep their line items inside the order payload: fewer rows, no cross-entity parent wiring.
            snapshot[OrderMigrationAttributes.Products] = lineItems;
            snapshot[OrderMigrationAttributes.ProductsInline] = inline;
            snapshot[OrderMigrationAttributes.ProductCount] = lines.Count;

            var totalLines = new JsonArray();
            foreach (var total in totals[id])
                totalLines.Add(OpenCartJson.Put(new JsonObject(), total, (OrderMigrationAttributes.OrderId, "order_total_id"), ("code", "code"), ("title", OrderMigrationAttributes.Title),
                    (OrderMigrationAttributes.TotalValue, OrderMigrationAttributes.TotalValue), ("sort_order", OpenCartColumns.SortOrder)));
            snapshot[OrderMigrationAttributes.Totals] = totalLines;

            var historyLines = new JsonArray();
            foreach (var entry in history[id])
                historyLines.Add(OpenCartJson.Put(new JsonObject(), entry, ("order_history_id", "order_history_id"), (OrderMigrationAttributes.StatusId, "order_status_id"),
                    (OrderMigrationAttributes.Notify, OrderMigrationAttributes.Notify), (OrderMigrationAttributes.Comment, OrderMigrationAttributes.Comment), (OrderMigrationAttributes.CreatedOn, OpenCartColumns.DateAdded)));

            var couponLines = new JsonArray();
            foreach (var coupon in coupons[id])
                couponLines.Add(OpenCartJson.Put(new JsonObject(), coupon, (OrderMigrationAttributes.OrderCouponId, OrderMigrationAttributes.OrderCouponId),
                    (OrderMigrationAttributes.CouponId, "coupon_id"), (OrderMigrationAttributes.CustomerId, OpenCartColumns.CustomerId), (OrderMigrationAttributes.Amount, OrderMigrationAttributes.Amount), (OrderMigrationAttributes.CreatedOn, OpenCartColumns.DateAdded)));

            var voucherLines = new JsonArray();
            foreach (var voucher in vouchers[id])
                voucherLines.Add(OpenCartJson.Put(new JsonObject(), voucher, (OrderMigrationAttributes.OrderVoucherId, OrderMigrationAttributes.OrderVoucherId),
                    (OrderMigrationAttributes.VoucherId, "voucher_id"), (OrderMigrationAttributes.Amount, OrderMigrationAttributes.Amount), (OrderMigrationAttributes.CreatedOn, OpenCartColumns.DateAdded)));

            snapshot[OrderMigrationAttributes.Histories] = historyLines;
            snapshot[OrderMigrationAttributes.Coupons] = couponLines;
            snapshot[OrderMigrationAttributes.Vouchers] = voucherLines;

            result.Add(NewRow(context, OpenCartEntityType.Order, sourceKey, null, sortOrder++, snapshot.ToCompactJson()));
        }

        return result;
    }
}

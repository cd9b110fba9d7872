using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart orders into nopCommerce orders.
/// </summary>
public partial class OrderMigrator : EntityMigratorBase
{
    /// <summary>Loads the order lines of the batch and warms the map entries of its orders in batch.</summary>
    protected async Task PrepareBatchAsync(MigrationContext context, IList<MigrationStaging> batch)
    {
        var orderKeys = batch.Select(row => row.SourceKey).ToList();
        var children = await _services.StagingService.GetChildrenAsync(context.Run.Id, orderKeys, OpenCartEntityType.OrderProduct);

        _children = children.GroupBy(row => row.ParentKey, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.Ordinal);

        //warm the map cache for the orders of this batch
        await _services.MapService.GetManyAsync(context.StoreId, orderKeys);
    }

    /// <summary>Returns the order "lines": the lines embedded in the order when present, otherwise the staging children.</summary>
    protected IList<JsonElement> GetLines(string orderKey, JsonElement order)
    {
        //nested lines
        if (OpenCartJson.Bool(order, OpenCartJsonKeys.C65ff, true))
            return OpenCartJson.Arr(order, OpenCartJsonKeys.C72c).ToList();

        return _children.TryGetValue(orderKey, out var lines)
            ? lines.OrderBy(row => row.SortOrder).ThenBy(row => row.Id).Select(row => OpenCartJson.Parse(row.Json)).ToList()
            : new List<JsonElement>();
    }

    /// <summary>Maps the order status id through the status matrix.</summary>
    protected async Task<MigrationOrderStatus> MapStatusAsync(MigrationContext context, int statusId)
    {
        var (mapping, _) = await _services.OrderStatusService.MapAsync(context.StoreId, statusId, GetStatusName(context, statusId), context.Source?.CompleteStatusIds);
        return mapping;
    }

    /// <summary>Returns the source status name, with a numbered fallback (0 = no status).</summary>
    protected static string GetStatusName(MigrationContext context, int statusId)
    {
        if (statusId == 0)
            return OpenCartMigrationDefaults.NoStatusKey;

        return Decode(context.Source?.GetOrderStatusName(statusId)) ?? $"{OpenCartMigrationDefaults.UnknownStatusFallbackPrefix}{statusId}";
    }

    /// <summary>Returns the nopCommerce custom order number from the configured mode (null lets nopCommerce generate one).</summary>
    protected static string GetCustomOrderNumber(MigrationContext context, JsonElement order)
    {
        var orderId = OpenCartJson.Long(order, OpenCartJsonKeys.C898) ?? 0;

        var orderNumber = $"{context.Settings.OrderNumberPrefix?.Trim()}{orderId}";

        switch (context.Settings.OrderNumberMode)
        {
            case OrderNumberMode.InvoiceNumber:
                var invoiceNo = OpenCartJson.Long(order, OpenCartJsonKeys.C553) ?? 0;
                if (invoiceNo <= 0)
                    return orderNumber;

                var invoicePrefix = OpenCartJson.Str(order, OpenCartJsonKeys.C779)?.Trim();
                return $"{invoicePrefix}{invoiceNo}";

            case OrderNumberMode.NopGenerated: //nopCommerce generates the number
                return null;

            default:
                return orderNumber;
        }
    }

    /// <summary>Maps an order to its customer (registered, or a guest customer matched by email); falls back to a per-order placeholder.</summary>
    protected async Task<Customer> GetCustomerAsync(MigrationContext context, JsonElement order)
    {
        var orderId = OpenCartJson.Long(order, OpenCartJsonKeys.C139) ?? 0;

        var customerId = OpenCartJson.Long(order, OpenCartJsonKeys.C1ab3) ?? 0;
        if (customerId > 0)
        {
            var nopId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Customer(customerId));
            var mappedCustomer = nopId > 0 ? await _customerService.GetCustomerByIdAsync(nopId) : null;

            //the customer was mapped - reuse it
            if (mappedCustomer != null && !mappedCustomer.Deleted)
                return mappedCustomer;

            //the registered customer was not migrated: fall back to the guest by email
            await WarnOnceAsync(context, OpenCartMigrationDefaults.WarnCodeOrderCustomerNotMigratedPrefix,
                "orders of customers that were not migrated were assigned a guest customer");
        }

        var email = OpenCartJson.Str(order, OpenCartJsonKeys.C287)?.Trim().ToLowerInvariant();
        var hasEmail = !string.IsNullOrEmpty(email) && CommonHelper.IsValidEmail(email);
        if (!hasEmail)
        {
            await WarnOnceAsync(context, OpenCartMigrationDefaults.WarnCodeOrderInvalidEmailPlaceholder, "orders without a valid email were assigned a placeholder guest customer");

            email = $"{OpenCartMigrationDefaults.PlaceholderEmailPrefix}{orderId}@{OpenCartMigrationDefaults.PlaceholderEmailDomain}";
        }

        var key = SourceKeys.Guest(hasEmail ? email : $"{OpenCartMigrationDefaults.IdentityEmailIdPrefix}{orderId}");

        var map = await _services.MapService.GetAsync(context.StoreId, key);
        var customer = map != null ? await _customerService.GetCustomerByIdAsync(map.NopEntityId) : null;
        if (customer != null && !customer.Deleted)
            return customer;

        var createdByPlugin = true;

        customer = hasEmail ? await _customerService.GetCustomerByEmailAsync(email) : null;

        if (customer != null && !customer.Deleted && await _customerService.IsRegisteredAsync(customer))
        {
            //a registered account that was not migrated in this run - leave it untouched
            createdByPlugin = false;
        }
        else
        {
            customer = await _customerService.InsertGuestCustomerAsync();

            customer.FirstName = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(Decode(OpenCartJson.Str(order, OpenCartJsonKeys.Cc56))), 1000);
            customer.LastName = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(Decode(OpenCartJson.Str(order, OpenCartJsonKeys.C504))), 1000);
            customer.Phone = CommonHelper.EnsureMaximumLength(OpenCartJson.Str(order, OpenCartJsonKeys.C77d)?.Trim(), 1000);
            customer.RegisteredInStoreId = context.StoreId;
            customer.CreatedOnUtc = OpenCartJson.OcDate(order, OpenCartJsonKeys.C2aa9, context.TimeZone) ?? DateTime.UtcNow;
            customer.LastActivityDateUtc = OpenCartJson.OcDate(order, OpenCartJsonKeys.C110, context.TimeZone) ?? customer.CreatedOnUtc;
            customer.LastIpAddress = CommonHelper.EnsureMaximumLength(OpenCartJson.Str(order, OpenCartJsonKeys.Cceb)?.Trim(), 100);
            customer.AdminComment = $"{OpenCartMigrationDefaults.GuestCustomerCommentPrefix}{(hasEmail ? $"{OpenCartMigrationDefaults.GuestCustomerCommentEmailFragment}{email}{OpenCartMigrationDefaults.GuestCustomerCommentEmailSuffix}" : string.Empty)}";

            await _customerService.UpdateCustomerAsync(customer);
        }

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.GuestCustomer, key, OpenCartMigrationDefaults.OrderCompatibilityTimestampKeyPrefix, customer.Id, context.Run.Id, createdByPlugin, email);

        return customer;
    }

    /// <summary>Returns the deterministic map key of the per-order "deleted product" placeholder (model-based, with a name-based fallback).</summary>
    public static string GetPlaceholderKey(string model, string name)
    {
        return SourceKeys.DeletedProduct(model?.Trim(),
            string.IsNullOrWhiteSpace(name) ? OpenCartMigrationDefaults.DeletedProductPlaceholderFallbackName : name.Trim());
    }

    /// <summary>Returns (creating once) the unpublished placeholder product for an order line with no catalog product.</summary>
    protected async Task<Product> GetPlaceholderProductAsync(MigrationContext context, JsonElement line)
    {
        var model = Decode(OpenCartJson.Str(line, OpenCartJsonKeys.Ca52))?.Trim();
        var name = HtmlHelper.SingleLine(Decode(OpenCartJson.Str(line, OpenCartJsonKeys.Cd3b)));
        if (string.IsNullOrWhiteSpace(name))
            name = string.IsNullOrEmpty(model) ? OpenCartMigrationDefaults.MissingProductNameFallback : model;

        var key = GetPlaceholderKey(model, name);
        var map = await _services.MapService.GetAsync(context.StoreId, key);
        var product = map != null ? await _productService.GetProductByIdAsync(map.NopEntityId) : null;
        if (product != null && !product.Deleted)
            return product;

        //hashed name fallback when no model is known
        var skuPart = string.IsNullOrEmpty(model) ? TextHelper.GetHash(name.Trim().ToLowerInvariant())[..32] : model;

        product = new Product
        {
            ProductType = ProductType.SimpleProduct,
            ProductTemplateId = await context.GetOrAddAsync(OpenCartMigrationDefaults.ContextProductTemplateId, async () => (await _productTemplateService.GetAllProductTemplatesAsync()).FirstOrDefault()?.Id ?? 0),
            Name = CommonHelper.EnsureMaximumLength(name, 400),
            Sku = CommonHelper.EnsureMaximumLength(OpenCartMigrationDefaults.PlaceholderSkuPrefix + skuPart, 400),
            AdminComment = $"{OpenCartMigrationDefaults.DeletedProductCommentPrefix} {model} (order_product #{OpenCartJson.Long(line, OpenCartJsonKeys.C9a14) ?? 0}) its order lines reference this placeholder",
            Price = await ToPrimaryAsync(context, OpenCartJson.Dec(line, OpenCartJsonKeys.Cfeb) ?? 0),
            Published = false,
            VisibleIndividually = false,
            IsShipEnabled = true,
            OrderMinimumQuantity = 1,
            OrderMaximumQuantity = 10000,
            CreatedOnUtc = DateTime.UtcNow,
            UpdatedOnUtc = DateTime.UtcNow,
        };

        await _productService.InsertProductAsync(product);

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.DeletedProduct, key, OpenCartMigrationDefaults.DeletedProductPlaceholderTimestampKey,
            product.Id, context.Run.Id, true, string.IsNullOrEmpty(model) ? name : model);

        return product;
    }

    public override MigrationStepType StepType => MigrationStepType.Orders;
    public override OpenCartEntityType[] RootEntityTypes => new[] { OpenCartEntityType.Order };
}

using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Customers;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public class ReturnMigrator(MigrationServices services,
    ICustomerService customerService, ICustomNumberFormatter customNumberFormatter,
    IOrderService orderService, IReturnRequestService returnRequestService) : EntityMigratorBase(services)
{
    protected readonly ICustomerService _customerService = customerService;
    protected readonly ICustomNumberFormatter _customNumberFormatter = customNumberFormatter;
    protected readonly IOrderService _orderService = orderService;
    protected readonly IReturnRequestService _returnRequestService = returnRequestService;

    protected async Task<IDictionary<long, string>> ReadNamesAsync(MigrationContext context,
        string table, string sql, string idColumn)
    {
        Dictionary<long, string> names = [];
        if (!context.Schema.HasTable(table))
            return names;

        foreach (OpenCartRow row in await context.Db.QueryAsync(sql, Parameters(context), context.CancellationToken))
            names.TryAdd(row.Long(idColumn), row.Str("name"));

        return names;
    }

    public static ReturnRequestStatus MapStatus(string? status, string? action)
    {
        string value = (status ?? string.Empty).Trim().ToLowerInvariant();
        if (value.Contains("pending"))
            return ReturnRequestStatus.Pending;
        if (value.Contains("awaiting"))
            return ReturnRequestStatus.ReturnAuthorized;
        if (value.Contains("received"))
        {
            bool noRefund = (action ?? string.Empty).Contains("no refund", StringComparison.OrdinalIgnoreCase);
            return noRefund ? ReturnRequestStatus.ItemsRepaired : ReturnRequestStatus.ItemsRefunded;
        }
        if (value.Contains("refunded"))
            return ReturnRequestStatus.ItemsRefunded;
        if (value.Contains("complete"))
            return ReturnRequestStatus.Received;
        if (value.Contains("cancel"))
            return ReturnRequestStatus.Cancelled;

        return ReturnRequestStatus.Pending;
    }

    protected async Task<string> GetReasonAsync(MigrationContext context, long reasonId, string? name)
    {
        name = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(Decode(name))?.Trim(), 400);
        if (string.IsNullOrEmpty(name))
            return string.Empty;

        List<ReturnRequestReason> reasons = await context.GetOrAddAsync("ReturnReasons",
            async () => (await _returnRequestService.GetAllReturnRequestReasonsAsync()).ToList());

        ReturnRequestReason? reason = reasons.FirstOrDefault(item =>
            string.Equals(item.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));

        bool created = false;
        if (reason is null)
        {
            reason = new ReturnRequestReason { Name = name, DisplayOrder = reasons.Count + 1 };
            await _returnRequestService.InsertReturnRequestReasonAsync(reason);
            reasons.Add(reason);
            created = true;
        }

        string key = SourceKeys.ReturnReason(reasonId);
        if (reasonId > 0 && await _services.MapService.GetAsync(context.StoreId, key) is null)
        {
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.ReturnReason, key,
                TableNames.ReturnReasonNop, reason.Id, context.Run.Id, created, name);
        }

        return reason.Name;
    }

    protected async Task<string> GetActionAsync(MigrationContext context, long actionId, string? name)
    {
        name = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(Decode(name))?.Trim(), 400);
        if (string.IsNullOrEmpty(name))
            return string.Empty;

        List<ReturnRequestAction> actions = await context.GetOrAddAsync("ReturnActions",
            async () => (await _returnRequestService.GetAllReturnRequestActionsAsync()).ToList());

        ReturnRequestAction? action = actions.FirstOrDefault(item =>
            string.Equals(item.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));

        bool created = false;
        if (action is null)
        {
            action = new ReturnRequestAction { Name = name, DisplayOrder = actions.Count + 1 };
            await _returnRequestService.InsertReturnRequestActionAsync(action);
            actions.Add(action);
            created = true;
        }

        string key = SourceKeys.ReturnAction(actionId);
        if (actionId > 0 && await _services.MapService.GetAsync(context.StoreId, key) is null)
        {
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.ReturnAction, key,
                TableNames.ReturnActionNop, action.Id, context.Run.Id, created, name);
        }

        return action.Name;
    }

    protected async Task<OrderItem?> GetOrderItemAsync(MigrationContext context, Order order, JsonElement json)
    {
        IList<OrderItem> items = await _orderService.GetOrderItemsAsync(order.Id);

        long sourceProductId = OpenCartJson.Long(json, "product_id") ?? 0;
        int nopProductId = sourceProductId > 0
            ? await _services.MapService.GetNopIdAsync(context.StoreId,
                SourceKeys.Product(sourceProductId))
            : 0;

        OrderItem? exact = nopProductId > 0
            ? items.FirstOrDefault(orderItem => orderItem.ProductId == nopProductId)
            : null;
        if (exact is not null)
            return exact;

        string placeholderKey = OrderMigrator.GetPlaceholderKey(Decode(OpenCartJson.Str(json, "model"))?.Trim(),
            HtmlHelper.SingleLine(Decode(OpenCartJson.Str(json, "product"))));
        int placeholderId = await _services.MapService.GetNopIdAsync(context.StoreId, placeholderKey);

        return placeholderId > 0
            ? items.FirstOrDefault(orderItem => orderItem.ProductId == placeholderId)
            : null;
    }

    protected static string BuildStaffNotes(MigrationContext context, JsonElement json)
    {
        StringBuilder notes = new();
        DateTime? date = OpenCartJson.LocalDate(json, "date_ordered");
        string identities = string.Join(" / ", new[]
            {
                (Decode(OpenCartJson.Str(json, "firstname")) + " " + Decode(OpenCartJson.Str(json, "lastname"))).Trim(),
                OpenCartJson.Str(json, "email")?.Trim(),
                OpenCartJson.Str(json, "telephone")?.Trim()
            }.Where(item => !string.IsNullOrWhiteSpace(item)));

        notes.Append($"OpenCart return {OpenCartJson.Long(json, "return_id")}; " +
                     $"order {HtmlHelper.SingleLine(Decode(OpenCartJson.Str(json, "order_id")))}; " +
                     $"product {Decode(OpenCartJson.Str(json, "product"))}");
        if (date is not null)
            notes.Append($"; date ordered {date.Value.ToString("d", CultureInfo.InvariantCulture)}");
        notes.Append($"; customer {OpenCartJson.Long(json, "customer_id")}");
        notes.Append($"; OpenCart account {(OpenCartJson.Bool(json, "customer_id_was_zero") ? "absent" : "linked")}");
        if (!string.IsNullOrEmpty(identities))
            notes.Append($"; {identities}");

        foreach (JsonElement item in OpenCartJson.Arr(json, "history"))
        {
            string? comment = Decode(OpenCartJson.Str(item, "comment"))?.Trim();
            DateTime? date_ = OpenCartJson.OcDate(item, "date_added", context.TimeZone);
            notes.AppendLine();
            string status = HtmlHelper.SingleLine(Decode(OpenCartJson.Str(item, "status")))
                ?? $"status {OpenCartJson.Int(item, "status_id")}";
            notes.Append(status +
                         (string.IsNullOrEmpty(comment) ? string.Empty : " - " + comment) +
                         (date_ is null ? string.Empty : " [" + date_.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC]") +
                         (OpenCartJson.Bool(item, "notify") ? " [notified]" : string.Empty));
        }

        return notes.ToString();
    }

    protected async Task<LoadResult> LoadReturnAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        long sourceId = OpenCartJson.Long(json, "return_id") ?? SourceKeys.Parse(row.SourceKey).Item2;
        DateTime? sourceUpdated = OpenCartJson.OcDate(json, "date_updated", context.TimeZone);
        string hash = TextHelper.GetHash(row.Json);

        MigrationMap? data = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        ReturnRequest? returnRequest = data is null ? null : await _returnRequestService.GetReturnRequestByIdAsync(data.NopEntityId);
        if (returnRequest is not null && !ShouldUpdate(context, data, sourceUpdated, hash))
            return LoadResult.Skipped(null, returnRequest.Id);

        long sourceOrderId = OpenCartJson.Long(json, "order_id") ?? 0;
        int nopOrderId = sourceOrderId > 0
            ? await _services.MapService.GetNopIdAsync(context.StoreId,
                SourceKeys.Order(sourceOrderId))
            : 0;
        Order? order = nopOrderId > 0 ? await _orderService.GetOrderByIdAsync(nopOrderId) : null;
        if (order is not null && order.Deleted)
            order = null;
        if (order is null)
        {
            await WarnAsync(context,
                $@"OpenCart return {sourceId} not migrated: order {sourceOrderId} is not migrated.",
                OpenCartEntityType.Return, row.SourceKey, 0);
            return LoadResult.Skipped("missing-order");
        }

        OrderItem? orderItem = await GetOrderItemAsync(context, order, json);
        if (orderItem is null)
        {
            await WarnAsync(context,
                @$"OpenCart return {sourceId} not migrated: order item not found in order {sourceOrderId}, product '{HtmlHelper.SingleLine(Decode(OpenCartJson.Str(json, "product")))}', model '{Decode(OpenCartJson.Str(json, "model"))}'.",
                OpenCartEntityType.Return, row.SourceKey, order.Id);
            return LoadResult.Skipped("missing-order-item");
        }

        string reason = await GetReasonAsync(context, OpenCartJson.Long(json, "return_reason_id") ?? 0,
            OpenCartJson.Str(json, "reason"));
        string action = await GetActionAsync(context, OpenCartJson.Long(json, "return_action_id") ?? 0,
            OpenCartJson.Str(json, "action"));
        string? source = Decode(OpenCartJson.Str(json, "status"));
        ReturnRequestStatus status = MapStatus(source, Decode(OpenCartJson.Str(json, "action")));
        int quantity = Math.Max(1, OpenCartJson.Int(json, "quantity") ?? 1);
        bool showReturn = (source ?? string.Empty).Contains("received", StringComparison.OrdinalIgnoreCase);
        long sourceCustomerId = OpenCartJson.Long(json, "customer_id") ?? 0;
        int nopCustomerId = sourceCustomerId > 0
            ? await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Customer(sourceCustomerId))
            : 0;
        Nop.Core.Domain.Customers.Customer? customer = nopCustomerId > 0
            ? await _customerService.GetCustomerByIdAsync(nopCustomerId)
            : null;

        DateTime created = OpenCartJson.OcDate(json, "date_added", context.TimeZone) ?? DateTime.UtcNow;
        bool insert = returnRequest is null;
        returnRequest ??= new ReturnRequest { CustomNumber = string.Empty, UploadedFileId = 0 };
        returnRequest.StoreId = context.StoreId;
        returnRequest.OrderItemId = orderItem.Id;
        returnRequest.CustomerId = customer is not null && !customer.Deleted
            ? customer.Id
            : order.CustomerId;
        returnRequest.Quantity = quantity;
        returnRequest.ReturnedQuantity = showReturn ? quantity : 0;
        returnRequest.ReasonForReturn = reason;
        returnRequest.RequestedAction = action;
        returnRequest.CustomerComments = Decode(OpenCartJson.Str(json, "comment"))?.Trim()
            ?? string.Empty;
        returnRequest.StaffNotes = BuildStaffNotes(context, json);
        returnRequest.ReturnRequestStatus = status;
        returnRequest.CreatedOnUtc = created;
        returnRequest.UpdatedOnUtc = sourceUpdated ?? created;

        if (insert)
        {
            await _returnRequestService.InsertReturnRequestAsync(returnRequest);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Return, row.SourceKey,
                TableNames.ReturnNop, returnRequest.Id, context.Run.Id, true, null, order.Id, null, string.Empty);
            returnRequest.CustomNumber = _customNumberFormatter.GenerateReturnRequestCustomNumber(returnRequest);
        }

        await _returnRequestService.UpdateReturnRequestAsync(returnRequest);

        JsonObject storeJson = new JsonObject
        {
            ["return_id"] = sourceId,
            ["source_status"] = source,
            ["requested_action"] = action
        };
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Return, row.SourceKey,
            TableNames.ReturnNop, returnRequest.Id, context.Run.Id, data?.CreatedByPlugin ?? true,
            null, order.Id, sourceUpdated, hash, storeJson.ToJsonString());

        return insert ? LoadResult.Inserted(returnRequest.Id) : LoadResult.Updated(returnRequest.Id);
    }

    public override MigrationStepType StepType => MigrationStepType.Returns;

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);

        IDictionary<long, string> reasons = await ReadNamesAsync(context, "return_reason",
            OpenCartQueries.ReturnReasons, "return_reason_id");
        IDictionary<long, string> actions = await ReadNamesAsync(context, "return_action",
            OpenCartQueries.ReturnActions, "return_action_id");
        IDictionary<long, string> statuses = await ReadNamesAsync(context, "return_status",
            OpenCartQueries.ReturnStatuses, "return_status_id");

        await ExtractPagedAsync(context,
            "return", OpenCartQueries.ReturnPage, "return_id",
            async page =>
            {
                List<long> ids = [.. page.Select(row => row.Long("return_id"))];
                ILookup<long, OpenCartRow> children = context.Schema.HasTable("return_history")
                    ? (await ChildrenAsync(context, OpenCartQueries.ReturnHistory, ids)).ToLookup(row => row.Long("return_id"))
                    : Array.Empty<OpenCartRow>().ToLookup(row => row.Long("return_id"));

                List<MigrationStaging> staging = [];
                int index = context.Step.Extracted;
                foreach (OpenCartRow row in page)
                {
                    long id = row.Long("return_id");
                    JsonObject json = OpenCartJson.Put(new JsonObject(), row,
                        ("return_id", "return_id"), ("order_id", "order_id"), ("product_id", "product_id"),
                        ("customer_id", "customer_id"), ("firstname", "firstname"),
                        ("lastname", "lastname"), ("email", "email"),
                        ("telephone", "telephone"), ("customer_id_was_zero", "return_customer_id_was_zero"),
                        ("product", "product"), ("model", "model"), ("quantity", "quantity"),
                        ("opened", "opened"), ("return_reason_id", "return_reason_id"),
                        ("return_action_id", "return_action_id"), ("return_status_id", "return_status_id"),
                        ("comment", "comment"), ("date_ordered", "date_ordered"),
                        ("date_added", "date_added"), ("date_updated", "date_modified"));
                    json["reason"] = Lookup(reasons, row.Long("return_reason_id"));
                    json["action"] = Lookup(actions, row.Long("return_action_id"));
                    json["status"] = Lookup(statuses, row.Long("return_status_id"));

                    JsonArray history = [];
                    foreach (OpenCartRow item in children[id])
                    {
                        JsonObject historyJson = OpenCartJson.Put(new JsonObject(), item,
                            ("return_id", "return_history_id"), ("return_status_id", "return_status_id"),
                            ("notify", "notify"), ("comment", "comment"), ("date_added", "date_added"));
                        historyJson["status"] = Lookup(statuses, item.Long("return_status_id"));
                        history.Add(historyJson);
                    }
                    json["history"] = history;

                    staging.Add(NewRow(context, OpenCartEntityType.Return, SourceKeys.Return(id),
                        null, index++, OpenCartJson.ToCompactJson(json)));
                }

                return staging;
            });

        await EndExtractAsync(context);
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        await LoadRootsAsync(context, [OpenCartEntityType.Return], OpenCartMigrationDefaults.LoadBatchDefault,
            async batch => await _services.MapService.GetManyAsync(context.StoreId,
                batch.Select(row => row.SourceKey)),
            (row, json) => LoadReturnAsync(context, row, json));
    }

    internal static string? Lookup(IDictionary<long, string> names, long id)
    {
        if (!names.TryGetValue(id, out string? name))
            return null;

        return name;
    }
}

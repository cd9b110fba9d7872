/*
 * Exercises the admin pages for the migration map, the migration log and the order-status mapping
 * against one finished run that every test in PagesTests shares. PagesRun builds that run once. It
 * prepares the sample shop through RunHost and saves one status mapping through the status page's
 * Save form. It then starts the selectable steps and polls until the run is final, so the tests
 * read settled data. Grid calls go through GridAsync, which adds the paging fields and parses the
 * JSON answer; MapAsync and LogAsync limit those calls to the fixture's run.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>One full run over the sample shop, after the admin mapped the shop's "Canceled" (7) to Cancelled / Voided.</summary>
public class PagesRun : RunHost, IAsyncLifetime
{
    /// <summary>
    /// Shared with the tests, which reload this page and post Reset to it.
    /// </summary>
    public const string StatusPage = "/Admin/OpenCartMigrationOrderStatus/List";

    /// <summary>
    /// Id of the run started in InitializeAsync; MapAsync, LogAsync and the export post send it as
    /// RunId.
    /// </summary>
    public int RunId { get; private set; }

    /// <summary>
    /// Target store id read back from the settings service; status rows and map lookups are keyed
    /// by it.
    /// </summary>
    public int StoreId { get; private set; }

    /// <summary>
    /// The steps run in a fixed order: the shop is set up before the status page is opened, and the
    /// mapping is saved before the run starts, because SavedStatusIsUsedByTheOrderStep expects the
    /// run's orders to carry the saved values.
    /// </summary>
    async Task IAsyncLifetime.InitializeAsync()
    {
        await InitializeAsync();
        await Client.PageAsync(StatusPage);
        StoreId = (await Get<MigrationSettingsService>().GetTargetStoreIdAsync(0));
        // Single throws unless exactly one row has source status 7, so the fixture stops early if
        // that row is missing or doubled.
        var canceled = (await Get<MigrationOrderStatusService>().GetAllAsync(StoreId)).Single(row => row.OpenCartStatusId == 7);
        // Posts one row in list-binding form (Rows[0].…), carrying the row's own Id, with each
        // enum value sent as its integer text.
        await Client.PostFormAsync(StatusPage, "/Admin/OpenCartMigrationOrderStatus/Save", Fields(
            ("Rows[0].Id", canceled.Id.ToString()), ("Rows[0].OrderStatusId", ((int)OrderStatus.Cancelled).ToString()),
            ("Rows[0].PaymentStatusId", ((int)PaymentStatus.Voided).ToString()), ("Rows[0].ShippingStatusId", ((int)ShippingStatus.NotYetShipped).ToString())));
        // StartAsync with no steps runs every selectable step, and StatusAsync polls until
        // isFinal, so InitializeAsync returns only after the run has ended or throws
        // TimeoutException.
        RunId = await StartAsync();
        await StatusAsync(RunId);
    }

    /// <summary>
    /// Returns a sequence of pairs rather than a dictionary, so one name may repeat, as with the
    /// two selectedIds in DeleteSelected.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, string>> Fields(params (string Name, string Value)[] fields) =>
        fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value));

    /// <summary>Posts a grid search as the page's grid does (start/length) and returns the JSON answer.</summary>
    public async Task<JsonElement> GridAsync(string page, string action, params (string, string)[] fields)
    {
        // The paging fields go first and the caller's fields after; Length 50 asks for at most 50
        // rows per answer.
        var response = await Client.PostFormAsync(page, action, Fields([("Draw", "1"), ("Start", "0"), ("Length", "50"), .. fields]));
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    public Task<JsonElement> MapAsync(params (string, string)[] fields) =>
        GridAsync("/Admin/OpenCartMigrationMap/List", "/Admin/OpenCartMigrationMap/MapList", [("RunId", RunId.ToString()), .. fields]);

    public Task<JsonElement> LogAsync(params (string, string)[] fields) =>
        GridAsync("/Admin/OpenCartMigrationLog/List", "/Admin/OpenCartMigrationLog/LogList", [("RunId", RunId.ToString()), .. fields]);
}

public class PagesTests(PagesRun run) : IClassFixture<PagesRun>
{
    /// <summary>
    /// A type is posted as its integer value as text, e.g. a value of 3 is posted as "3".
    /// </summary>
    private static string Type(OpenCartEntityType type) => ((int)type).ToString();

    /// <summary>
    /// GetProperty throws KeyNotFoundException if the answer has no data member.
    /// </summary>
    private static JsonElement[] Rows(JsonElement grid) => grid.GetProperty("data").EnumerateArray().ToArray();

    [Fact]
    public async Task MapListFiltersAndLinksEachRowToNopAndTheShop()
    {
        await run.Client.PageAsync("/Admin/OpenCartMigrationMap/List");
        // Assert.Single requires the type and text filters together to narrow the products to one
        // row; the storefront link joins the shop's base URL and the product route.
        var product = Assert.Single(Rows(await run.MapAsync(("EntityTypeId", Type(OpenCartEntityType.Product)), ("SearchText", "laptop"))));
        Assert.Equal(Shop.Url + "index.php?route=product/product&product_id=1", product.GetProperty("storefrontUrl").GetString());
        // Interpolating the JsonElement writes its raw text, so a nopEntityId of 12 gives
        // /Admin/Product/Edit/12.
        Assert.Equal($"/Admin/Product/Edit/{product.GetProperty("nopEntityId")}", product.GetProperty("nopEditUrl").GetString());

        // Information rows link to the topic editor, not to a product editor.
        var topic = Assert.Single(Rows(await run.MapAsync(("EntityTypeId", Type(OpenCartEntityType.Information)), ("SearchText", "about-us"))));
        Assert.Equal(Shop.Url + "index.php?route=information/information&information_id=1", topic.GetProperty("storefrontUrl").GetString());
        Assert.Equal($"/Admin/Topic/Edit/{topic.GetProperty("nopEntityId")}", topic.GetProperty("nopEditUrl").GetString());
    }

    [Fact]
    public async Task DeleteAndDeleteSelectedRemoveMapRows()
    {
        var notes = ("EntityTypeId", Type(OpenCartEntityType.OrderHistory));
        // Ids are kept as strings because they go back out as form values.
        var ids = Rows(await run.MapAsync(notes)).Select(row => row.GetProperty("id").GetInt32().ToString()).ToArray();
        // At least three rows are needed: one for Delete and two for DeleteSelected.
        Assert.True(ids.Length >= 3);
        await run.Client.PostFormAsync("/Admin/OpenCartMigrationMap/List", "/Admin/OpenCartMigrationMap/Delete/" + ids[0], []);
        // Both ids go under the same selectedIds name, so the action receives them as one list.
        await run.Client.PostFormAsync("/Admin/OpenCartMigrationMap/List", "/Admin/OpenCartMigrationMap/DeleteSelected", PagesRun.Fields(("selectedIds", ids[1]), ("selectedIds", ids[2])));
        // The remaining ids must equal the original list minus its first three, in the same order.
        // This holds only while the run has no more than 50 order-history rows, because a 51st row
        // would move up onto the first page.
        Assert.Equal(ids.Skip(3), Rows(await run.MapAsync(notes)).Select(row => row.GetProperty("id").GetInt32().ToString()));
        // An empty selection is answered with 204 No Content rather than an error.
        var none = await run.Client.PostFormAsync("/Admin/OpenCartMigrationMap/List", "/Admin/OpenCartMigrationMap/DeleteSelected", []);
        Assert.Equal(System.Net.HttpStatusCode.NoContent, none.StatusCode);
    }

    [Fact]
    public async Task ExportStreamsTheFilteredRowsAsCsv()
    {
        var response = await run.Client.PostFormAsync("/Admin/OpenCartMigrationMap/List", "/Admin/OpenCartMigrationMap/Export",
            PagesRun.Fields(("RunId", run.RunId.ToString()), ("EntityTypeId", Type(OpenCartEntityType.Manufacturer))));
        Assert.Equal("text/csv", response.Content.Headers.ContentType?.MediaType);
        // The file name may be on the content headers or, failing that, on the response headers,
        // so both are searched.
        Assert.Contains("opencart-migration-map.csv", response.Content.Headers.ContentDisposition?.ToString() ?? response.Headers.ToString());
        // Splitting on '\n' leaves any '\r' at line ends, which the StartsWith and Contains checks
        // below tolerate.
        var lines = (await response.Content.ReadAsStringAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // The body may begin with a byte-order mark, which is stripped before the header is
        // checked.
        Assert.StartsWith("Id,StoreId,EntityType", lines[0].TrimStart('\uFEFF'));
        Assert.Equal(3, lines.Skip(1).Count(line => line.Contains("\"manufacturer:")));
        // Four lines means the header plus exactly the three manufacturer rows, so the entity
        // filter let nothing else into the export.
        Assert.Equal(4, lines.Length);
    }

    [Fact]
    public async Task LogListFiltersByDateRunStepLevelEntityAndText()
    {
        await run.Client.PageAsync("/Admin/OpenCartMigrationLog/List");
        // The date window runs from yesterday to tomorrow in local time, so the fixture's run
        // falls inside it at any hour. The other filters must combine to exactly one row.
        var row = Assert.Single(Rows(await run.LogAsync(
            ("CreatedFrom", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")), ("CreatedTo", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")),
            ("StepTypeId", ((int)MigrationStepType.Customers).ToString()), ("LogLevelId", ((int)MigrationLogLevel.Warning).ToString()),
            ("EntityTypeId", Type(OpenCartEntityType.Customer)), ("SearchText", "invalid email"))));
        Assert.Equal("customer:3", row.GetProperty("sourceKey").GetString());
        Assert.Equal(run.RunId, row.GetProperty("runId").GetInt32());
    }

    [Fact]
    public async Task FiltersMatchingNothingGiveEmptyGrids()
    {
        // Three filters that should match nothing: a text that is in neither the logs nor the map,
        // and an end date before the run. The awaits run one after another while the array is
        // built.
        foreach (var grid in new[] { await run.LogAsync(("SearchText", "no such text")), await run.MapAsync(("SearchText", "no such text")),
                     await run.LogAsync(("CreatedTo", "2001-01-01")) })
        {
            Assert.Empty(Rows(grid));
            // recordsTotal is checked as well, so the total must reflect the filter rather than
            // the whole table.
            Assert.Equal(0, grid.GetProperty("recordsTotal").GetInt32());
        }
    }

    [Fact]
    public async Task OrderStatusListShowsTheShopStatusesWithDefaults()
    {
        var page = await run.Client.PageAsync(PagesRun.StatusPage);
        foreach (var name in new[] { "Pending (1)", "Processing (2)", "Shipped (3)", "Complete (5)", "Canceled (7)", "Refunded (11)" })
            Assert.Contains(name, page);
        // ToDictionary throws on a repeated source status id, so this also checks that there is
        // one row per shop status.
        var rows = (await run.Get<MigrationOrderStatusService>().GetAllAsync(run.StoreId)).ToDictionary(row => row.OpenCartStatusId);
        // Source status 0 has a row, and by default that row is skipped.
        Assert.True(rows[0].Skip);
        Assert.Equal((OrderStatus.Pending, PaymentStatus.Pending, false), (rows[1].OrderStatus, rows[1].PaymentStatus, rows[1].Skip));
        // the shop's complete statuses (config_complete_status 5, 3) are complete, paid, delivered, with a shipment
        Assert.Equal((OrderStatus.Complete, PaymentStatus.Paid, ShippingStatus.Delivered, true), (rows[5].OrderStatus, rows[5].PaymentStatus, rows[5].ShippingStatus, rows[5].CreateShipment));
        // a "cancelled with ..." name maps alike in both spellings
        foreach (var name in new[] { "Отменен с возвратом", "Отменён с возвратом" })
        {
            // GetDefault is static and takes a status id and a name, so the default is worked out
            // without the database; only the spelling of the name varies between the two calls.
            var cancelledWith = MigrationOrderStatusService.GetDefault(16, name);
            Assert.Equal((OrderStatus.Processing, PaymentStatus.Paid), (cancelledWith.OrderStatus, cancelledWith.PaymentStatus));
        }
    }

    [Fact]
    public async Task SavedStatusIsUsedByTheOrderStep()
    {
        var orders = run.Get<IRepository<Order>>();
        // GetNopIdAsync turns a source key into the store's order id; order:5 must carry the
        // Cancelled / Voided pair saved in PagesRun.InitializeAsync.
        var canceled = await orders.GetByIdAsync(await run.Get<MigrationMapService>().GetNopIdAsync(run.StoreId, "order:5"));
        Assert.Equal((OrderStatus.Cancelled, PaymentStatus.Voided), (canceled.OrderStatus, canceled.PaymentStatus));
        var complete = await orders.GetByIdAsync(await run.Get<MigrationMapService>().GetNopIdAsync(run.StoreId, "order:1"));
        // order:1 comes out Complete, so not every order received the saved mapping.
        Assert.Equal(OrderStatus.Complete, complete.OrderStatus);
    }

    [Fact]
    public async Task ResetReturnsToTheDefaults()
    {
        // FollowAsync reads the page that the Reset answer leads to, so the list is checked as it
        // appears after the reset.
        var page = await run.Client.FollowAsync(await run.Client.PostFormAsync(PagesRun.StatusPage, "/Admin/OpenCartMigrationOrderStatus/Reset", []));
        Assert.Contains("Canceled (7)", page);
        var canceled = (await run.Get<MigrationOrderStatusService>().GetAllAsync(run.StoreId)).Single(row => row.OpenCartStatusId == 7);
        // After the reset, source status 7 is back to Pending / Pending, which undoes the
        // fixture's Cancelled / Voided mapping.
        Assert.Equal((OrderStatus.Pending, PaymentStatus.Pending), (canceled.OrderStatus, canceled.PaymentStatus));
    }
}

/*
 * Tests undo and clear through the admin pages against a host of their own. UndoHost enables stock
 * adjustment on order import, adds an all-categories menu and snapshots the row counts of every
 * table an import fills. Each test then imports, undoes or clears, and compares against that
 * snapshot. The tests share one host and database, so ByName runs them alphabetically: ClearStore,
 * UndoAll and UndoHard each assert the fresh counts again, and UndoSoft comes last because it
 * leaves soft-deleted rows behind.
 */
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Nop.Core.Domain.Menus;
using Nop.Data;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>Runs a class's tests in the order of their names.</summary>
public class ByName : ITestCaseOrderer
{
    /// <summary>
    /// Sorting uses only the method name, so renaming a test moves it and changes which state it
    /// starts from.
    /// </summary>
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
        testCases.OrderBy(test => test.TestMethod.Method.Name);
}

/// <summary>A host of its own for undo and clear: the sample shop's settings with stock adjusted by imported orders,
/// and an unpublished menu showing all categories (an import publishes it, undo restores it).</summary>
public class UndoHost : HostFactory, IAsyncLifetime
{
    /// <summary>
    /// The selectable steps are split at Customers by enum order. Steps before it form the catalog,
    /// and Customers and every step after it form sales, so the two arrays together cover every
    /// selectable step.
    /// </summary>
    public static readonly MigrationStepType[] Catalog = MigrationSteps.GetSelectableSteps().Where(step => step < MigrationStepType.Customers).ToArray();
    public static readonly MigrationStepType[] Sales = MigrationSteps.GetSelectableSteps().Where(step => step >= MigrationStepType.Customers).ToArray();

    /// <summary>The tables an import fills and a hard undo empties again.</summary>
    private static readonly string[] _tables =
    [
        "Category", "Manufacturer", "Product", "ProductCategory", "ProductManufacturer", "ProductPicture", "Picture", "TierPrice",
        "ProductAttribute", "ProductAttributeMapping", "ProductAttributeValue", "ProductAttributeCombination", "SpecificationAttribute",
        "SpecificationAttributeOption", "ProductSpecificationAttribute", "UrlRecord", "Customer", "CustomerCustomerRoleMapping", "CustomerRole",
        "Address", "`Order`", "OrderItem", "OrderNote", "Shipment", "ShipmentItem", "Discount", "GiftCard", "ReturnRequest", "ProductReview",
        "Topic", "ShoppingCartItem", "MenuItem", "StateProvince", "TaxCategory", "GenericAttribute", "solvitra_ocmt_migration_map", "solvitra_ocmt_migration_redirect"
    ];

    /// <summary>
    /// This snapshot is the state that every emptying test must return to.
    /// </summary>
    public string Fresh { get; private set; }

    /// <summary>Row counts of the tables an import fills.</summary>
    public async Task<string> CountsAsync()
    {
        var counts = new List<string>();
        // The order of _tables is fixed, so two snapshots compare as plain strings; Order is
        // backquoted because it is a reserved word in MySQL.
        foreach (var table in _tables)
            counts.Add($"{table}={await ScalarAsync<long>($"SELECT COUNT(*) FROM {table}")}");
        return string.Join(" ", counts);
    }

    public async Task InitializeAsync()
    {
        // Importing orders then changes stock, which UndoSoft needs in order to see undo restore
        // it.
        await UseShopAsync(change: settings => settings.AdjustStockOnOrderImport = true);
        // UndoAll expects an import to publish this menu and undo to restore it to 0/5,
        // unpublished with display order 5.
        await Get<IRepository<Menu>>().InsertAsync(new Menu { Name = "Categories", MenuTypeId = (int)MenuType.Main, DisplayAllCategories = true, DisplayOrder = 5 });

        // Taken after all setup, so later snapshots compare against exactly this state.
        Fresh = await CountsAsync();
    }

    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;
}

/// <summary>Undo and clear from the dashboard over the sample shop. By name, the tests that leave the store empty come first.</summary>
[TestCaseOrderer("MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests.ByName", "MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests")]
public class UndoTests(UndoHost host) : IClassFixture<UndoHost>
{
    /// <summary>
    /// Form field that asks for hard deletion; without it, as in UndoSoft, rows are only marked
    /// Deleted.
    /// </summary>
    private static KeyValuePair<string, string> Hard => new("hardDelete", "true");

    /// <summary>
    /// Assert.Single fetches the steps and also checks that an undo or clear run has exactly one
    /// step.
    /// </summary>
    private async Task<MigrationStep> StepAsync(MigrationRun run) => Assert.Single(await host.Get<MigrationRunService>().GetStepsAsync(run.Id));

    [Fact]
    public async Task ClearStore()
    {
        // Imports everything in one run so that the store differs from the snapshot before
        // clearing.
        await host.StartAndWaitAsync([.. UndoHost.Catalog, .. UndoHost.Sales]);
        Assert.NotEqual(host.Fresh, await host.CountsAsync());

        // Posts the clear with no form fields, then follows the redirect to the run view, which
        // must show mode Clear.
        var response = await host.Client.PostFormAsync("/Admin/OpenCartMigrationToolkit/Dashboard", "/Admin/OpenCartMigrationRun/ClearStore", []);
        Assert.Contains("<td>Mode</td><td>Clear</td>", await host.Client.FollowAsync(response));
        // The run id is taken from the redirect location, so .../View/7 gives 7, and the test
        // waits for that run to finish.
        var run = await host.WaitAsync(int.Parse(Regex.Match(response.Headers.Location!.OriginalString, @"/View/(\d+)").Groups[1].Value));

        Assert.Equal((MigrationRunMode.Clear, MigrationRunStatus.Completed), (run.Mode, run.Status));
        // A clear runs one Clear step rather than the import steps.
        Assert.Equal(MigrationStepType.Clear, (await StepAsync(run)).StepType);
        Assert.Equal(host.Fresh, await host.CountsAsync());
    }

    [Fact]
    public async Task UndoAll()
    {
        // Two separate runs, so UndoAll must undo more than one run.
        await host.StartAndWaitAsync(UndoHost.Catalog);
        await host.StartAndWaitAsync(UndoHost.Sales);
        const string menu = "SELECT CONCAT(Published, '/', DisplayOrder) FROM Menu WHERE Name = 'Categories'";
        // The CONCAT gives Published/DisplayOrder, so "1/" shows that the import published the
        // menu.
        Assert.StartsWith("1/", await host.ScalarAsync<string>(menu));

        // After this hard undo of every run, both the counts and the menu must match setup.
        var run = await host.PostAndWaitAsync("/Admin/OpenCartMigrationRun/UndoAll", Hard);

        Assert.Equal((MigrationRunMode.Undo, MigrationRunStatus.Completed), (run.Mode, run.Status));
        Assert.Equal(host.Fresh, await host.CountsAsync());
        Assert.Equal("0/5", await host.ScalarAsync<string>(menu));
    }

    [Fact]
    public async Task UndoHard()
    {
        // without the all-categories menu, the Category step puts the top categories into the main menu
        await host.ScalarAsync<int>("UPDATE Menu SET Deleted = 1 WHERE Name = 'Categories'");
        // The run is kept so that the undo targets it by id.
        var import = await host.StartAndWaitAsync([.. UndoHost.Catalog, .. UndoHost.Sales]);
        // Published menu items must exist, so that the hard undo is shown to remove them as well.
        Assert.NotEqual(0L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM MenuItem WHERE Published"));

        var run = await host.PostAndWaitAsync($"/Admin/OpenCartMigrationRun/Undo/{import.Id}", Hard);

        Assert.Equal(MigrationRunStatus.Completed, run.Status);
        // Besides the run status, the single step's Failed count must be zero.
        Assert.Equal(0, (await StepAsync(run)).Failed);
        Assert.Equal(host.Fresh, await host.CountsAsync());
    }

    [Fact]
    public async Task UndoSoft()
    {
        // Total stock across products and attribute combinations, which imported orders change
        // because the host adjusts stock on order import.
        const string stock = "SELECT (SELECT SUM(StockQuantity) FROM Product) + (SELECT SUM(StockQuantity) FROM ProductAttributeCombination)";
        // A soft undo only marks rows Deleted, so products are counted where Deleted is false.
        const string products = "SELECT COUNT(*) FROM Product WHERE NOT Deleted";
        await host.StartAndWaitAsync(UndoHost.Catalog);
        // Captured after the catalog import alone: this is the state that a soft undo of sales
        // must return to.
        var (catalogStock, catalogProducts) = (await host.ScalarAsync<long>(stock), await host.ScalarAsync<long>(products));
        var sales = await host.StartAndWaitAsync(UndoHost.Sales);
        // Proves the sales import changed stock; otherwise the restore check below would pass
        // trivially.
        Assert.NotEqual(catalogStock, await host.ScalarAsync<long>(stock));

        // No hardDelete field is sent, so this is a soft undo of the sales run only.
        var run = await host.PostAndWaitAsync($"/Admin/OpenCartMigrationRun/Undo/{sales.Id}");

        Assert.Equal(MigrationRunStatus.Completed, run.Status);
        Assert.True((await StepAsync(run)).Succeeded > 0);
        // No order stays live, yet order rows remain in the table, so orders were soft-deleted.
        Assert.Equal(0L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM `Order` WHERE NOT Deleted"));
        Assert.True(await host.ScalarAsync<long>("SELECT COUNT(*) FROM `Order`") > 0);
        // Stock returns to the catalog-only total.
        Assert.Equal(catalogStock, await host.ScalarAsync<long>(stock));
        // Even a soft undo removes the map rows created by the undone run.
        Assert.Equal(0L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM solvitra_ocmt_migration_map WHERE CreatedByRunId = @run", ("run", sales.Id)));
        // Products from the earlier catalog run stay untouched.
        Assert.Equal(catalogProducts, await host.ScalarAsync<long>(products));

        // a second undo of the same run finds nothing left
        var counts = await host.CountsAsync();
        var again = await host.PostAndWaitAsync($"/Admin/OpenCartMigrationRun/Undo/{sales.Id}");
        // The run still completes, with Processed at 0, and the counts match the snapshot taken
        // just before.
        Assert.Equal((MigrationRunStatus.Completed, 0), (again.Status, (await StepAsync(again)).Processed));
        Assert.Equal(counts, await host.CountsAsync());
    }
}

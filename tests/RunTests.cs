/*
 * Drives the migration run dashboard over HTTP: the run list, preview counts, starting and polling
 * a run, dry runs, pause, resume and cancel, staging purge, run deletion and the summary download.
 * RunHost is the shared fixture. It prepares the sample shop over the transport chosen by its
 * Transport property, and its helpers post dashboard forms, start runs and poll Status until a
 * condition holds. RunTests share one RunHost, so runs build up across the tests, and the
 * dashboard refuses a second run while one is running. BridgeRunTests repeats a full run over the
 * bridge transport on a second host and compares the per-step counts.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>The host with the plug-in's settings saved for the sample shop, driven through the run dashboard.</summary>
public class RunHost : HostFactory, IAsyncLifetime
{
    /// <summary>
    /// Virtual so that BridgeRunHost can switch the transport; InitializeAsync reads it when
    /// preparing the shop.
    /// </summary>
    protected virtual SourceTransport Transport => SourceTransport.MySql;

    public Task InitializeAsync() => UseShopAsync(Transport);

    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;

    /// <summary>Posts the fields to a dashboard action with the page's anti-forgery token; the action's JSON answer.</summary>
    public async Task<JsonElement> PostAsync(string action, params (string Name, string Value)[] fields)
    {
        var response = await Client.PostFormAsync("/Admin/OpenCartMigrationRun/Index", "/Admin/OpenCartMigrationRun/" + action,
            fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value)));
        // Every dashboard action used here answers with JSON; an answer that is not JSON makes
        // Parse throw.
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>Starts a run of the steps (all of them when none are given) as the dashboard's Start button does; its id.</summary>
    public async Task<int> StartAsync(MigrationStepType[] steps = null, params (string, string)[] fields)
    {
        // Each step becomes one Steps field holding its integer value, so a three-step run posts
        // Steps three times. Extra fields such as DryRun or the date bounds follow.
        var answer = await PostAsync("Start", (steps ?? MigrationSteps.GetSelectableSteps().ToArray())
            .Select(step => ("Steps", ((int)step).ToString())).Concat(fields).ToArray());
        // The answer text serves as the failure message, so a refused start shows its reason.
        Assert.True(answer.GetProperty("success").GetBoolean(), answer.ToString());
        return answer.GetProperty("runId").GetInt32();
    }

    /// <summary>Polls Status/{id} as the run page does until the condition holds (by default: the run has ended).</summary>
    public async Task<JsonElement> StatusAsync(int runId, Func<JsonElement, bool> until = null)
    {
        until ??= status => status.GetProperty("isFinal").GetBoolean();
        // The delay sits in the loop's step part, so the first poll is immediate and later polls
        // are 200 ms apart; 1500 polls give up after about 300 seconds.
        for (var polls = 0; polls < 1500; polls++, await Task.Delay(200))
        {
            var status = JsonDocument.Parse(await Client.PageAsync($"/Admin/OpenCartMigrationRun/Status/{runId}")).RootElement;
            if (until(status))
                return status;
        }
        throw new TimeoutException($"run {runId}");
    }

    /// <summary>The steps of a Status answer as "Step status extracted/created/updated/skipped/failed".</summary>
    public static IEnumerable<string> Counts(JsonElement status) => status.GetProperty("steps").EnumerateArray().Select(step =>
        $"{step.GetProperty("name")} {step.GetProperty("status")} {step.GetProperty("extracted")}/{step.GetProperty("succeeded")}/{step.GetProperty("updated")}/{step.GetProperty("skipped")}/{step.GetProperty("failed")}");

    /// <summary>
    /// Single throws if the status lacks the step or lists it twice.
    /// </summary>
    public static JsonElement Step(JsonElement status, MigrationStepType type) =>
        status.GetProperty("steps").EnumerateArray().Single(step => step.GetProperty("stepTypeId").GetInt32() == (int)type);
}

/// <summary>
/// The same fixture over the bridge transport; BridgeRunTests creates it by hand rather than having
/// it injected.
/// </summary>
public class BridgeRunHost : RunHost
{
    protected override SourceTransport Transport => SourceTransport.Bridge;
}

public class RunTests(RunHost host) : IClassFixture<RunHost>
{
    [Fact]
    public async Task DashboardListsTheStepsAndTheRunGridPages()
    {
        // Two runs are created directly through the service for store 1, the second being the
        // newest, so the page and the grid have known rows to show.
        var runs = host.Get<MigrationRunService>();
        await runs.CreateRunAsync(1, "one", MigrationRunMode.Import, [MigrationStepType.Categories], null, 1);
        var latest = await runs.CreateRunAsync(1, "two", MigrationRunMode.Import, [MigrationStepType.Products], null, 1);

        var page = await host.Client.PageAsync("/Admin/OpenCartMigrationRun/Index");
        // Step 7 is checked when the page loads; its description is HTML-encoded, hence &#x27; for
        // the apostrophe.
        Assert.Contains("name=\"Steps\" value=\"7\" checked=\"checked\"", page);
        Assert.Contains("Moves the shop&#x27;s products.", page);
        Assert.Contains($"Latest run #{latest.Id}", page);
        Assert.Contains("<a href=\"/Admin/OpenCartMigrationToolkit/OrderStatus\">", page);

        // With Length 1 the grid returns one run per page: the first page holds the newest run and
        // the second an older one, so the grid is ordered newest first.
        var first = await host.PostAsync("RunList", ("StoreId", "1"), ("Start", "0"), ("Length", "1"));
        var second = await host.PostAsync("RunList", ("StoreId", "1"), ("Start", "1"), ("Length", "1"));
        // At least two, because other tests on the same host add runs of their own.
        Assert.True(first.GetProperty("recordsTotal").GetInt32() >= 2);
        Assert.Equal(latest.Id, first.GetProperty("data").EnumerateArray().Single().GetProperty("id").GetInt32());
        Assert.True(second.GetProperty("data").EnumerateArray().Single().GetProperty("id").GetInt32() < latest.Id);
    }

    [Fact]
    public async Task PreviewCountsTheShopsRowsPerStep()
    {
        // Single fails if the preview leaves out a step or repeats it.
        int Count(JsonElement answer, MigrationStepType type) => answer.GetProperty("counts").EnumerateArray()
            .Single(count => count.GetProperty("stepTypeId").GetInt32() == (int)type).GetProperty("count").GetInt32();

        var preview = await host.PostAsync("Preview");
        // Products, customers, orders and information rows in the sample shop, counted without
        // starting a run.
        Assert.Equal((6, 4, 4, 3), (Count(preview, MigrationStepType.Products), Count(preview, MigrationStepType.Customers),
            Count(preview, MigrationStepType.Orders), Count(preview, MigrationStepType.Information)));
        Assert.Equal(JsonValueKind.Null, preview.GetProperty("warning").ValueKind);
        // The date bounds narrow the orders from 4 to 2; the same bounds give 2 extracted orders
        // in StartedRunShowsItsProgressAndEndsCompleted.
        Assert.Equal(2, Count(await host.PostAsync("Preview", ("OrdersFromDate", "2023-06-01"), ("OrdersToDate", "2024-01-31")), MigrationStepType.Orders));

        // The setting is put back before the assertion, so a failing check does not leave the
        // changed order number mode for the other tests.
        await host.SaveSettingsAsync(settings => settings.OrderNumberMode = OrderNumberMode.PrefixedTimestamp);
        preview = await host.PostAsync("Preview");
        await host.SaveSettingsAsync(settings => settings.OrderNumberMode = OrderNumberMode.OpenCartOrderId);
        Assert.Equal("The order number prefix is empty.", preview.GetProperty("warning").GetString());
    }

    [Fact]
    public async Task StartedRunShowsItsProgressAndEndsCompleted()
    {
        // The post below must arrive while this run is still going, since the dashboard refuses a
        // second run while one is running.
        var runId = await host.StartAsync(null, ("OrdersFromDate", "2023-06-01"), ("OrdersToDate", "2024-01-31"));
        var second = await host.PostAsync("Start", ("Steps", "3"));
        Assert.Equal("A migration run is already running.", second.GetProperty("message").GetString());
        Assert.Contains($"run #{runId}", await host.Client.PageAsync($"/Admin/OpenCartMigrationRun/View/{runId}"));

        var status = await host.StatusAsync(runId);
        Assert.Equal("Completed", status.GetProperty("status").GetString());
        // Fifteen steps, each at 100 percent once the run is final.
        Assert.Equal(15, status.GetProperty("steps").GetArrayLength());
        Assert.All(status.GetProperty("steps").EnumerateArray(), step => Assert.Equal(100, step.GetProperty("percent").GetInt32()));
        Assert.Equal(2, RunHost.Step(status, MigrationStepType.Orders).GetProperty("extracted").GetInt32());
        // The SEO step's summary line counts 19 source rows; only the start of the line is
        // checked.
        Assert.Contains(status.GetProperty("lastLogs").EnumerateArray(), line => line.GetProperty("message").GetString().StartsWith("SeoUrls: 19 source row(s)"));
        // The View page writes the step name with a space.
        Assert.Contains("Seo Urls", await host.Client.PageAsync($"/Admin/OpenCartMigrationRun/View/{runId}"));
    }

    [Fact]
    public async Task DryRunStagesAndWritesNothingToTheStore()
    {
        // Adds up the rows of five store tables; the backticks quote the reserved word Order.
        const string catalog = "SELECT (SELECT COUNT(*) FROM Product) + (SELECT COUNT(*) FROM Category) + (SELECT COUNT(*) FROM Customer) + (SELECT COUNT(*) FROM `Order`) + (SELECT COUNT(*) FROM Topic)";
        var before = await host.ScalarAsync<long>(catalog);

        var status = await host.StatusAsync(await host.StartAsync(null, ("DryRun", "true")));

        Assert.Equal(((int)MigrationRunMode.Preview, "Completed"), (status.GetProperty("modeId").GetInt32(), status.GetProperty("status").GetString()));
        Assert.Equal(6, RunHost.Step(status, MigrationStepType.Products).GetProperty("extracted").GetInt32());
        // Products are extracted, but none are created.
        Assert.Equal(0, RunHost.Step(status, MigrationStepType.Products).GetProperty("succeeded").GetInt32());
        Assert.True(status.GetProperty("stagingRows").GetInt32() > 0);
        // The total is unchanged, so the dry run wrote nothing to these tables even though it
        // added staging rows.
        Assert.Equal(before, await host.ScalarAsync<long>(catalog));
    }

    [Fact]
    public async Task RunPausesResumesWhereItStoppedAndCancels()
    {
        // Compares the numeric statusId rather than the status text.
        bool Is(JsonElement status, MigrationRunStatus expected) => status.GetProperty("statusId").GetInt32() == (int)expected;

        var runId = await host.StartAsync();
        // Waits until the run is Running before pausing it.
        await host.StatusAsync(runId, status => Is(status, MigrationRunStatus.Running));
        Assert.True((await host.PostAsync($"Pause/{runId}")).GetProperty("success").GetBoolean());
        // After the pause the run must leave Running and report canResume.
        Assert.True((await host.StatusAsync(runId, status => !Is(status, MigrationRunStatus.Running))).GetProperty("canResume").GetBoolean());
        Assert.True((await host.PostAsync($"Resume/{runId}")).GetProperty("success").GetBoolean());
        Assert.Equal("Completed", (await host.StatusAsync(runId)).GetProperty("status").GetString());
        // every step ran once: one summary line per step, none repeated after the resume
        Assert.Equal(14, await host.ScalarAsync<long>("SELECT COUNT(*) FROM solvitra_ocmt_migration_log WHERE RunId = @id AND Message LIKE '%: % source row(s), %'", ("id", runId)));

        runId = await host.StartAsync();
        await host.StatusAsync(runId, status => Is(status, MigrationRunStatus.Running));
        // A second full run on the same host is cancelled while it is Running, after the first run
        // has completed.
        Assert.True((await host.PostAsync($"Cancel/{runId}")).GetProperty("success").GetBoolean());
        Assert.Equal("Cancelled", (await host.StatusAsync(runId)).GetProperty("status").GetString());
    }

    [Fact]
    public async Task FinishedRunsStagingIsPurgedAndTheRunDeleted()
    {
        // A dry run of the categories step alone is enough to leave staging rows to purge.
        var runId = await host.StartAsync([MigrationStepType.Categories], ("DryRun", "true"));
        Assert.True((await host.StatusAsync(runId)).GetProperty("stagingRows").GetInt32() > 0);

        var purged = await host.PostAsync($"DeleteStaging/{runId}");
        // The message must begin with a count of at least 1 with no leading zero.
        Assert.Matches("^[1-9][0-9]* staging rows removed.$", purged.GetProperty("message").GetString());
        Assert.Equal(0, (await host.StatusAsync(runId)).GetProperty("stagingRows").GetInt32());

        Assert.True((await host.PostAsync($"Delete/{runId}")).GetProperty("success").GetBoolean());
        // until returns true on the first poll, so the answer is read once, and it reports
        // notFound for the deleted run.
        Assert.True((await host.StatusAsync(runId, _ => true)).GetProperty("notFound").GetBoolean());
        // Deleting the run also removes its log rows.
        Assert.Equal(0, await host.ScalarAsync<long>("SELECT COUNT(*) FROM solvitra_ocmt_migration_log WHERE RunId = @id", ("id", runId)));
    }

    [Fact]
    public async Task SummaryDownloadsWithTheRunsCounts()
    {
        var runId = await host.StartAsync([MigrationStepType.Manufacturers]);
        var status = await host.StatusAsync(runId);

        var response = await host.Client.GetAsync($"/Admin/OpenCartMigrationRun/DownloadSummary/{runId}");
        // The file name carries the run id; for example, run 12 downloads oc-migration-r12.json.
        Assert.Equal($"oc-migration-r{runId}.json", response.Content.Headers.ContentDisposition!.FileName);
        var summary = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal((runId, "V30"), (summary.GetProperty("runId").GetInt32(), summary.GetProperty("sourceFamily").GetString()));
        var manufacturers = summary.GetProperty("steps").EnumerateArray().Single(step => step.GetProperty("type").GetString() == "Manufacturers");
        Assert.Equal(3, manufacturers.GetProperty("extracted").GetInt32());
        // processed is compared with the status answer rather than with a fixed number.
        Assert.Equal(RunHost.Step(status, MigrationStepType.Manufacturers).GetProperty("processed").GetInt32(), manufacturers.GetProperty("processed").GetInt32());
        // The status page's schemaFamily must match the summary's sourceFamily for the same run.
        Assert.Equal("V30", status.GetProperty("schemaFamily").GetString());
    }
}

public class BridgeRunTests(RunHost mySql) : IClassFixture<RunHost>
{
    [Fact]
    public async Task FullRunOverTheBridgeEndsWithTheMySqlCounts()
    {
        // one host at a time: the run executing on this machine is kept process-wide
        var overMySql = await mySql.StatusAsync(await mySql.StartAsync());
        // The bridge host is built only after the MySQL run has ended, and await using disposes it
        // when the test ends.
        await using var bridge = new BridgeRunHost();
        // InitializeAsync is called by hand here because xUnit calls it only for fixtures it
        // creates itself.
        await bridge.InitializeAsync();
        var overBridge = await bridge.StatusAsync(await bridge.StartAsync());

        Assert.Equal("Completed", overBridge.GetProperty("status").GetString());
        // Counts lists the steps in order, so both runs must report the same steps in the same
        // order with equal statuses and counters.
        Assert.Equal(RunHost.Counts(overMySql), RunHost.Counts(overBridge));
    }
}

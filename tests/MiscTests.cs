/*
 * Tests the plug-in's side features on hosts of their own: customer password handling after the
 * Customer step, the watchdog schedule task, the admin menu pages, and update, uninstall and
 * reinstall. MiscHost adds to HostFactory what these tests need. It points the plug-in at the
 * sample shop and runs the Customer step, switches the watchdog's task row off so the host's
 * runner leaves it alone, runs that task on demand and posts the login form. Each test class takes
 * its host as a class fixture, so each class gets its own database. CustomersRun prepares its host
 * once, before any of its tests, by taking over the watchdog and then running the Customer step.
 */
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Nop.Core.Caching;
using Nop.Services.Configuration;
using Nop.Services.ScheduleTasks;
using Nop.Web;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>The host with the plug-in pointed at the sample shop; the tests run its watchdog task themselves.</summary>
public class MiscHost : HostFactory
{
    /// <summary>Saves the shop's settings (changed as asked), starts the Customer step on the dashboard and waits for the run to end.</summary>
    public async Task<MigrationRun> RunCustomersAsync(Action<OpenCartMigrationSettings> change = null)
    {
        // The settings are saved before the run is started, so the change passed in is what this
        // run reads.
        await UseShopAsync(change: change);
        return await StartAndWaitAsync(MigrationStepType.Customers);
    }

    /// <summary>Turns the watchdog's task row off, so that the host's task runner leaves it to the test.</summary>
    public async Task TakeOverWatchdogAsync()
    {
        var tasks = Get<IScheduleTaskService>();
        // The row is found by the watchdog's type name; if it is missing, task is null and the
        // next line throws.
        var task = await tasks.GetTaskByTypeAsync(OpenCartMigrationDefaults.WatchdogTask.type);
        task.Enabled = false;
        await tasks.UpdateTaskAsync(task);
    }

    /// <summary>Runs the watchdog's task row as the host's task runner does.</summary>
    public async Task WatchdogAsync() =>
        await Services.GetServices<IHostedService>().OfType<ScheduleTaskRunner>().Single()
            .RunAsync(await Get<IScheduleTaskService>().GetTaskByTypeAsync(OpenCartMigrationDefaults.WatchdogTask.type));

    /// <summary>The host's login form answer for the e-mail and password.</summary>
    public async Task<string> LoginAsync(string email, string password)
    {
        // Each call uses a new client from CreateClient, so no cookie from an earlier login
        // carries over, and the email and password are posted without an anti-forgery token.
        var page = await (await CreateClient().PostAsync("/Login", new FormUrlEncodedContent([new("email", email), new("password", password)]))).Content.ReadAsStringAsync();
        // Returns the word inside the element with id login-result, such as Successful or
        // WrongPassword, or an empty string if the page has no such element.
        return System.Text.RegularExpressions.Regex.Match(page, "id=\"login-result\">(\\w+)<").Groups[1].Value;
    }
}

/// <summary>The host after a run of the Customer step with the install-default settings (PasswordMode LegacyLogin).</summary>
public class CustomersRun : MiscHost, IAsyncLifetime
{
    /// <summary>
    /// xUnit calls this once before the class's tests; the watchdog is taken over first so that
    /// only the tests run it.
    /// </summary>
    public async Task InitializeAsync()
    {
        await TakeOverWatchdogAsync();
        // A run that ends in any other state fails the fixture here, before any test of the class
        // runs.
        Assert.Equal(MigrationRunStatus.Completed, (await RunCustomersAsync()).Status);
    }

    /// <summary>
    /// The explicit implementation is needed because HostFactory already has a public DisposeAsync
    /// with no parameters that returns ValueTask and drops the database.
    /// </summary>
    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;
}

public class LegacyLoginMiscTests(CustomersRun host) : IClassFixture<CustomersRun>
{
    [Fact]
    public async Task ShopPasswordsLogInOnceThenNopPasswords()
    {
        var (email, password) = ("john.smith@example.com", "john-secret-1");
        // A wrong password is refused before the right one is ever tried.
        Assert.Equal("WrongPassword", await host.LoginAsync(email, password + "x"));
        Assert.Equal("Successful", await host.LoginAsync(email, password));
        // After one successful login the stored shop hash attribute is gone, and the next two
        // logins show that the password now works as a nop password.
        Assert.Equal(0L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM GenericAttribute a JOIN Customer c ON c.Id = a.EntityId WHERE c.Email = @e AND a.`Key` = @k",
            ("@e", email), ("@k", OpenCartMigrationDefaults.PasswordHashAttribute)));
        Assert.Equal("Successful", await host.LoginAsync(email, password));
        Assert.Equal("WrongPassword", await host.LoginAsync(email, "wrong"));

        // a hash of a form the plug-in doesn't keep (bcrypt): the account gets a new password instead
        Assert.Equal("WrongPassword", await host.LoginAsync("maria@example.de", "maria-secret-2"));
    }

    [Fact]
    public async Task WatchdogInterruptsAStaleRunAndPurgesOldData()
    {
        var runs = host.Get<MigrationRunService>();
        // Creates a run of the Information step in store 1, which the next lines force to Running
        // with its start and heartbeat an hour old and no finish time, so it looks stale.
        var stale = await runs.CreateRunAsync(1, "stale", MigrationRunMode.Import, [MigrationStepType.Information], null, 0);
        (stale.Status, stale.StartedOnUtc, stale.HeartbeatUtc, stale.FinishedOnUtc) = (MigrationRunStatus.Running, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(-1), null);
        await runs.UpdateRunStateAsync(stale);
        // This year-old timestamp is put on data that the purge is expected to remove.
        var old = DateTime.UtcNow.AddYears(-1);
        // Takes the first Completed run, whose finish time and log dates are backdated next.
        var finished = (await runs.GetRunsByStatusAsync(MigrationRunStatus.Completed)).First();
        // ScalarAsync serves for the UPDATE too: ExecuteScalarAsync gives null for a statement
        // without a result set, so the call yields 0, which is ignored.
        await host.ScalarAsync<int>("UPDATE solvitra_ocmt_migration_run SET FinishedOnUtc = @d WHERE Id = @id", ("@d", old), ("@id", finished.Id));
        await host.ScalarAsync<int>("UPDATE solvitra_ocmt_migration_log SET CreatedOnUtc = @d WHERE RunId = @id", ("@d", old), ("@id", finished.Id));
        // Peter's password-import marker gets the same date, written as a round-trip O string.
        await host.ScalarAsync<int>("UPDATE GenericAttribute SET Value = @d WHERE `Key` = @k AND EntityId = (SELECT Id FROM Customer WHERE Email = 'peter@example.com')",
            ("@d", old.ToString("O")), ("@k", OpenCartMigrationDefaults.PasswordImportedUtcAttribute));
        // Both checks prove that the data to be purged exists beforehand, so the zero counts after
        // the pass mean it was removed.
        Assert.NotEqual(0L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM solvitra_ocmt_migration_staging WHERE RunId = @id", ("@id", finished.Id)));
        Assert.Equal(1L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM GenericAttribute a JOIN Customer c ON c.Id = a.EntityId WHERE c.Email = 'peter@example.com' AND a.`Key` = @k",
            ("@k", OpenCartMigrationDefaults.PasswordHashAttribute)));
        // Resets the task's private static _lastPurgeUtc to DateTime.MinValue by reflection; the
        // field is static, so it keeps its value across hosts in the test process.
        typeof(MigrationWatchdogTask).GetField("_lastPurgeUtc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, DateTime.MinValue);

        await host.WatchdogAsync();

        // Reads the stale run's last ten log messages.
        var lines = (await host.Get<MigrationLogService>().GetLastAsync(stale.Id, 10)).Select(l => l.Message).ToList();
        Assert.Contains(lines, l => l.StartsWith("A stale running migration run was detected"));
        // The watchdog both reports the stale run and resumes it.
        Assert.Contains(lines, l => l.StartsWith("Interrupted migration run was resumed by watchdog"));
        // The backdated finished run loses its logs and staging rows, and Peter loses the stored
        // shop hash because his import marker is a year old.
        Assert.Equal(0L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM solvitra_ocmt_migration_log WHERE RunId = @id", ("@id", finished.Id)));
        Assert.Equal(0L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM solvitra_ocmt_migration_staging WHERE RunId = @id", ("@id", finished.Id)));
        Assert.Equal(0L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM GenericAttribute a JOIN Customer c ON c.Id = a.EntityId WHERE c.Email = 'peter@example.com' AND a.`Key` = @k",
            ("@k", OpenCartMigrationDefaults.PasswordHashAttribute)));
    }

    [Fact]
    public async Task MenuShowsThePluginsPages()
    {
        // Uses a fresh admin client rather than the shared one, with redirects turned off as
        // Admin.Client sets.
        var client = Admin.Client(host);
        var menu = await client.PageAsync("/Admin");
        Assert.Contains("OpenCart migration", menu);
        var pages = new Dictionary<string, string>();
        // Collects every plug-in link in the menu; the dictionary keeps each URL once, and
        // PageAsync fails the test on any answer but 200.
        foreach (var url in System.Text.RegularExpressions.Regex.Matches(menu, "href=\"(/Admin/OpenCartMigration[^\"]+)\"").Select(m => m.Groups[1].Value))
            pages[url] = await client.PageAsync(url);
        // The menu links six distinct plug-in pages.
        Assert.Equal(6, pages.Count);
        // The apostrophe appears HTML-encoded as &#x27; in the rendered page.
        Assert.Contains("<li>Orders: Moves the shop&#x27;s orders.</li>", pages["/Admin/OpenCartMigrationToolkit/Readme"]);
        Assert.Contains("href=\"/Admin/OpenCartMigrationToolkit/Dashboard\"", pages["/Admin/OpenCartMigrationToolkit/Other"]);
        Assert.Contains("href=\"/Admin/OpenCartMigrationToolkit/OrderStatus\"", pages["/Admin/OpenCartMigrationToolkit/Other"]);
    }
}

public class PasswordRecoveryMiscTests(MiscHost host) : IClassFixture<MiscHost>
{
    [Fact]
    public async Task WatchdogQueuesOneRecoveryMessagePerCustomerInBatches()
    {
        // The watchdog is taken over before the run, so the recovery queue grows only when the
        // test runs a pass.
        await host.TakeOverWatchdogAsync();
        // Customers get random passwords, and the watchdog queues recovery mails for them two
        // customers per batch.
        await host.RunCustomersAsync(s => (s.PasswordMode, s.PasswordRecoveryBatchSize) = (PasswordMode.RandomPasswordAndQueuePasswordRecovery, 2));

        var counts = new List<long>();
        // Runs three passes and counts the QueuedEmail table after each; the host has its own
        // database, so every row comes from this run.
        for (var i = 0; i < 3; i++)
        {
            await host.WatchdogAsync();
            counts.Add(await host.ScalarAsync<long>("SELECT COUNT(*) FROM QueuedEmail"));
        }
        // With three customers and batches of two, the first pass queues two mails, the second
        // queues the last one and the third queues none, so no customer gets a second mail.
        Assert.Equal([2L, 3L, 3L], counts);
        Assert.Equal(3L, await host.ScalarAsync<long>("SELECT COUNT(DISTINCT `To`) FROM QueuedEmail WHERE `To` IN ('john.smith@example.com', 'maria@example.de', 'peter@example.com')"));
        // Each of the three customers is marked as sent exactly once.
        Assert.Equal(3L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM GenericAttribute WHERE `Key` = @k", ("@k", OpenCartMigrationDefaults.PasswordRecoverySentAttribute)));
    }
}

public class UninstallMiscTests(MiscHost host) : IClassFixture<MiscHost>
{
    /// <summary>
    /// Every query receives the same three parameters, namely the settings name pattern, the
    /// watchdog task type and the menu label resource, and uses only the ones it names.
    /// </summary>
    private Task<long> CountAsync(string sql) => host.ScalarAsync<long>(sql,
        ("@p", "opencartmigrationsettings.%"), ("@t", OpenCartMigrationDefaults.WatchdogTask.type), ("@r", OpenCartMigrationDefaults.ResourcePrefix + "Menu.Label"));

    [Fact]
    public async Task UpdateReinstallsAndUninstallRemovesUnlessARunHoldsTheLock()
    {
        // update: an older settings version, no task; the host updates on start when plugin.json's version differs
        var settings = host.Get<ISettingService>();
        // Sets a settings version older than the 100 expected after the update.
        await settings.SetSettingAsync("opencartmigrationsettings.version", 90);
        // The key is built from the system name read from the plug-in's descriptor.
        await settings.SetSettingAsync($"host.pluginversion.{NopHost.ReadDescriptor().SystemName}", "0.1");
        // The task and every resource are deleted, so their return shows that the update added
        // them again.
        await host.ScalarAsync<int>("DELETE FROM ScheduleTask WHERE Type = @t", ("@t", OpenCartMigrationDefaults.WatchdogTask.type));
        await host.ScalarAsync<int>("DELETE FROM LocaleStringResource");
        Nop.Core.Infrastructure.EngineContext.Initialize(host.Services); // as the host's start does
        // Runs the host's install and update pass for this one plug-in type directly, without
        // restarting the host.
        await NopHost.InstallPluginsAsync(host.Services, [typeof(OpenCartMigrationPlugin)]);
        Assert.Equal("100", await host.ScalarAsync<string>("SELECT Value FROM Setting WHERE Name = 'opencartmigrationsettings.version'"));
        Assert.Equal(1L, await CountAsync("SELECT COUNT(*) FROM ScheduleTask WHERE Type = @t"));
        Assert.Equal(1L, await CountAsync("SELECT COUNT(*) FROM LocaleStringResource WHERE ResourceName = @r"));

        // uninstall while a run holds the lock: refused with the plug-in's message
        var client = Admin.Client(host);
        // The lock holder's work waits on this task, so the lock stays taken until SetResult is
        // called.
        var release = new TaskCompletionSource();
        // Takes the run lock with a heartbeat and does not await it yet, so the uninstall below
        // finds the lock held.
        var holder = host.Get<ILocker>().RunWithHeartbeatAsync(OpenCartMigrationDefaults.RunLockKey, TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(10), _ => release.Task);
        // The uninstall answers with a redirect to a page that carries the refusal, and the
        // plug-in's settings remain.
        Assert.Contains("A migration is running", await client.FollowAsync(await client.PostAsync("/Admin/Home/UninstallPlugin", null)));
        Assert.NotEqual(0L, await CountAsync("SELECT COUNT(*) FROM Setting WHERE Name LIKE @p"));
        // Completing the task lets the holder end, and awaiting it makes sure the lock is free
        // before the next uninstall.
        release.SetResult();
        await holder;

        // Adds a customer attribute under the plug-in's password hash key, for the uninstall to
        // remove.
        await host.ScalarAsync<int>("INSERT INTO GenericAttribute (EntityId, KeyGroup, `Key`, Value, StoreId, CreatedOrUpdatedDateUTC) VALUES (1, 'Customer', @k, 'x', 0, NOW())",
            ("@k", OpenCartMigrationDefaults.PasswordHashAttribute));
        Assert.Contains("uninstalled", await client.FollowAsync(await client.PostAsync("/Admin/Home/UninstallPlugin", null)));
        Assert.Equal(0L, await CountAsync("SELECT COUNT(*) FROM Setting WHERE Name LIKE @p"));
        Assert.Equal(0L, await CountAsync("SELECT COUNT(*) FROM ScheduleTask WHERE Type = @t"));
        Assert.Equal(0L, await CountAsync("SELECT COUNT(*) FROM LocaleStringResource WHERE ResourceName = @r"));
        // No generic attribute with the ZENDATRA.OpenCartMigrationToolkit. key prefix may remain.
        Assert.Equal(0L, await host.ScalarAsync<long>("SELECT COUNT(*) FROM GenericAttribute WHERE `Key` LIKE 'ZENDATRA.OpenCartMigrationToolkit.%'"));
        // The plug-in's descriptor is no longer found by its system name.
        Assert.Null(await host.Get<Nop.Services.Plugins.IPluginService>().GetPluginDescriptorBySystemNameAsync<Nop.Services.Plugins.IPlugin>(OpenCartMigrationDefaults.SystemName));
        Assert.DoesNotContain("/Admin/OpenCartMigrationMap/List", await client.PageAsync("/Admin"));

        // the next start installs it again
        await NopHost.InstallPluginsAsync(host.Services, [typeof(OpenCartMigrationPlugin)]);
        // Installing again brings back the watchdog task and the menu link.
        Assert.Equal(1L, await CountAsync("SELECT COUNT(*) FROM ScheduleTask WHERE Type = @t"));
        Assert.Contains("/Admin/OpenCartMigrationMap/List", await client.PageAsync("/Admin"));
    }
}

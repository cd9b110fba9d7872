using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MySqlConnector;
using Nop.Services.Configuration;

// the plug-in reaches services through the static EngineContext, which holds one host at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>The host on a database of its own, dropped when the test class is done.</summary>
public class HostFactory : WebApplicationFactory<Program>
{
    public const string DatabaseServer = "Server=127.0.0.1;Port=3306;User ID=nop;Password=nop;";

    public string Database { get; } = "octest_" + Guid.NewGuid().ToString("N")[..12];

    public string ConnectionString => $"{DatabaseServer}Database={Database};";

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseSetting("ConnectionStrings:Nop", ConnectionString);

    private static readonly SemaphoreSlim Starting = new(1, 1);

    /// <summary>The host installs the plug-in through the process-wide EngineContext, so one host starts at a time.</summary>
    protected override IHost CreateHost(IHostBuilder builder)
    {
        Starting.Wait();
        try { return base.CreateHost(builder); }
        finally { Starting.Release(); }
    }

    private HttpClient _client;

    /// <summary>An admin's browser on the host.</summary>
    public HttpClient Client => _client ??= Admin.Client(this);

    public T Get<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>Loads the plug-in's settings, changes them and saves them.</summary>
    public async Task SaveSettingsAsync(Action<OpenCartMigrationSettings> change)
    {
        var settings = await Get<MigrationSettingsService>().LoadAsync();
        change(settings);
        await Get<ISettingService>().SaveSettingAsync(settings);
    }

    /// <summary>Turns the plug-in on and points it at the sample shop over the transport, then changes what else is asked.</summary>
    public Task UseShopAsync(SourceTransport transport = SourceTransport.MySql, Action<OpenCartMigrationSettings> change = null) => SaveSettingsAsync(settings =>
    {
        var shop = Shop.Settings(transport);
        settings.Enabled = true;
        (settings.Transport, settings.DbHost, settings.DbPort, settings.DbName, settings.DbUser, settings.DbPassword, settings.TablePrefix) =
            (shop.Transport, shop.DbHost, shop.DbPort, shop.DbName, shop.DbUser, shop.DbPassword, shop.TablePrefix);
        (settings.BridgeUrl, settings.BridgeToken, settings.StoreUrl) = (shop.BridgeUrl, shop.BridgeToken, shop.StoreUrl);
        change?.Invoke(settings);
    });

    /// <summary>Posts a dashboard action that starts a run and returns the run once it has ended.</summary>
    public async Task<MigrationRun> PostAndWaitAsync(string url, params KeyValuePair<string, string>[] fields)
    {
        var response = await Client.PostFormAsync("/Admin/OpenCartMigrationToolkit/Dashboard", url, fields);
        var answer = await response.Content.ReadAsStringAsync();
        var runId = Regex.Match(answer, "\"runId\":(\\d+)");
        Assert.True(runId.Success, answer);
        return await WaitAsync(int.Parse(runId.Groups[1].Value));
    }

    /// <summary>Starts a run of the steps from the dashboard and returns it once it has ended.</summary>
    public Task<MigrationRun> StartAndWaitAsync(params MigrationStepType[] steps) => PostAndWaitAsync("/Admin/OpenCartMigrationRun/Start",
        steps.Select(step => new KeyValuePair<string, string>("Steps", ((int)step).ToString())).ToArray());

    public async Task<MigrationRun> WaitAsync(int runId)
    {
        var runs = Get<MigrationRunService>();
        for (var waited = 0; waited < 600; waited++)
        {
            var run = await runs.GetRunByIdAsync(runId);
            if (MigrationRunService.IsFinal(run))
                return run;
            await Task.Delay(500);
        }
        throw new TimeoutException($"run {runId}");
    }

    /// <summary>One value from the host's database.</summary>
    public async Task<T> ScalarAsync<T>(string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = new MySqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        var result = await command.ExecuteScalarAsync();
        return result is null or DBNull ? default : (T)Convert.ChangeType(result, typeof(T));
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        await using var connection = new MySqlConnection(DatabaseServer);
        await connection.OpenAsync();
        await new MySqlCommand($"DROP DATABASE IF EXISTS `{Database}`", connection).ExecuteNonQueryAsync();
    }
}

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Hosting;
using MySqlConnector;

// the plug-in reaches services through the static EngineContext, which holds one host at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>The host on a database of its own, dropped when the test class is done.</summary>
public class HostFactory : WebApplicationFactory<Program>
{
    public const string Server = "Server=127.0.0.1;Port=3306;User ID=nop;Password=nop;";

    public string Database { get; } = "octest_" + Guid.NewGuid().ToString("N")[..12];

    public string ConnectionString => $"{Server}Database={Database};";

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
        await using var connection = new MySqlConnection(Server);
        await connection.OpenAsync();
        await new MySqlCommand($"DROP DATABASE IF EXISTS `{Database}`", connection).ExecuteNonQueryAsync();
    }
}

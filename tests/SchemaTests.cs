/*
 * Starts the test host and checks in information_schema that the current database holds seven
 * tables with the solvitra_ocmt_migration_ prefix, with at least one unique index other than the
 * primary key on the map table.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

public class SchemaTests(HostFactory host) : IClassFixture<HostFactory>
{
    [Fact]
    public async Task HostStartCreatesThePluginTablesWithTheirIndexes()
    {
        host.CreateClient();
        var tables = await host.ScalarAsync<long>(
            "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE 'solvitra_ocmt_migration_%'");
        Assert.Equal(7, tables);
        var unique = await host.ScalarAsync<long>(
            "SELECT COUNT(*) FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'solvitra_ocmt_migration_map' AND NON_UNIQUE = 0 AND INDEX_NAME <> 'PRIMARY'");
        Assert.True(unique > 0);
    }
}

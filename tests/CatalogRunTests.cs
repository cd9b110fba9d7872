using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Menus;
using Nop.Data;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>A run of the catalog steps over the sample shop, started from the dashboard (MySQL, install-default settings).</summary>
public class CatalogRun : HostFactory, IAsyncLifetime
{
    public static readonly MigrationStepType[] Steps =
    [
        MigrationStepType.Localization, MigrationStepType.Categories, MigrationStepType.Manufacturers,
        MigrationStepType.Options, MigrationStepType.Attributes, MigrationStepType.Products
    ];

    public MigrationRun Run { get; private set; }
    public IList<MigrationStep> RunSteps { get; private set; }

    public T Get<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>Starts a run of the catalog steps on the dashboard and waits for it to end.</summary>
    public async Task<MigrationRun> StartAndWaitAsync()
    {
        var client = Admin.Client(this);
        var response = await client.PostFormAsync("/Admin/OpenCartMigrationToolkit/Dashboard", "/Admin/OpenCartMigrationRun/Start",
            Steps.Select(step => new KeyValuePair<string, string>("Steps", ((int)step).ToString())));
        var answer = await response.Content.ReadAsStringAsync();
        var runId = int.Parse(System.Text.RegularExpressions.Regex.Match(answer, "\"runId\":(\\d+)").Groups[1].Value);
        var runs = Get<MigrationRunService>();
        for (var waited = 0; waited < 600; waited++)
        {
            var run = await runs.GetRunByIdAsync(runId);
            if (MigrationRunService.IsFinal(run))
                return run;
            await Task.Delay(500);
        }
        throw new TimeoutException(answer);
    }

    public async Task InitializeAsync()
    {
        var settingsService = Get<MigrationSettingsService>();
        var settings = await settingsService.LoadAsync();
        var shop = Shop.Settings(SourceTransport.MySql);
        settings.Enabled = true;
        (settings.Transport, settings.DbHost, settings.DbPort, settings.DbName, settings.DbUser, settings.DbPassword, settings.TablePrefix, settings.StoreUrl) =
            (shop.Transport, shop.DbHost, shop.DbPort, shop.DbName, shop.DbUser, shop.DbPassword, shop.TablePrefix, shop.StoreUrl);
        await Get<ISettingService>().SaveSettingAsync(settings);

        // what a fresh nopCommerce install has and the host's seed leaves out: a published main menu, the countries
        await Get<IRepository<Menu>>().InsertAsync(new Menu { Name = "Main menu", MenuTypeId = (int)MenuType.Main, Published = true });
        foreach (var (name, iso2, iso3) in new[] { ("United States", "US", "USA"), ("United Kingdom", "GB", "GBR"), ("Germany", "DE", "DEU") })
            await Get<IRepository<Country>>().InsertAsync(new Country { Name = name, TwoLetterIsoCode = iso2, ThreeLetterIsoCode = iso3, Published = true, AllowsBilling = true, AllowsShipping = true });

        Run = await StartAndWaitAsync();
        RunSteps = await Get<MigrationRunService>().GetStepsAsync(Run.Id);
    }

    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;

    /// <summary>Number of rows matching the SQL.</summary>
    public Task<long> CountAsync(string sql, params (string, object)[] parameters) => ScalarAsync<long>(sql, parameters);
}

public class CatalogRunTests(CatalogRun run) : IClassFixture<CatalogRun>
{
    [Fact]
    public async Task Dump()
    {
        var logs = await run.Get<MigrationLogService>().GetLastAsync(run.Run.Id, 200);
        var text = $"run {run.Run.Status} {run.Run.SummaryJson}\n" +
            string.Join("\n", run.RunSteps.Select(s => $"{s.StepType} {s.Status} ext={s.Extracted} ok={s.Succeeded} upd={s.Updated} skip={s.Skipped} fail={s.Failed} {s.LastError} {s.Message}")) + "\n" +
            string.Join("\n", logs.OrderBy(l => l.Id).Select(l => $"[{l.StepTypeId}/{l.LogLevelId}] {l.SourceKey} {l.Message} {l.Details}"));
        await using var connection = new MySqlConnector.MySqlConnection(run.ConnectionString);
        await connection.OpenAsync();
        foreach (var table in new[] { "Category", "Manufacturer", "Product", "ProductPicture", "Picture", "TierPrice", "ProductAttribute", "ProductAttributeMapping", "ProductAttributeValue", "PredefinedProductAttributeValue", "ProductAttributeCombination",
                     "SpecificationAttributeGroup", "SpecificationAttribute", "SpecificationAttributeOption", "ProductSpecificationAttribute", "UrlRecord", "LocalizedProperty", "ProductCategory", "ProductManufacturer", "RelatedProduct", "ProductTag", "ProductProductTagMapping",
                     "StoreMapping", "MenuItem", "StateProvince", "TaxCategory", "CustomerRole", "Download", "solvitra_ocmt_migration_map" })
        {
            try
            {
                await using var reader = await new MySqlConnector.MySqlCommand($"SELECT * FROM `{table}`", connection).ExecuteReaderAsync();
                text += $"\n== {table}\n";
                while (await reader.ReadAsync())
                    text += string.Join(" | ", Enumerable.Range(0, reader.FieldCount).Where(i => reader.GetFieldType(i) != typeof(byte[])).Select(i => $"{reader.GetName(i)}={reader.GetValue(i)}")) + "\n";
            }
            catch (Exception e) { text += $"\n== {table}: {e.Message}\n"; }
        }
        File.WriteAllText("/tmp/h7cat/run.txt", text);
    }
}

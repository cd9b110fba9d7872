using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

[CollectionDefinition(nameof(ShopRun))]
public class ShopRunCollection : ICollectionFixture<ShopRun>;

/// <summary>A run of every step over the sample shop, started from the dashboard (MySQL, install-default settings), and a second run after it;
/// shared by the test classes of the steps (a run is slow).</summary>
public class ShopRun : HostFactory, IAsyncLifetime
{
    public static readonly IList<MigrationStepType> Steps = MigrationSteps.GetSelectableSteps();

    public MigrationRun Run { get; private set; }
    public IList<MigrationStep> RunSteps { get; private set; }
    public IList<MigrationStep> SecondRunSteps { get; private set; }

    public T Get<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>Starts a run of the steps on the dashboard and waits for it to end.</summary>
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

        // a second language, so the translations are checked
        await Get<IRepository<Language>>().InsertAsync(new Language { Name = "Deutsch", LanguageCulture = "de-DE", UniqueSeoCode = "de", Published = true, DisplayOrder = 2 });

        Run = await StartAndWaitAsync();
        RunSteps = await Get<MigrationRunService>().GetStepsAsync(Run.Id);
        SecondRunSteps = await Get<MigrationRunService>().GetStepsAsync((await StartAndWaitAsync()).Id);
    }

    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;

    /// <summary>Number of rows matching the SQL.</summary>
    public Task<long> CountAsync(string sql, params (string, object)[] parameters) => ScalarAsync<long>(sql, parameters);
}

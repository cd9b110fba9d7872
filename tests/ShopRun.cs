using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

[CollectionDefinition(nameof(ShopRun))]
public class ShopRunCollection : ICollectionFixture<ShopRun>;

/// <summary>A run of every step over the sample shop, started from the dashboard (MySQL, install-default settings), and a second run after it;
/// shared by the test classes of the steps (a run is slow).</summary>
public class ShopRun : HostFactory, IAsyncLifetime
{
    public MigrationRun Run { get; private set; }
    public IList<MigrationStep> RunSteps { get; private set; }
    public IList<MigrationStep> SecondRunSteps { get; private set; }

    public async Task InitializeAsync()
    {
        await UseShopAsync();

        // a second language, so the translations are checked
        await Get<IRepository<Language>>().InsertAsync(new Language { Name = "Deutsch", LanguageCulture = "de-DE", UniqueSeoCode = "de", Published = true, DisplayOrder = 2 });

        var steps = MigrationSteps.GetSelectableSteps().ToArray();
        Run = await StartAndWaitAsync(steps);
        RunSteps = await Get<MigrationRunService>().GetStepsAsync(Run.Id);
        SecondRunSteps = await Get<MigrationRunService>().GetStepsAsync((await StartAndWaitAsync(steps)).Id);
    }

    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;

    /// <summary>Number of rows matching the SQL.</summary>
    public Task<long> CountAsync(string sql, params (string, object)[] parameters) => ScalarAsync<long>(sql, parameters);
}

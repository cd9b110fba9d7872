/*
 * Exercises the run and log services as the host resolves them, and checks that the host registers
 * the step migrators in order. The run fact creates a run for two steps and adds step rows out of
 * order, one of them twice. It then checks that pause and cancel requests survive a state save,
 * and tests the heartbeat staleness rule. The log fact writes five entries under WarningsAndErrors
 * and checks what is kept and how errors are grouped.
 */
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>The run and log services, as the host's service provider creates them.</summary>
public class ServiceTests(HostFactory host) : IClassFixture<HostFactory>
{
    [Fact]
    public async Task RunKeepsItsStepsRequestsAndHeartbeat()
    {
        var runs = host.Get<MigrationRunService>();
        // HasStep answers from the steps given here, and Orders is not among them.
        var run = await runs.CreateRunAsync(1, "test", MigrationRunMode.Import,
            new[] { MigrationStepType.Categories, MigrationStepType.Products }, null, 1);
        Assert.True(MigrationRunService.HasStep(run, MigrationStepType.Products));
        Assert.False(MigrationRunService.HasStep(run, MigrationStepType.Orders));
        await runs.GetOrCreateStepAsync(run.Id, MigrationStepType.Products);
        await runs.GetOrCreateStepAsync(run.Id, MigrationStepType.Categories);
        // Asking for Products again adds no second row, and the steps come back as Categories then
        // Products, not in the order they were asked for.
        await runs.GetOrCreateStepAsync(run.Id, MigrationStepType.Products);
        Assert.Equal(new[] { MigrationStepType.Categories, MigrationStepType.Products }, (await runs.GetStepsAsync(run.Id)).Select(s => s.StepType));

        // an admin's request survives the engine saving its state, and the engine's check reads it
        await runs.SetRequestsAsync(run.Id, pause: true);
        run.Status = MigrationRunStatus.Running;
        run.HeartbeatUtc = DateTime.UtcNow.AddMinutes(-30);
        await runs.UpdateRunStateAsync(run);
        // The tuple is (cancel, pause): after pause alone it reads (false, true).
        Assert.Equal((false, true), await runs.GetRequestsAsync(run.Id));
        await runs.SetRequestsAsync(run.Id, cancel: true, pause: false);
        Assert.Equal((true, false), await runs.GetRequestsAsync(run.Id));

        var running = Assert.Single(await runs.GetRunsByStatusAsync(MigrationRunStatus.Running));
        // The heartbeat is 30 minutes old against a 3-minute limit, so the run is stale; set to
        // now, it is not.
        Assert.True(MigrationRunService.IsStale(running, TimeSpan.FromMinutes(3)));
        running.HeartbeatUtc = DateTime.UtcNow;
        Assert.False(MigrationRunService.IsStale(running, TimeSpan.FromMinutes(3)));
    }

    [Fact]
    public async Task LogKeepsWhatTheLogModeAsksAndCountsTopErrors()
    {
        var logs = host.Get<MigrationLogService>();
        var settings = new OpenCartMigrationSettings { LogMode = MigrationLogMode.WarningsAndErrors };
        await logs.LogAsync(settings, 7, MigrationStepType.Products, MigrationLogLevel.Info, "left out");
        await logs.LogAsync(settings, 7, MigrationStepType.Products, MigrationLogLevel.Error, "no image");
        await logs.LogAsync(settings, 7, MigrationStepType.Products, MigrationLogLevel.Error, "no image");
        await logs.LogAsync(settings, 7, MigrationStepType.Orders, MigrationLogLevel.Error, "no customer");
        await logs.LogAsync(settings, 7, MigrationStepType.Orders, MigrationLogLevel.Warning, "rounded");

        // Four of the five entries remain, because WarningsAndErrors drops the Info entry.
        Assert.Equal(4, (await logs.GetLastAsync(7, 10)).Count);
        // The two identical 'no image' errors fold into one line counted 2 ahead of the single 'no
        // customer'; the warning is not an error and is left out.
        Assert.Equal(new[] { ("no image", 2), ("no customer", 1) }, await logs.GetTopErrorsAsync(7, 10));
    }
}

public class StepTests(HostFactory host) : IClassFixture<HostFactory>
{
    [Fact]
    public void HostResolvesTheFifteenStepsInTheirOrder()
    {
        var steps = host.Get<IEnumerable<Services.Jobs.IEntityMigrator>>().Select(m => m.StepType);
        // The resolved migrators must come in the selectable step order with Source in front,
        // fifteen in all.
        Assert.Equal(Services.Jobs.MigrationSteps.GetSelectableSteps().Prepend(MigrationStepType.Source), steps);
        Assert.Equal(15, steps.Count());
    }
}

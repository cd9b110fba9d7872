using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

public class MigrationWatchdogTask : IScheduleTask
{
    protected readonly ILogger _logger;
    protected readonly IRepository<GenericAttribute> _genericAttributeRepository;
    protected readonly IPluginService _pluginService;
    protected readonly MigrationJobRunner _jobRunner;
    protected readonly MigrationLogService _logService;
    protected readonly MigrationRunService _runService;
    protected readonly MigrationSettingsService _settingsService;
    protected readonly MigrationStagingService _stagingService;
    protected readonly PasswordRecoveryService _passwordRecoveryService;
    public MigrationWatchdogTask(
        ILogger logger,
        IRepository<GenericAttribute> genericAttributeRepository,
        IPluginService pluginService,
        MigrationJobRunner jobRunner,
        MigrationLogService logService,
        MigrationRunService runService,
        MigrationSettingsService settingsService,
        MigrationStagingService stagingService,
        PasswordRecoveryService passwordRecoveryService)
    {
        _logger = logger;
        _genericAttributeRepository = genericAttributeRepository;
        _pluginService = pluginService;
        _jobRunner = jobRunner;
        _logService = logService;
        _runService = runService;
        _settingsService = settingsService;
        _stagingService = stagingService;
        _passwordRecoveryService = passwordRecoveryService;
    }

    private static DateTime _lastPurgeUtc = DateTime.MinValue;
    protected async Task ResumeInterruptedRunsAsync(OpenCartMigrationSettings settings)
    {
        var jobRunning = await _jobRunner.IsRunningAsync();
        var staleAfter = TimeSpan.FromMinutes(Math.Clamp(settings.StaleAfterMinutes, 1, 60));
        foreach (var run in await _runService.GetRunsByStatusAsync(MigrationRunStatus.Running))
        {
            if (!MigrationRunService.IsStale(run, staleAfter) || _jobRunner.CurrentRunId == run.Id || jobRunning && _jobRunner.CurrentRunId == 0)
                continue;
            run.Status = MigrationRunStatus.Interrupted;
            run.LastError = "A stale running migration run was detected. It can be resumed after a processing step completes.";
            await _runService.UpdateRunStateAsync(run);
            await _logService.LogAsync(settings, run.Id, (MigrationStepType)run.CurrentStepTypeId, MigrationLogLevel.Warning, run.LastError);
        }
        if (!settings.AutoResumeAfterRestart || jobRunning)
            return;
        foreach (var run in await _runService.GetRunsByStatusAsync(MigrationRunStatus.Interrupted))
        {
            var runSettings = await _settingsService.LoadAsync(run.StoreId);
            if (!runSettings.Enabled)
                continue;
            if (await _jobRunner.TryStartAsync(run.Id))
            {
                await _logService.LogAsync(settings, run.Id, null, MigrationLogLevel.Info, "Interrupted migration run was resumed by watchdog after the checkpoint was found stale.");
                return;
            }
        }
    }

    protected async Task DeleteOldDataAsync(OpenCartMigrationSettings settings)
    {
        if (settings.LogRetentionDays > 0)
            await _logService.DeleteOlderThanAsync(DateTime.UtcNow.AddDays(-settings.LogRetentionDays));
        if (settings.StagingRetentionDays <= 0)
            return;
        var cutoff = DateTime.UtcNow.AddDays(-settings.StagingRetentionDays);
        var runs = await _runService.GetFinishedRunsAsync(cutoff);
        foreach (var run in runs)
        {
            var count = await _stagingService.CountAsync(run.Id);
            if (count <= 0)
                continue;
            await _stagingService.DeleteByRunAsync(run.Id);
        }
    }
    protected async Task PurgeLegacyPasswordsAsync(OpenCartMigrationSettings settings)
    {
        if (settings.LegacyPasswordRetentionDays <= 0)
            return;

        var cutoff = DateTime.UtcNow.AddDays(-settings.LegacyPasswordRetentionDays);
        const string keyGroup = nameof(Nop.Core.Domain.Customers.Customer);
        var importedKey = OpenCartMigrationDefaults.PasswordImportedUtcAttribute;
        var keys = new[]
        {
            OpenCartMigrationDefaults.PasswordHashAttribute,
            OpenCartMigrationDefaults.PasswordSaltAttribute,
            OpenCartMigrationDefaults.PasswordSchemeAttribute,
            OpenCartMigrationDefaults.PasswordImportedUtcAttribute
        };

        var lastId = 0;
        var purged = 0;
        while (true)
        {
            var importedAttributes = await _genericAttributeRepository.Table
                .Where(attribute => attribute.Id > lastId && attribute.KeyGroup == keyGroup && attribute.Key == importedKey)
                .OrderBy(attribute => attribute.Id)
                .Take(1000)
                .ToListAsync();
            if (!importedAttributes.Any())
                break;

            lastId = importedAttributes[^1].Id;
            var customerIds = importedAttributes
                .Where(attribute => DateTime.TryParse(attribute.Value, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var stamp)
                    && stamp < cutoff)
                .Select(attribute => attribute.EntityId).Distinct().ToArray();
            if (!customerIds.Any())
                continue;

            purged += customerIds.Length;
            await _genericAttributeRepository.DeleteAsync(attribute => attribute.KeyGroup == keyGroup
                && keys.Contains(attribute.Key)
                && customerIds.Contains(attribute.EntityId));
        }

        if (purged > 0)
            await _logService.LogAsync(settings, 0, null, MigrationLogLevel.Info,
                $"Purged {purged} imported OpenCart password fallback(s) older than {settings.LegacyPasswordRetentionDays} day(s).");
    }
    public async Task ExecuteAsync()
    {
        var descriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(OpenCartMigrationDefaults.SystemName);
        if (descriptor?.Installed != true)
            return;
        var settings = await _settingsService.LoadAsync(0);
        try { await ResumeInterruptedRunsAsync(settings); }
        catch (Exception exception) { await _logger.ErrorAsync(OpenCartMigrationDefaults.SystemName + " watchdog resume: " + exception.Message, exception); }
        try { await _passwordRecoveryService.SendPendingAsync(Math.Clamp(settings.PasswordRecoveryBatchSize, 1, 10000)); }
        catch (Exception exception) { await _logger.ErrorAsync(OpenCartMigrationDefaults.SystemName + " watchdog password recovery: " + exception.Message, exception); }
        try { await DeleteOldDataAsync(settings); }
        catch (Exception exception) { await _logger.ErrorAsync(OpenCartMigrationDefaults.SystemName + " watchdog retention: " + exception.Message, exception); }
        try
        {
            if (DateTime.UtcNow - _lastPurgeUtc >= TimeSpan.FromHours(1))
            {
                _lastPurgeUtc = DateTime.UtcNow;
                await PurgeLegacyPasswordsAsync(settings);
            }
        }
        catch (Exception exception) { await _logger.ErrorAsync(OpenCartMigrationDefaults.SystemName + " watchdog password purge: " + exception.Message, exception); }
    }
}

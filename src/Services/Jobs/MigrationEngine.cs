using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Domain.Directory;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

public class MigrationEngine
{
    protected readonly CurrencySettings _currencySettings;
    protected readonly ICurrencyService _currencyService;
    protected readonly ILanguageService _languageService;
    protected readonly IStoreService _storeService;
    protected readonly IEnumerable<IEntityMigrator> _migrators;
    protected readonly MigrationClearService _clearService;
    protected readonly MigrationLogService _logService;
    protected readonly MigrationRedirectService _redirectService;
    protected readonly MigrationRunService _runService;
    protected readonly MigrationSettingsService _settingsService;
    protected readonly MigrationStagingService _stagingService;
    protected readonly MigrationUndoService _undoService;
    protected readonly OpenCartSourceFactory _sourceFactory;
    protected readonly SchemaDetector _schemaDetector;

    public MigrationEngine(CurrencySettings currencySettings, ICurrencyService currencyService,
        ILanguageService languageService, IStoreService storeService, IEnumerable<IEntityMigrator> migrators,
        MigrationClearService clearService, MigrationLogService logService, MigrationRedirectService redirectService,
        MigrationRunService runService, MigrationSettingsService settingsService,
        MigrationStagingService stagingService, MigrationUndoService undoService,
        OpenCartSourceFactory sourceFactory, SchemaDetector schemaDetector)
    {
        _currencySettings = currencySettings;
        _currencyService = currencyService;
        _languageService = languageService;
        _storeService = storeService;
        _migrators = migrators;
        _clearService = clearService;
        _logService = logService;
        _redirectService = redirectService;
        _runService = runService;
        _settingsService = settingsService;
        _stagingService = stagingService;
        _undoService = undoService;
        _sourceFactory = sourceFactory;
        _schemaDetector = schemaDetector;
    }

    #region Utilities

    protected Task LogAsync(MigrationContext context, MigrationLogLevel level, string message, string? details = null)
    {
        return _logService.LogAsync(context.Settings, context.Run.Id, context.Step?.StepType, level, message, details);
    }

    protected async Task SaveRunAsync(MigrationRun run)
    {
        var (cancel, pause) = await _runService.GetRequestsAsync(run.Id);
        run.CancelRequested = cancel;
        run.PauseRequested = pause;
        run.HeartbeatUtc = DateTime.UtcNow;

        await _runService.UpdateRunStateAsync(run);
    }

    protected static IList<MigrationStepType> GetStepOrder(MigrationRun run)
    {
        var order = Enum.GetValues<MigrationStepType>()
            .Where(type => type is not MigrationStepType.Source && MigrationRunService.HasStep(run, type))
            .OrderBy(type => (int)type)
            .ToList();
        order.Insert(0, MigrationStepType.Source);

        return order;
    }

    protected async Task PrepareContextAsync(MigrationContext context)
    {
        context.TargetStore = await _storeService.GetStoreByIdAsync(context.Run.StoreId)
            ?? (await _storeService.GetAllStoresAsync()).OrderBy(store => store.DisplayOrder).FirstOrDefault();
        context.Languages = await _languageService.GetAllLanguagesAsync(true);
        context.DefaultLanguage = context.Languages.FirstOrDefault(language => language.Id == context.TargetStore?.DefaultLanguageId)
            ?? context.Languages.FirstOrDefault(language => language.Published)
            ?? context.Languages.FirstOrDefault();
        context.PrimaryCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
        context.Db = await _sourceFactory.CreateAsync(context.Settings);
        context.Schema = await _schemaDetector.DetectAsync(context.Db!, context.Settings.SchemaFamilyOverride,
            context.CancellationToken);
        if (!context.Schema.IsSupported)
            throw new OpenCartSourceException(context.Schema.Error ?? "The OpenCart source schema is not supported.");

        await LogAsync(context, MigrationLogLevel.Info,
            $"Connected via {context.Db!.Transport}. Schema family: {context.Schema.Family}" +
            (context.Schema.Family == context.Schema.DetectedFamily ? string.Empty : $" (detected {context.Schema.DetectedFamily})") +
            $". Server version: {context.Schema.ServerVersion}. Table prefix: {context.Schema.Prefix}.");
    }

    protected IEntityMigrator GetMigrator(MigrationStepType stepType)
    {
        return _migrators.FirstOrDefault(migrator => migrator.StepType == stepType)
            ?? throw new InvalidOperationException($"No migrator is registered for {stepType}.");
    }

    protected static readonly HashSet<MigrationStepType> _criticalSteps =
    [
        MigrationStepType.Source,
        MigrationStepType.Localization,
        MigrationStepType.Categories,
        MigrationStepType.Manufacturers,
        MigrationStepType.Options,
        MigrationStepType.Products,
        MigrationStepType.Customers,
        MigrationStepType.Orders
    ];

    protected virtual async Task PrepareResumeAsync(MigrationContext context)
    {
        foreach (var step in await _runService.GetStepsAsync(context.Run.Id))
        {
            if (step.Status is not (MigrationStepStatus.CompletedWithErrors or MigrationStepStatus.Failed
                or MigrationStepStatus.Cancelled))
                continue;

            var migrator = _migrators.FirstOrDefault(item => item.StepType == step.StepType);
            var sourceStep = migrator?.SourceStepType ?? step.StepType;
            var purged = sourceStep == step.StepType && step.Extracted > 0 &&
                (await _stagingService.CountAsync(context.Run.Id, sourceStep)) == 0;
            if (purged || (step.Status != MigrationStepStatus.CompletedWithErrors && step.Processed == 0))
            {
                if (sourceStep == step.StepType)
                    await _stagingService.DeleteStepAsync(context.Run.Id, step.StepType);

                step.Status = MigrationStepStatus.Pending;
                step.Extracted = 0;
                step.ExtractCursor = null;
                step.LastStagingId = 0;
                if (purged)
                {
                    step.Processed = 0;
                    step.Succeeded = 0;
                    step.Updated = 0;
                    step.Skipped = 0;
                    step.Failed = 0;
                }
            }
            else
            {
                var sharedTypes = _migrators
                    .Where(item => item.StepType != step.StepType && item.SourceStepType == sourceStep &&
                        item.RootEntityTypes != null)
                    .SelectMany(item => item.RootEntityTypes!)
                    .Distinct()
                    .ToArray();

                var reset = await _stagingService.ResetFailedAsync(context.Run.Id, sourceStep,
                    migrator?.RootEntityTypes, sharedTypes);
                step.Failed = Math.Max(0, step.Failed - reset);
                step.Processed = Math.Max(0, step.Processed - reset);
                step.LastStagingId = 0;
                step.Status = MigrationStepStatus.Loading;
            }

            step.LastError = null;
            step.FinishedOnUtc = null;
            await _runService.UpdateStepAsync(step);
        }
    }

    protected async Task LogSamplesAsync(MigrationContext context)
    {
        var extracted = await _stagingService.GetSamplesAsync(context.Run.Id, context.Step!.StepType,
            null, OpenCartMigrationDefaults.DryRunSamples * 10);
        foreach (var group in extracted.GroupBy(row => row.EntityType))
        {
            var samples = new System.Text.Json.Nodes.JsonArray();
            foreach (var row in group.Take(OpenCartMigrationDefaults.DryRunSamples))
            {
                try
                {
                    samples.Add(System.Text.Json.Nodes.JsonNode.Parse(row.Json));
                }
                catch (System.Text.Json.JsonException)
                {
                    samples.Add(row.Json);
                }
            }

            var count = await _stagingService.CountAsync(context.Run.Id, context.Step.StepType,
                new[] { group.Key });
            await LogAsync(context, MigrationLogLevel.Info, $"Dry run: {count} {group.Key} row(s), {samples.Count} sample(s):",
                samples.ToJsonString(new() { WriteIndented = true }));
        }
    }

    protected static IList<string> GetMissingTables(MigrationContext context, IEntityMigrator migrator)
    {
        if (context.Schema == null)
            return new List<string>();

        var missing = migrator.RequiredTables
            .Where(table => !context.Schema.HasTable(table))
            .Select(table => context.Schema.Prefix + table)
            .ToList();
        if (migrator.StepType == MigrationStepType.SeoUrls && !context.Schema.HasSeoUrl && !context.Schema.HasUrlAlias)
            missing.Add(context.Schema.Prefix + "seo_url' or '" + context.Schema.Prefix + "url_alias");

        return missing;
    }

    protected async Task RunStepAsync(MigrationContext context, MigrationStep step)
    {
        context.Step = step;
        context.Run.CurrentStepTypeId = step.StepTypeId;
        await SaveRunAsync(context.Run);

        if (step.Status is MigrationStepStatus.Completed or MigrationStepStatus.CompletedWithErrors
            or MigrationStepStatus.Skipped or MigrationStepStatus.Cancelled)
            return;

        var migrator = GetMigrator(step.StepType);
        var missingTables = GetMissingTables(context, migrator);
        if (missingTables.Any())
        {
            step.Status = MigrationStepStatus.Skipped;
            step.Message = $"Skipped: required source table(s) not present in this store: {string.Join(", ", missingTables)}.";
            step.FinishedOnUtc = DateTime.UtcNow;
            await _runService.UpdateStepAsync(step);
            await LogAsync(context, MigrationLogLevel.Warning, $"{step.StepType}: {step.Message}");
            return;
        }

        if (context.IsDryRun && step.StepType == MigrationStepType.Localization)
        {
            step.Status = MigrationStepStatus.Skipped;
            step.Message = "Dry run does not change the target store's languages or currencies.";
            step.FinishedOnUtc = DateTime.UtcNow;
            await _runService.UpdateStepAsync(step);
            return;
        }

        step.StartedOnUtc ??= DateTime.UtcNow;
        step.LastError = null;
        await _runService.UpdateStepAsync(step);

        if (step.Status is MigrationStepStatus.Pending or MigrationStepStatus.Extracting)
            await migrator.ExtractAsync(context);

        if (context.IsDryRun && step.StepType != MigrationStepType.Source)
        {
            await LogSamplesAsync(context);
            step.Status = MigrationStepStatus.Completed;
            step.Message = $"Dry run: extracted {step.Extracted} row(s); nothing was written.";
            step.FinishedOnUtc = DateTime.UtcNow;
            await _runService.UpdateStepAsync(step);
            return;
        }

        if (step.Status is MigrationStepStatus.Extracted or MigrationStepStatus.Loading)
            await migrator.LoadAsync(context);

        await migrator.PostLoadAsync(context);

        if (step.Status is not (MigrationStepStatus.Completed or MigrationStepStatus.CompletedWithErrors
            or MigrationStepStatus.Skipped))
            step.Status = step.Failed > 0 ? MigrationStepStatus.CompletedWithErrors : MigrationStepStatus.Completed;

        step.FinishedOnUtc = DateTime.UtcNow;
        await _runService.UpdateStepAsync(step);

        if (step.StepType != MigrationStepType.Source && step.Status != MigrationStepStatus.Skipped)
        {
            await LogAsync(context, step.Failed > 0 ? MigrationLogLevel.Warning : MigrationLogLevel.Info,
                $"{step.StepType}: {step.Extracted} source row(s), {step.Succeeded} created, {step.Updated} updated, {step.Skipped} skipped, {step.Failed} failed.");
        }
    }

    protected async Task<string> BuildSummaryAsync(MigrationContext context)
    {
        var steps = new System.Text.Json.Nodes.JsonArray();
        foreach (var step in await _runService.GetStepsAsync(context.Run.Id))
            steps.Add(new System.Text.Json.Nodes.JsonObject
            {
                ["type"] = step.StepType.ToString(),
                ["status"] = step.Status.ToString(),
                ["expected"] = step.Expected,
                ["extracted"] = step.Extracted,
                ["processed"] = step.Processed,
                ["succeeded"] = step.Succeeded,
                ["updated"] = step.Updated,
                ["skipped"] = step.Skipped,
                ["failed"] = step.Failed,
                ["message"] = step.Message,
                ["lastError"] = step.LastError
            });

        var errors = new System.Text.Json.Nodes.JsonArray();
        foreach (var (message, count) in await _logService.GetTopErrorsAsync(context.Run.Id, 10))
            errors.Add(new System.Text.Json.Nodes.JsonObject { ["message"] = message, ["count"] = count });

        var summary = new System.Text.Json.Nodes.JsonObject
        {
            ["runId"] = context.Run.Id,
            ["sourceName"] = context.Run.SourceName,
            ["sourceFamily"] = context.Schema?.Family.ToString(),
            ["mode"] = context.Run.Mode.ToString(),
            ["status"] = context.Run.Status.ToString(),
            ["startedOnUtc"] = context.Run.StartedOnUtc,
            ["finishedOnUtc"] = context.Run.FinishedOnUtc,
            ["steps"] = steps,
            ["topErrors"] = errors
        };

        if (context.Bag.TryGetValue("TestedAtUtc", out var tested) && tested is DateTime testedAtUtc)
            summary["lastTestsAtUtc"] = testedAtUtc;

        if (context.Bag.TryGetValue("TestVerified", out var verified) && verified is int testVerified)
            summary["testsVerified"] = testVerified;

        return summary.ToJsonString(new() { WriteIndented = true });
    }

    #endregion

    #region Methods

    public virtual async Task RunAsync(int runId, CancellationToken cancellationToken)
    {
        var run = await _runService.GetRunByIdAsync(runId);
        if (run == null || run.Status is MigrationRunStatus.Completed or MigrationRunStatus.Cancelled)
            return;

        var settings = await _settingsService.LoadAsync(run.StoreId);
        var context = new MigrationContext
        {
            Run = run,
            Settings = MigrationSettingsService.FromOptionsJson(run.OptionsJson, settings),
            CancellationToken = cancellationToken
        };

        var resumed = run.StartedOnUtc != null;
        run.Status = MigrationRunStatus.Running;
        run.StartedOnUtc ??= DateTime.UtcNow;
        run.FinishedOnUtc = null;
        run.LastError = null;
        run.MachineName = Environment.MachineName;
        run.PauseRequested = false;
        await _runService.UpdateRunStateAsync(run);
        await _runService.SetRequestsAsync(run.Id, null, false);

        try
        {
            if (run.Mode == MigrationRunMode.Undo)
            {
                await LogAsync(context, MigrationLogLevel.Info,
                    resumed ? "Resuming undo run." : "Automated Undo of the previous real import started.");
                run.Status = await _undoService.UndoAsync(context)
                    ? MigrationRunStatus.Completed
                    : MigrationRunStatus.CompletedWithErrors;
                await _redirectService.ClearCacheAsync();
                return;
            }

            if (run.Mode == MigrationRunMode.Clear)
            {
                await LogAsync(context, MigrationLogLevel.Info,
                    resumed ? "Resuming permanent clear run." : "Permanent Clear run started.");
                run.Status = await _clearService.ClearAsync(context)
                    ? MigrationRunStatus.Completed
                    : MigrationRunStatus.CompletedWithErrors;
                return;
            }

            await LogAsync(context, MigrationLogLevel.Info, resumed
                ? "Resuming migration run."
                : $"{run.Mode} run started from {run.SourceName}.");

            await PrepareContextAsync(context);

            if (resumed)
                await PrepareResumeAsync(context);

            var order = GetStepOrder(run);

            foreach (var type in order)
            {
                context.Steps[type] = await _runService.GetOrCreateStepAsync(run.Id, type);
            }

            context.Steps[MigrationStepType.Source].Status = MigrationStepStatus.Pending;

            var failedOptionalSteps = false;
            foreach (var stepType in order)
            {
                var step = context.Steps[stepType];
                try
                {
                    await RunStepAsync(context, step);
                }
                catch (MigrationStepSkippedException exception)
                {
                    step.Status = MigrationStepStatus.Skipped;
                    step.Message = exception.Message;
                    step.FinishedOnUtc = DateTime.UtcNow;
                    await _runService.UpdateStepAsync(step);
                    await LogAsync(context, MigrationLogLevel.Warning, $"{stepType}: {exception.Message}");
                }
                catch (Exception exception) when (exception is not OperationCanceledException and not MigrationPausedException)
                {
                    step.Status = MigrationStepStatus.Failed;
                    step.LastError = exception.Message;
                    step.Message = null;
                    await _runService.UpdateStepAsync(step);
                    var sql = exception is OpenCartSourceException sourceError && !string.IsNullOrEmpty(sourceError.Sql)
                        ? Environment.NewLine + Environment.NewLine + "SQL: " + sourceError.Sql
                        : string.Empty;
                    await LogAsync(context, MigrationLogLevel.Error, $"{stepType} failed: {exception.Message}",
                        exception + sql);

                    if (_criticalSteps.Contains(stepType))
                        throw;

                    failedOptionalSteps = true;
                }

                //the expected source row count is known once the volume scan has run
                if (stepType == MigrationStepType.Source)
                    foreach (var other in context.Steps.Values.Where(item => item.StepType != MigrationStepType.Source))
                    {
                        other.Expected = await GetMigrator(other.StepType).CountAsync(context);
                        await _runService.UpdateStepAsync(other);
                    }
            }

            var finalSteps = await _runService.GetStepsAsync(run.Id);
            run.Status = !failedOptionalSteps && !finalSteps.Any(step => step.Status
                is MigrationStepStatus.CompletedWithErrors or MigrationStepStatus.Failed)
                ? MigrationRunStatus.Completed
                : MigrationRunStatus.CompletedWithErrors;

            await _redirectService.ClearCacheAsync();
        }
        catch (MigrationPausedException)
        {
            run.Status = MigrationRunStatus.Paused;
            await LogAsync(context, MigrationLogLevel.Info, "Run paused.");
        }
        catch (OperationCanceledException exception)
        {
            if ((await _runService.GetRequestsAsync(run.Id)).CancelRequested)
            {
                //only a clean stop is final; a shutdown leaves the run resumable
                run.Status = MigrationRunStatus.Cancelled;
                if (context.Step != null && context.Step.Status is not
                    (MigrationStepStatus.Completed or MigrationStepStatus.CompletedWithErrors or MigrationStepStatus.Skipped))
                {
                    context.Step.Status = MigrationStepStatus.Cancelled;
                    await _runService.UpdateStepAsync(context.Step);
                }

                await LogAsync(context, MigrationLogLevel.Warning, "Run cancelled.");
            }
            else
            {
                run.Status = MigrationRunStatus.Interrupted;
                run.LastError = "The run was stopped because the application is shutting down. Pick it up with Continue Run.";
                await LogAsync(context, MigrationLogLevel.Warning, run.LastError);
            }
        }
        catch (Exception exception)
        {
            run.Status = MigrationRunStatus.Failed;
            run.LastError = exception.Message;
            if (context.Step == null)
                await LogAsync(context, MigrationLogLevel.Error, $"Run failed: {exception.Message}", exception.ToString());
        }
        finally
        {
            if (context.Db != null)
                try { await context.Db.DisposeAsync(); }
                catch { }

            if (run.Status is not (MigrationRunStatus.Paused or MigrationRunStatus.Interrupted))
                run.FinishedOnUtc = DateTime.UtcNow;

            if (run.Status != MigrationRunStatus.Running)
            {
                var finalRequests = await _runService.GetRequestsAsync(run.Id);
                run.CancelRequested = finalRequests.CancelRequested;
                run.PauseRequested = false;
                try
                {
                    run.SummaryJson = await BuildSummaryAsync(context);
                }
                catch (Exception summaryError)
                {
                    run.SummaryJson = System.Text.Json.JsonSerializer.Serialize(new { error = summaryError.Message });
                }
                await _runService.SetRequestsAsync(run.Id, null, false);
            }

            await _runService.UpdateRunStateAsync(run);
        }
    }

    #endregion
}

using System.Text;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Microsoft.AspNetCore.Mvc;
using MySqlConnector;
using Nop.Core;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers;

public class OpenCartMigrationRunController : BaseAdminController
{
    #region Fields

    protected readonly MigrationJobRunner _jobRunner;
    protected readonly MigrationLogService _logService;
    protected readonly MigrationRunService _runService;
    protected readonly MigrationSettingsService _settingsService;
    protected readonly MigrationStagingService _stagingService;

    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IStoreContext _storeContext;
    protected readonly Nop.Services.Stores.IStoreService _storeService;

    protected readonly IWorkContext _workContext;

    #endregion

    #region Ctor

    public OpenCartMigrationRunController(IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStoreContext storeContext,
        Nop.Services.Stores.IStoreService storeService,
        IWorkContext workContext,
        MigrationJobRunner jobRunner,
        MigrationLogService logService,
        MigrationRunService runService,
        MigrationSettingsService settingsService,
        MigrationStagingService stagingService)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeContext = storeContext;
        _storeService = storeService;
        _workContext = workContext;
        _jobRunner = jobRunner;
        _logService = logService;
        _runService = runService;
        _settingsService = settingsService;
        _stagingService = stagingService;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Get a localized resource by its plugin-resource key suffix
    /// </summary>
    protected async Task<string> ResourceAsync(string name)
        => await _localizationService.GetResourceAsync(OpenCartMigrationDefaults.ResourcePrefix + name);

    /// <summary>
    /// Get the message about the missing settings for the given settings
    /// </summary>
    protected async Task<string> NotConfiguredMessageAsync(OpenCartMigrationSettings settings)
        => await _settingsService.GetNotConfiguredMessageAsync(settings);

    /// <summary>
    /// True when the order numbers will come out empty: formatted mode with an unset prefix
    /// </summary>
    protected static bool HasEmptyOrderNumberPrefix(OpenCartMigrationSettings settings)
        => settings.OrderNumberMode == OrderNumberMode.PrefixedTimestamp
            && string.IsNullOrWhiteSpace(settings.OrderNumberPrefix);

    /// <summary>
    /// Get the host from a URL: accepts a bare host name without a scheme too
    /// </summary>
    protected static string? GetHost(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return null;

        var value = url.Trim();

        if (!value.Contains("://"))
            value = $"http://{value}";

        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
            return null;

        return uri.Host;
    }

    /// <summary>
    /// Get the source name: "store name (host)" when known, the host alone otherwise
    /// </summary>
    /// <param name="connection">Connection info; null when the source is not reachable</param>
    /// <param name="settings">Migration settings</param>
    /// <returns>Source name</returns>
    protected static string BuildSourceName(ConnectionInfoModel? connection, OpenCartMigrationSettings settings)
    {
        var storeName = connection?.Success == true ? connection.StoreName?.Trim() : null;
        var host = connection?.Success == true ? GetHost(connection.StoreUrl) : null;

        host ??= GetHost(settings.StoreUrl);

        if (string.IsNullOrEmpty(storeName) && string.IsNullOrEmpty(host))
            return settings.Transport != SourceTransport.Bridge
                ? $"{settings.DbHost?.Trim()}/{settings.DbName?.Trim()}".Trim('/')
                : GetHost(settings.BridgeUrl) ?? string.Empty;

        if (string.IsNullOrEmpty(storeName))
            return host!;

        return string.IsNullOrEmpty(host) ? storeName : $"{storeName} ({host})";
    }

    /// <summary>
    /// Get the source name for the settings: from a live probe when needed, from the status otherwise
    /// </summary>
    protected async Task<string> GetSourceNameAsync(OpenCartMigrationSettings settings, int storeId, bool checkConnection)
    {
        ConnectionInfoModel? connection = null;

        if (checkConnection && MigrationSettingsService.HasCredentials(settings))
            try
            {
                connection = await _settingsService.GetCachedConnectionAsync(settings, storeId, HttpContext.RequestAborted);
            }
            catch (Exception)
            {
                connection = null;
            }

        if (connection?.Success != true)
            connection = await _settingsService.GetLastConnectionAsync(storeId);

        return BuildSourceName(connection, settings);
    }

    /// <summary>
    /// Get the missing required tables for the step type (for the warning about an incomplete version)
    /// </summary>
    protected static IList<string> GetMissingTables(MigrationStepType stepType, ISet<string> tables, string prefix)
    {
        if (stepType == MigrationStepType.SeoUrls)
            return tables.Contains("seo_url") || tables.Contains("seo_url") is false && tables.Contains("url_alias")
                ? new List<string>()
                : new List<string> { $"{prefix}seo_url / {prefix}url_alias" };

        return MigrationSteps.GetRequiredTables(stepType).Where(table => !tables.Contains(table)).Select(table => prefix + table).ToList();
    }

    /// <summary>
    /// Resolve the schema family name for the run - the summary first, the live connection second
    /// </summary>
    protected async Task<string> GetSchemaFamilyAsync(MigrationRun run)
    {
        if (run.Mode is MigrationRunMode.Undo or MigrationRunMode.Clear)
            return string.Empty;

        if (!string.IsNullOrEmpty(run.SummaryJson))
            try
            {
                if (Enum.TryParse<SchemaFamily>(OpenCartJson.Str(OpenCartJson.Parse(run.SummaryJson), "sourceFamily"), out var family) &&
                    family != SchemaFamily.Auto)
                    return await _localizationService.GetLocalizedEnumAsync(family);
            }
            catch (System.Text.Json.JsonException)
            {
                // No usable summary - fall through to the live connection
            }

        if (MigrationRunService.IsFinal(run))
            return string.Empty;

        var connection = await _settingsService.GetLastConnectionAsync(run.StoreId);

        return connection?.Success == true && connection.SchemaFamily != SchemaFamily.Auto
            ? connection.SchemaFamilyName
            : string.Empty;
    }

    /// <summary>
    /// Apply the submitted created-from/created-to dates to the settings when they differ from the stored ones
    /// </summary>
    protected async Task ApplyOrderDatesAsync(OpenCartMigrationSettings settings, StartRunModel model)
    {
        var timeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();

        // The date is stored in UTC, so the stored date is changed only when its user day
        // differs from the submitted one
        if (model.OrdersFromDate.HasValue && !await IsSameDayAsync(settings.OrdersFromDateUtc, model.OrdersFromDate.Value))
            settings.OrdersFromDateUtc = _dateTimeHelper.ConvertToUtcTime(model.OrdersFromDate.Value, timeZone);

        if (model.OrdersToDate.HasValue && !await IsSameDayAsync(settings.OrdersToDateUtc, model.OrdersToDate.Value))
            settings.OrdersToDateUtc = _dateTimeHelper.ConvertToUtcTime(model.OrdersToDate.Value.Date.AddDays(1).AddSeconds(-1), timeZone);
    }

    /// <summary>
    /// True when the stored UTC date lies on the given user day
    /// </summary>
    protected async Task<bool> IsSameDayAsync(DateTime? utc, DateTime posted)
        => utc.HasValue && (await _dateTimeHelper.ConvertToUserTimeAsync(utc.Value, DateTimeKind.Utc)).Date == posted.Date;

    /// <summary>
    /// Result for the ajax actions
    /// </summary>
    protected IActionResult JsonResult(bool success, string message, int runId = 0)
        => Json(new { success, message, runId });

    /// <summary>
    /// Format a date for the grid
    /// </summary>
    protected async Task<string> FormatDateAsync(DateTime? utc)
        => utc.HasValue ? (await _dateTimeHelper.ConvertToUserTimeAsync(utc.Value, DateTimeKind.Utc)).ToString("G", System.Globalization.CultureInfo.CurrentCulture) : string.Empty;

    /// <summary>
    /// Get the active and the edited store id
    /// </summary>
    protected async Task<(int ActiveStoreScopeConfiguration, int TargetStoreId)> GetStoresAsync()
    {
        var activeStoreScopeConfiguration = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        return (activeStoreScopeConfiguration, await _settingsService.GetTargetStoreIdAsync(activeStoreScopeConfiguration));
    }

    /// <summary>
    /// Prepare the progress model of a run
    /// </summary>
    protected async Task<RunProgressModel> PrepareProgressModelAsync(MigrationRun run)
    {
        var staleAfter = await GetStaleAfterAsync();
        var isStale = run.Status == MigrationRunStatus.Running && MigrationRunService.IsStale(run, staleAfter) &&
            !await _jobRunner.IsExecutingAsync(run, staleAfter);
        var isFinal = MigrationRunService.IsFinal(run);
        var store = await _storeService.GetStoreByIdAsync(run.StoreId);

        var model = new RunProgressModel
        {
            Id = run.Id,
            StatusId = run.StatusId,
            Status = await _localizationService.GetLocalizedEnumAsync(isStale ? MigrationRunStatus.Interrupted : run.Status),
            ModeId = run.ModeId,
            Mode = await _localizationService.GetLocalizedEnumAsync(run.Mode),
            SourceName = run.SourceName,
            SchemaFamily = await GetSchemaFamilyAsync(run),
            StoreName = store?.Name,
            CurrentStep = run.CurrentStepTypeId > 0 ? await _localizationService.GetLocalizedEnumAsync((MigrationStepType)run.CurrentStepTypeId) : string.Empty,
            CreatedOn = await FormatDateAsync(run.CreatedOnUtc),
            StartedOn = await FormatDateAsync(run.StartedOnUtc),
            FinishedOn = await FormatDateAsync(run.FinishedOnUtc),
            LastError = run.LastError,
            IsStale = isStale,
            IsFinal = isFinal,
            PauseRequested = run.PauseRequested,
            CancelRequested = run.CancelRequested,
            CanPause = run.Status == MigrationRunStatus.Running && !isStale && !run.PauseRequested,
            CanResume = isStale || (run.Status is MigrationRunStatus.Created or MigrationRunStatus.Paused or MigrationRunStatus.CompletedWithErrors or MigrationRunStatus.Failed or MigrationRunStatus.Interrupted),
            CanCancel = !isFinal && !run.CancelRequested,
            CanUndo = run.Mode == MigrationRunMode.Import &&
                (isFinal || run.Status is MigrationRunStatus.Paused or MigrationRunStatus.Interrupted),
            CanDelete = isFinal || isStale ||
                run.Status is MigrationRunStatus.Created or MigrationRunStatus.Interrupted,
            SummaryJson = run.SummaryJson,
            StagingRows = await _stagingService.CountAsync(run.Id)
        };

        // Elapsed time: up to the finish, the last heartbeat of a stopped run, or now
        if (run.StartedOnUtc.HasValue)
        {
            var endUtc = run.FinishedOnUtc
                ?? (run.Status != MigrationRunStatus.Running ? run.HeartbeatUtc ?? run.UpdatedOnUtc : DateTime.UtcNow);
            var elapsed = endUtc - run.StartedOnUtc.Value;

            model.Elapsed = elapsed.TotalDays >= 1 ? elapsed.ToString(@"d\.hh\:mm\:ss") : elapsed.ToString(@"hh\:mm\:ss");
        }

        // Steps, with the progress percent
        foreach (var step in await _runService.GetStepsAsync(run.Id))
        {
            var percent = step.Status is MigrationStepStatus.Completed or MigrationStepStatus.CompletedWithErrors
                ? 100
                : step.Extracted > 0 ? (int)Math.Min(100L, step.Processed * 100L / step.Extracted) : 0;

            model.Steps.Add(new StepProgressModel
            {
                StepTypeId = step.StepTypeId,
                Name = await _localizationService.GetLocalizedEnumAsync(step.StepType),
                StatusId = step.StatusId,
                Status = await _localizationService.GetLocalizedEnumAsync(step.Status),
                Expected = step.Expected,
                Extracted = step.Extracted,
                Processed = step.Processed,
                Succeeded = step.Succeeded,
                Updated = step.Updated,
                Skipped = step.Skipped,
                Failed = step.Failed,
                Percent = percent,
                Message = step.Message,
                LastError = step.LastError
            });
        }

        // The tail of the log
        foreach (var logItem in await _logService.GetLastAsync(run.Id, 10))
            model.LastLogs.Add(new LogLineModel
            {
                Id = logItem.Id,
                CreatedOn = await FormatDateAsync(logItem.CreatedOnUtc),
                LevelId = logItem.LogLevelId,
                Level = await _localizationService.GetLocalizedEnumAsync(logItem.LogLevel),
                Message = logItem.Message
            });

        // The grouped issues appear after finishing
        if (isFinal)
            foreach (var (message, count) in await _logService.GetTopErrorsAsync(run.Id, 10))
                model.TopErrors.Add(new TopErrorModel { Message = message, Count = count });

        return model;
    }

    /// <summary>
    /// Get the heartbeat cut-off from the settings
    /// </summary>
    protected async Task<TimeSpan> GetStaleAfterAsync()
        => TimeSpan.FromMinutes(Math.Clamp((await _settingsService.LoadAsync()).StaleAfterMinutes, 1, 60));

    /// <summary>
    /// Prepare a run for resuming: clear the requests and reset a running or failed status to interrupted
    /// </summary>
    protected async Task PrepareResumeAsync(MigrationRun run)
    {
        run.CancelRequested = false;
        run.PauseRequested = false;
        run.LastError = null;
        run.FinishedOnUtc = null;

        if (run.Status is MigrationRunStatus.Running or MigrationRunStatus.CompletedWithErrors or MigrationRunStatus.Failed)
            run.Status = MigrationRunStatus.Interrupted;

        await _runService.UpdateRunAsync(run);
    }

    /// <summary>
    /// Create a run and start the background job - when the start fails, the just created
    /// run is deleted and null is returned
    /// </summary>
    protected async Task<MigrationRun?> CreateAndStartAsync(int storeId, MigrationRunMode mode,
        IEnumerable<MigrationStepType> steps, string? optionsJson)
    {
        var settings = await _settingsService.LoadAsync(storeId);
        var customer = await _workContext.GetCurrentCustomerAsync();

        // A live probe only for the runs that read the source
        var checkConnection = mode is MigrationRunMode.Preview or MigrationRunMode.Import;
        var sourceName = await GetSourceNameAsync(settings, storeId, checkConnection);

        var run = await _runService.CreateRunAsync(storeId, sourceName, mode, steps, optionsJson, customer.Id);

        if (await _jobRunner.TryStartAsync(run.Id))
            return run;

        await _runService.DeleteRunAsync(run);

        return null;
    }

    /// <summary>
    /// Get the undo options: the saved connection settings with the run id and the undo mode attached
    /// </summary>
    protected async Task<string> GetUndoOptionsJsonAsync(int storeId, int runId, bool hardDelete)
    {
        var json = await _settingsService.LoadAsync(storeId);
        var node = JsonNode.Parse(MigrationSettingsService.ToOptionsJson(json)) as JsonObject ?? new JsonObject();

        node["UndoRunId"] = runId;
        node["HardDelete"] = hardDelete;

        return node.ToJsonString();
    }

    #endregion

    #region Main

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Index()
    {
        var (activeStoreScopeConfiguration, targetStoreId) = await GetStoresAsync();
        var stores = await _storeService.GetAllStoresAsync();
        var settings = await _settingsService.LoadAsync(targetStoreId);

        var model = new DashboardModel
        {
            ActiveStoreScopeConfiguration = activeStoreScopeConfiguration,
            TargetStoreId = targetStoreId,
            TargetStoreName = stores.FirstOrDefault(store => store.Id == targetStoreId)?.Name,
            ChooseStoreWarning = activeStoreScopeConfiguration == 0 && stores.Count > 1,
            Enabled = settings.Enabled,
            IsConfigured = MigrationSettingsService.HasCredentials(settings),
            OrdersFromDate = settings.OrdersFromDateUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(settings.OrdersFromDateUtc.Value, DateTimeKind.Utc)
                : null,
            OrdersToDate = settings.OrdersToDateUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(settings.OrdersToDateUtc.Value, DateTimeKind.Utc)
                : null
        };
        model.RunSearch.StoreId = targetStoreId;
        model.RunSearch.SetGridPageSize();

        if (model.IsConfigured)
        {
            // Connection status - the one cached for the store
            try
            {
                model.Connection = await _settingsService.GetCachedConnectionAsync(settings, targetStoreId,
                    HttpContext.RequestAborted);

                if (!model.Connection.Success)
                    model.ConnectionError = model.Connection.Error;
            }
            catch (Exception ex)
            {
                model.ConnectionError = ex.Message;
            }
        }

        model.SourceName = BuildSourceName(model.Connection, settings);

        var tables = model.Connection?.Success == true
            ? new HashSet<string>(model.Connection.Tables, StringComparer.OrdinalIgnoreCase)
            : null;

        var tablePrefix = model.Connection?.Prefix ?? settings.TablePrefix ?? string.Empty;

        foreach (var stepType in MigrationSteps.GetSelectableSteps())
        {
            var missing = tables != null
                ? GetMissingTables(stepType, tables, tablePrefix)
                : new List<string>();

            var count = model.Connection?.Counts
                .FirstOrDefault(item => item.StepTypeId == (int)stepType);

            model.Steps.Add(new StepSelectionModel
            {
                StepTypeId = (int)stepType,
                Name = await _localizationService.GetLocalizedEnumAsync(stepType),
                Description = await _localizationService.GetResourceAsync($"Plugin.Misc.OpenCartMigration.Steps.{stepType}"),
                Selected = MigrationSteps.IsSelectedBySettings(settings, stepType) && missing.Count == 0,
                Expected = count?.Count,
                AtLeast = count?.AtLeast ?? false,
                Disabled = missing.Count > 0,
                DisabledReason = missing.Count > 0
                    ? string.Format(await ResourceAsync("Field.DisabledMissingTables.Note"), string.Join(", ", missing))
                    : null
            });
        }

        // The latest run
        var latestRun = await _runService.GetLatestRunAsync(targetStoreId);
        model.LatestRunId = latestRun?.Id ?? 0;

        // A run of another store is executing
        model.OtherRunExecuting = await _jobRunner.IsRunningAsync() &&
            (await _runService.GetRunsByStatusAsync(MigrationRunStatus.Running)).Any(run => run.StoreId != targetStoreId);

        if (settings.Enabled is false)
            _notificationService.WarningNotification(await ResourceAsync("Notification.Disabled"));

        return View($"{OpenCartMigrationDefaults.AreaAdminViewsPath}OpenCartMigrationRun/Index.cshtml", model);
    }

    /// <summary>
    /// Readme: the plugin descriptor and the run's steps with the descriptions the dashboard shows
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Readme([FromServices] IPluginService pluginService)
    {
        var model = new ReadmeModel
        {
            Descriptor = await pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(OpenCartMigrationDefaults.SystemName)
        };

        foreach (var stepType in MigrationSteps.GetSelectableSteps())
            model.Steps.Add(new StepSelectionModel
            {
                Name = await _localizationService.GetLocalizedEnumAsync(stepType),
                Description = await _localizationService.GetResourceAsync($"Plugin.Misc.OpenCartMigration.Steps.{stepType}")
            });

        return View($"{OpenCartMigrationDefaults.AreaAdminViewsPath}OpenCartMigrationRun/Readme.cshtml", model);
    }

    /// <summary>
    /// Other: links to the plugin pages that the admin menu leaves out
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public IActionResult Other()
    {
        return View($"{OpenCartMigrationDefaults.AreaAdminViewsPath}OpenCartMigrationRun/Other.cshtml");
    }

    /// <summary>
    /// Preview: the number of source rows per step type
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Preview(StartRunModel model)
    {
        var (_, targetStoreId) = await GetStoresAsync();
        var settings = await _settingsService.LoadAsync(targetStoreId);

        if (!MigrationSettingsService.HasCredentials(settings))
            return JsonResult(false, await NotConfiguredMessageAsync(settings));

        await ApplyOrderDatesAsync(settings, model);

        try
        {
            var counts = await _settingsService.GetCountsAsync(settings, HttpContext.RequestAborted);

            var data = counts
                .Where(count => count.StepTypeId > 0)
                .Select(count => new { stepTypeId = count.StepTypeId, count = count.Count, atLeast = count.AtLeast, error = count.Error });

            var warning = HasEmptyOrderNumberPrefix(settings)
                ? await ResourceAsync("Message.EmptyOrderNumberPrefix")
                : null;

            return Json(new { success = true, counts = data, warning });
        }
        catch (Exception ex)
        {
            return JsonResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Start the run
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Start(StartRunModel model)
    {
        var (activeStoreScopeConfiguration, targetStoreId) = await GetStoresAsync();

        if (activeStoreScopeConfiguration == 0 && (await _storeService.GetAllStoresAsync()).Count > 1)
            return JsonResult(false, await ResourceAsync("Message.ChooseStore"));

        var settings = await _settingsService.LoadAsync(targetStoreId);

        if (settings.Enabled is false)
            return JsonResult(false, await ResourceAsync("Message.Disabled"));

        if (!MigrationSettingsService.HasCredentials(settings))
            return JsonResult(false, await NotConfiguredMessageAsync(settings));

        var selectable = MigrationSteps.GetSelectableSteps();
        var steps = (model.Steps ?? new List<int>())
            .Select(id => (MigrationStepType)id).Where(selectable.Contains).Distinct().ToList();

        if (steps.Any() is false)
            return JsonResult(false, await ResourceAsync("Message.NoStepSelected"));

        if (await _jobRunner.IsRunningAsync())
            return JsonResult(false, await ResourceAsync("Message.AlreadyRunning"));

        await ApplyOrderDatesAsync(settings, model);

        var run = await CreateAndStartAsync(targetStoreId, model.DryRun ? MigrationRunMode.Preview : MigrationRunMode.Import,
            steps, MigrationSettingsService.ToOptionsJson(settings));

        if (run is null)
            return JsonResult(false, await ResourceAsync("Message.AlreadyRunning"));

        var message = string.Format(await ResourceAsync("Notification.RunStarted"), run.Id);

        if (steps.Contains(MigrationStepType.Orders) && HasEmptyOrderNumberPrefix(settings))
            message += " " + await ResourceAsync("Message.EmptyOrderNumberPrefix");

        return JsonResult(true, message, run.Id);
    }

    /// <summary>
    /// Status of a run - the ajax polling of the details view
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Status(int id)
    {
        var run = await _runService.GetRunByIdAsync(id);

        return run is null ? Json(new { notFound = true }) : Json(await PrepareProgressModelAsync(run));
    }

    /// <summary>
    /// Pause a running run
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Pause(int id)
    {
        var run = await _runService.GetRunByIdAsync(id);

        if (run is null || run.Status != MigrationRunStatus.Running)
            return JsonResult(false, await ResourceAsync("Message.CannotPause"));

        await _runService.SetRequestsAsync(run.Id, pause: true);

        return JsonResult(true, await ResourceAsync("Message.PauseRequested"), run.Id);
    }

    /// <summary>
    /// Resume a run - the same run continues
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Resume(int id)
    {
        var run = await _runService.GetRunByIdAsync(id);

        if (run is null || run.Status is MigrationRunStatus.Completed or MigrationRunStatus.Cancelled)
            return JsonResult(false, await ResourceAsync("Message.CannotResume"));

        if (await _jobRunner.IsRunningAsync())
            return JsonResult(false, await ResourceAsync("Message.AlreadyRunning"));

        // Keep the old state to restore it when the start fails
        var oldStatus = run.Status;
        var oldError = run.LastError;
        var oldFinished = run.FinishedOnUtc;

        await PrepareResumeAsync(run);

        var started = await _jobRunner.TryStartAsync(run.Id);

        if (!started)
        {
            run.Status = oldStatus;
            run.LastError = oldError;
            run.FinishedOnUtc = oldFinished;
            await _runService.UpdateRunStateAsync(run);
        }

        return started
            ? JsonResult(true, string.Format(await ResourceAsync("Notification.RunResumed"), run.Id), run.Id)
            : JsonResult(false, await ResourceAsync("Message.AlreadyRunning"), run.Id);
    }

    /// <summary>
    /// Cancel a run - an executing one is signalled, a stopped one is marked cancelled
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Cancel(int id)
    {
        var run = await _runService.GetRunByIdAsync(id);

        if (run is null || MigrationRunService.IsFinal(run))
            return JsonResult(false, await ResourceAsync("Message.CannotCancel"));

        var staleAfter = await GetStaleAfterAsync();

        if (await _jobRunner.IsExecutingAsync(run, staleAfter))
        {
            await _runService.SetRequestsAsync(run.Id, cancel: true);
            await _jobRunner.CancelAsync(run, staleAfter);
        }
        else
        {
            await _runService.MarkCancelledAsync(run.Id);
        }

        return JsonResult(true, await ResourceAsync("Notification.RunCancelled"), run.Id);
    }

    /// <summary>
    /// Runs grid on the dashboard
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunList(RunSearchModel searchModel)
    {
        var runs = await _runService.SearchRunsAsync(
            storeId: searchModel.StoreId > 0 ? searchModel.StoreId : null,
            pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        // The store names, requested once for the grid
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);

        var model = await new RunListModel().PrepareToGridAsync(searchModel, runs, () => runs.SelectAwait(async run => new RunModel
        {
            Id = run.Id,
            StoreName = stores.GetValueOrDefault(run.StoreId),
            ModeId = run.ModeId,
            Mode = await _localizationService.GetLocalizedEnumAsync(run.Mode),
            StatusId = run.StatusId,
            Status = await _localizationService.GetLocalizedEnumAsync(run.Status),
            SourceName = run.SourceName,
            StepsSummary = string.Join(", ",
                await (await _runService.GetStepsAsync(run.Id)).Where(step => step.StepType != MigrationStepType.Source)
                    .SelectAwait(async step => string.Format("{0}: {1}/{2}",
                            await _localizationService.GetLocalizedEnumAsync(step.StepType), step.Succeeded + step.Updated, step.Extracted)
                        + (step.Failed > 0 ? $" ({step.Failed:N0} failed)" : string.Empty))
                    .ToListAsync()),
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(run.CreatedOnUtc, DateTimeKind.Utc),
            StartedOn = run.StartedOnUtc is not null ? await _dateTimeHelper.ConvertToUserTimeAsync(run.StartedOnUtc.Value, DateTimeKind.Utc) : null,
            FinishedOn = run.FinishedOnUtc is not null ? await _dateTimeHelper.ConvertToUserTimeAsync(run.FinishedOnUtc.Value, DateTimeKind.Utc) : null,
            MachineName = run.MachineName,
            CanUndo = run.Mode == MigrationRunMode.Import && MigrationRunService.IsFinal(run),
            CanDelete = MigrationRunService.IsFinal(run)
        }));

        return Json(model);
    }

    #endregion

    #region Details

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> View(int id)
    {
        var run = await _runService.GetRunByIdAsync(id);

        if (run is null)
            return RedirectToAction("Index");

        var model = await PrepareProgressModelAsync(run);

        return View($"{OpenCartMigrationDefaults.AreaAdminViewsPath}OpenCartMigrationRun/View.cshtml", model);
    }

    /// <summary>
    /// Undo the import result
    /// </summary>
    /// <param name="id">Run id</param>
    /// <param name="hardDelete">True to delete the nop rows instead of binning them</param>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Undo(int id, bool hardDelete = false)
    {
        var run = await _runService.GetRunByIdAsync(id);

        // A running run is refused regardless of the heartbeat
        if (run is null || run.Mode != MigrationRunMode.Import || run.Status == MigrationRunStatus.Running)
            return JsonResult(false, await ResourceAsync("Message.CannotUndo"));

        if (await _jobRunner.IsRunningAsync())
            return JsonResult(false, await ResourceAsync("Message.AlreadyRunning"));

        var storeId = run.StoreId;
        var steps = new[] { MigrationStepType.Undo };
        var optionsJson = await GetUndoOptionsJsonAsync(run.StoreId, run.Id, hardDelete);

        var undoRun = await CreateAndStartAsync(storeId, MigrationRunMode.Undo, steps, optionsJson);

        return undoRun is not null
            ? JsonResult(true, string.Format(await ResourceAsync("Message.UndoStarted"), run.Id, undoRun.Id), undoRun.Id)
            : JsonResult(false, await ResourceAsync("Message.AlreadyRunning"));
    }

    /// <summary>
    /// Undo every import result of the store
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> UndoAll(bool hardDelete = false)
    {
        var (activeStoreScopeConfiguration, targetStoreId) = await GetStoresAsync();

        if (activeStoreScopeConfiguration == 0 && (await _storeService.GetAllStoresAsync()).Count > 1)
            return JsonResult(false, await ResourceAsync("Message.ChooseStoreUndo"));

        if (await _jobRunner.IsRunningAsync())
            return JsonResult(false, await ResourceAsync("Message.AlreadyRunning"));

        var storeId = targetStoreId;
        var steps = new[] { MigrationStepType.Undo };
        var optionsJson = await GetUndoOptionsJsonAsync(targetStoreId, 0, hardDelete);

        var run = await CreateAndStartAsync(storeId, MigrationRunMode.Undo, steps, optionsJson);

        return run is not null
            ? JsonResult(true, string.Format(await ResourceAsync("Message.UndoAllStarted"), run.Id), run.Id)
            : JsonResult(false, await ResourceAsync("Message.AlreadyRunning"));
    }

    /// <summary>
    /// Start a run that clears the store
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ClearStore()
    {
        var (activeStoreScopeConfiguration, targetStoreId) = await GetStoresAsync();

        if (activeStoreScopeConfiguration == 0 && (await _storeService.GetAllStoresAsync()).Count > 1)
        {
            _notificationService.ErrorNotification(await ResourceAsync("Message.ChooseStoreClear"));

            return RedirectToAction("Index", nameof(Nop.Web.Areas.Admin.Controllers.SettingController).Replace("Controller", string.Empty), new { area = "Admin" });
        }

        if (await _jobRunner.IsRunningAsync())
        {
            _notificationService.ErrorNotification(await ResourceAsync("Message.AlreadyRunningClear"));

            return RedirectToAction("Index", nameof(Nop.Web.Areas.Admin.Controllers.SettingController).Replace("Controller", string.Empty), new { area = "Admin" });
        }

        var storeId = targetStoreId;
        var steps = new[] { MigrationStepType.Clear };

        var settings = await _settingsService.LoadAsync(targetStoreId);
        var optionsJson = MigrationSettingsService.ToOptionsJson(settings);

        var run = await CreateAndStartAsync(storeId, MigrationRunMode.Clear, steps, optionsJson);

        if (run is null)
        {
            _notificationService.ErrorNotification(await ResourceAsync("Message.AlreadyRunningClear"));

            return RedirectToAction("Index", nameof(Nop.Web.Areas.Admin.Controllers.SettingController).Replace("Controller", string.Empty), new { area = "Admin" });
        }

        _notificationService.SuccessNotification(string.Format(await ResourceAsync("Message.ClearStarted"), run.Id));

        return RedirectToAction("View", new { id = run.Id });
    }

    /// <summary>
    /// Delete the run and its data
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Delete(int id)
    {
        var run = await _runService.GetRunByIdAsync(id);

        if (run is null)
            return JsonResult(false, await ResourceAsync("Message.NotFound"));

        if (run.Status == MigrationRunStatus.Running && await _jobRunner.IsExecutingAsync(run, await GetStaleAfterAsync()))
            return JsonResult(false, await ResourceAsync("Message.CannotDeleteRunning"));

        await _stagingService.DeleteByRunAsync(run.Id);
        await _logService.DeleteByRunAsync(run.Id);
        await _runService.DeleteRunAsync(run);

        return JsonResult(true, await ResourceAsync("Message.RunDeleted"));
    }

    /// <summary>
    /// Delete a final run's staging rows
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> DeleteStaging(int id)
    {
        var run = await _runService.GetRunByIdAsync(id);

        if (run is null || !MigrationRunService.IsFinal(run))
            return JsonResult(false, await ResourceAsync("Message.CannotCleanStaging"));

        var deleted = await _stagingService.DeleteByRunAsync(run.Id);

        return JsonResult(true, string.Format(await ResourceAsync("Message.StagingRemoved"), deleted));
    }

    /// <summary>
    /// Download the run summary as a JSON file
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> DownloadSummary(int id)
    {
        var run = await _runService.GetRunByIdAsync(id);

        if (run is null || string.IsNullOrEmpty(run.SummaryJson))
            return RedirectToAction("Index");

        return File(Encoding.UTF8.GetBytes(run.SummaryJson), "application/json", $"oc-migration-r{run.Id}.json");
    }

    #endregion
}

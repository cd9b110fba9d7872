using LinqToDB;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Repository wrapper around <see cref="MigrationRun"/> and its <see cref="MigrationStep"/> rows.
/// The pause/cancel requests are written only through <see cref="SetRequestsAsync"/>, so a request made from the
/// admin is never overwritten by the engine saving its state.
/// </summary>
public class MigrationRunService
{
    #region Fields

    protected readonly IRepository<MigrationRun> _runRepository;
    protected readonly IRepository<MigrationStep> _stepRepository;

    #endregion

    #region Ctor

    public MigrationRunService(IRepository<MigrationRun> runRepository, IRepository<MigrationStep> stepRepository)
    {
        _runRepository = runRepository;
        _stepRepository = stepRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Whether the run's step mask selects the step
    /// </summary>
    public static bool HasStep(MigrationRun run, MigrationStepType stepType) => (run.StepsMask & (1L << (int)stepType)) != 0;

    /// <summary>
    /// Whether the run has ended for good (a failed or partly failed run can still be resumed, but nothing executes it)
    /// </summary>
    public static bool IsFinal(MigrationRun run) => run.Status is MigrationRunStatus.Completed
        or MigrationRunStatus.CompletedWithErrors or MigrationRunStatus.Failed or MigrationRunStatus.Cancelled;

    /// <summary>
    /// Whether the run has written no heartbeat for longer than <paramref name="staleAfter"/>
    /// </summary>
    public static bool IsStale(MigrationRun run, TimeSpan staleAfter) =>
        DateTime.UtcNow - (run.HeartbeatUtc ?? run.StartedOnUtc ?? run.UpdatedOnUtc) > staleAfter;

    /// <summary>
    /// Create a run of the given steps
    /// </summary>
    public virtual async Task<MigrationRun> CreateRunAsync(int storeId, string sourceName, MigrationRunMode mode,
        IEnumerable<MigrationStepType> steps, string optionsJson, int customerId)
    {
        var run = new MigrationRun
        {
            StoreId = storeId,
            SourceName = sourceName,
            Status = MigrationRunStatus.Created,
            Mode = mode,
            StepsMask = steps.Aggregate(0L, (mask, step) => mask | (1L << (int)step)),
            OptionsJson = optionsJson,
            StartedByCustomerId = customerId,
            CreatedOnUtc = DateTime.UtcNow,
            UpdatedOnUtc = DateTime.UtcNow
        };
        await _runRepository.InsertAsync(run, false);

        return run;
    }

    public virtual async Task<MigrationRun> GetRunByIdAsync(int runId) => await _runRepository.GetByIdAsync(runId);

    public virtual async Task<IList<MigrationRun>> GetRunsByStatusAsync(MigrationRunStatus status) =>
        await _runRepository.Table.Where(run => run.StatusId == (int)status).OrderBy(run => run.Id).ToListAsync();

    /// <summary>
    /// Get the runs that finished before the cut-off
    /// </summary>
    public virtual async Task<IList<MigrationRun>> GetFinishedRunsAsync(DateTime cutoffUtc) =>
        await _runRepository.Table.Where(run => run.FinishedOnUtc != null && run.FinishedOnUtc < cutoffUtc).ToListAsync();

    public virtual async Task<MigrationRun> GetLatestRunAsync(int storeId) =>
        await _runRepository.Table.Where(run => run.StoreId == storeId).OrderByDescending(run => run.Id).FirstOrDefaultAsync();

    /// <summary>
    /// Search runs, newest first
    /// </summary>
    public virtual async Task<IPagedList<MigrationRun>> SearchRunsAsync(int? storeId = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _runRepository.Table;
        if (storeId.HasValue)
            query = query.Where(run => run.StoreId == storeId.Value);

        return await query.OrderByDescending(run => run.Id).ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Update the whole run, requests included
    /// </summary>
    public virtual async Task UpdateRunAsync(MigrationRun run)
    {
        run.UpdatedOnUtc = DateTime.UtcNow;
        await _runRepository.UpdateAsync(run, false);
    }

    /// <summary>
    /// Update the run's state, leaving the stored pause/cancel requests as they are
    /// </summary>
    public virtual async Task UpdateRunStateAsync(MigrationRun run)
    {
        run.UpdatedOnUtc = DateTime.UtcNow;
        await _runRepository.Table.Where(item => item.Id == run.Id)
            .Set(item => item.StatusId, run.StatusId)
            .Set(item => item.CurrentStepTypeId, run.CurrentStepTypeId)
            .Set(item => item.OptionsJson, run.OptionsJson)
            .Set(item => item.StartedOnUtc, run.StartedOnUtc)
            .Set(item => item.FinishedOnUtc, run.FinishedOnUtc)
            .Set(item => item.HeartbeatUtc, run.HeartbeatUtc)
            .Set(item => item.LastError, run.LastError)
            .Set(item => item.SummaryJson, run.SummaryJson)
            .Set(item => item.MachineName, run.MachineName)
            .Set(item => item.UpdatedOnUtc, run.UpdatedOnUtc)
            .UpdateAsync();
    }

    /// <summary>
    /// Read the stored pause/cancel requests
    /// </summary>
    public virtual async Task<(bool CancelRequested, bool PauseRequested)> GetRequestsAsync(int runId)
    {
        var requests = await _runRepository.Table.Where(run => run.Id == runId)
            .Select(run => new { run.CancelRequested, run.PauseRequested })
            .FirstOrDefaultAsync();

        return (requests?.CancelRequested ?? false, requests?.PauseRequested ?? false);
    }

    /// <summary>
    /// Set the pause/cancel requests; a null value is left as stored
    /// </summary>
    public virtual async Task SetRequestsAsync(int runId, bool? cancel = null, bool? pause = null)
    {
        var query = _runRepository.Table.Where(run => run.Id == runId);
        if (cancel.HasValue)
            await query.Set(run => run.CancelRequested, cancel.Value).UpdateAsync();
        if (pause.HasValue)
            await query.Set(run => run.PauseRequested, pause.Value).UpdateAsync();
    }

    /// <summary>
    /// Mark a run that nothing executes as cancelled
    /// </summary>
    public virtual async Task MarkCancelledAsync(int runId)
    {
        var run = await GetRunByIdAsync(runId);
        if (run == null)
            return;

        run.Status = MigrationRunStatus.Cancelled;
        run.PauseRequested = false;
        run.FinishedOnUtc ??= DateTime.UtcNow;
        await UpdateRunAsync(run);
    }

    /// <summary>
    /// Delete a run with its steps
    /// </summary>
    public virtual async Task DeleteRunAsync(MigrationRun run)
    {
        await _stepRepository.DeleteAsync(step => step.RunId == run.Id);
        await _runRepository.DeleteAsync(run, false);
    }

    /// <summary>
    /// Get the steps of a run in step order
    /// </summary>
    public virtual async Task<IList<MigrationStep>> GetStepsAsync(int runId) =>
        await _stepRepository.Table.Where(step => step.RunId == runId).OrderBy(step => step.StepTypeId).ToListAsync();

    public virtual async Task<MigrationStep> GetOrCreateStepAsync(int runId, MigrationStepType stepType)
    {
        var step = await _stepRepository.Table
            .Where(item => item.RunId == runId && item.StepTypeId == (int)stepType)
            .FirstOrDefaultAsync();
        if (step != null)
            return step;

        step = new MigrationStep { RunId = runId, StepType = stepType, Status = MigrationStepStatus.Pending };
        await _stepRepository.InsertAsync(step, false);

        return step;
    }

    public virtual async Task UpdateStepAsync(MigrationStep step) => await _stepRepository.UpdateAsync(step, false);

    #endregion
}

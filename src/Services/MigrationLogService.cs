/*
 * Stores and reads the per-run migration log through one MigrationLog repository. LogAsync checks
 * each row against the settings' log mode before inserting it, so what the log page can show later
 * depends on the mode in force when the row was written. The read methods sort by descending Id to
 * put the newest rows first. The top-errors query groups error rows by their message text, and the
 * two delete methods purge rows by run or by age.
 */
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Repository wrapper around <see cref="MigrationLog"/>: the per-run log of the migration.
/// </summary>
public class MigrationLogService
{
    #region Fields

    protected readonly IRepository<MigrationLog> _logRepository;

    #endregion

    #region Ctor

    public MigrationLogService(IRepository<MigrationLog> logRepository)
    {
        _logRepository = logRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Write a log row, unless the settings' LogMode leaves out its level
    /// </summary>
    public virtual async Task LogAsync(OpenCartMigrationSettings settings, int runId, MigrationStepType? stepType,
        MigrationLogLevel level, string message, string details = null, OpenCartEntityType? entityType = null,
        string key = null, int nopEntityId = 0)
    {
        // A null settings object, or any mode not listed here, keeps every level from Info up;
        // ErrorsOnly raises the floor to Error and WarningsAndErrors raises it to Warning.
        var minimum = settings?.LogMode switch
        {
            MigrationLogMode.ErrorsOnly => MigrationLogLevel.Error,
            MigrationLogMode.WarningsAndErrors => MigrationLogLevel.Warning,
            _ => MigrationLogLevel.Info
        };
        // Levels are compared by their numeric values, so under WarningsAndErrors an Info row is
        // dropped while Warning and Error rows are written.
        if (level < minimum)
            return;

        // The false argument inserts without publishing an entity event. A missing step type or
        // entity type is stored as 0, and only Message is cut to 4000 characters; Details is
        // stored whole.
        await _logRepository.InsertAsync(new MigrationLog
        {
            RunId = runId,
            StepTypeId = (int?)stepType ?? 0,
            LogLevel = level,
            EntityTypeId = (int?)entityType ?? 0,
            SourceKey = key,
            NopEntityId = nopEntityId,
            Message = CommonHelper.EnsureMaximumLength(message, 4000),
            Details = details,
            CreatedOnUtc = DateTime.UtcNow
        }, false);
    }

    /// <summary>
    /// Get the last rows of a run, newest first
    /// </summary>
    public virtual async Task<IList<MigrationLog>> GetLastAsync(int runId, int count) =>
        await _logRepository.Table.Where(log => log.RunId == runId).OrderByDescending(log => log.Id).Take(count).ToListAsync();

    /// <summary>
    /// Get the most frequent error messages of a run with their counts
    /// </summary>
    public virtual async Task<IList<(string Message, int Count)>> GetTopErrorsAsync(int runId, int top)
    {
        // Grouping runs in the database on the exact message text, so two messages that differ by
        // one character are counted separately; the order among equal counts is not fixed.
        var errors = await _logRepository.Table
            .Where(log => log.RunId == runId && log.LogLevelId == (int)MigrationLogLevel.Error)
            .GroupBy(log => log.Message)
            .Select(group => new { Message = group.Key, Count = group.Count() })
            .OrderByDescending(item => item.Count)
            .Take(top)
            .ToListAsync();

        // Turns the anonymous rows into named tuples once they are in memory.
        return errors.Select(item => (item.Message, item.Count)).ToList();
    }

    /// <summary>
    /// Search the log rows for the log page, newest first
    /// </summary>
    public virtual async Task<IPagedList<MigrationLog>> SearchAsync(DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
        int? runId = null, int? stepTypeId = null, int? logLevelId = null, int? entityTypeId = null, string searchText = null,
        int pageIndex = 0, int pageSize = int.MaxValue)
    {
        // Each filter below narrows the query further, so every given criterion must hold at once.
        var query = _logRepository.Table;

        if (createdFromUtc.HasValue)
            query = query.Where(log => log.CreatedOnUtc >= createdFromUtc.Value);

        if (createdToUtc.HasValue)
            query = query.Where(log => log.CreatedOnUtc <= createdToUtc.Value);

        if (runId.HasValue)
            query = query.Where(log => log.RunId == runId.Value);

        if (stepTypeId.HasValue)
            query = query.Where(log => log.StepTypeId == stepTypeId.Value);

        if (logLevelId.HasValue)
            query = query.Where(log => log.LogLevelId == logLevelId.Value);

        if (entityTypeId.HasValue)
            query = query.Where(log => log.EntityTypeId == entityTypeId.Value);

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var text = searchText.Trim();
            // The trimmed text is matched as a substring of the message, the source key or the
            // details; "  sku-1 " searches for "sku-1".
            query = query.Where(log => log.Message.Contains(text) || log.SourceKey.Contains(text) || log.Details.Contains(text));
        }

        // With the default page size, every matching row lands on page 0.
        return await query.OrderByDescending(log => log.Id).ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Returns the number of rows removed.
    /// </summary>
    public virtual async Task<int> DeleteByRunAsync(int runId) => await _logRepository.DeleteAsync(log => log.RunId == runId);

    /// <summary>
    /// The cut-off is exclusive: a row created exactly at createdBeforeUtc is kept.
    /// </summary>
    public virtual async Task<int> DeleteOlderThanAsync(DateTime createdBeforeUtc) =>
        await _logRepository.DeleteAsync(log => log.CreatedOnUtc < createdBeforeUtc);

    #endregion
}

using System.Linq.Expressions;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Repository wrapper around <see cref="MigrationStaging"/> for the extract/transform/load pipeline.
/// </summary>
public class MigrationStagingService
{
    #region Fields

    protected readonly IRepository<MigrationStaging> _stagingRepository;

    #endregion

    #region Ctor

    public MigrationStagingService(IRepository<MigrationStaging> stagingRepository)
    {
        _stagingRepository = stagingRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Insert a batch of staging rows
    /// </summary>
    public virtual async Task InsertBatchAsync(IList<MigrationStaging> rows)
    {
        if (rows == null || !rows.Any())
            return;

        await _stagingRepository.InsertAsync(rows, false);
    }

    /// <summary>
    /// Get a batch of pending rows, ordered by Id.
    /// Pass an empty/null <paramref name="entityTypes"/> to include only the rows without a ParentKey.
    /// </summary>
    public virtual async Task<IList<MigrationStaging>> GetPendingBatchAsync(int runId, MigrationStepType stepType, OpenCartEntityType[] entityTypes, int afterId, int batchSize)
    {
        var pending = 0;
        var stepTypeId = (int)stepType;

        var query = _stagingRepository.Table
            .Where(row => row.RunId == runId && row.StepTypeId == stepTypeId && row.StatusId == pending && row.Id > afterId);

        if (entityTypes != null && entityTypes.Any())
        {
            var typeIds = entityTypes.Select(type => (int)type).ToArray();
            query = query.Where(row => typeIds.Contains(row.EntityTypeId));
        }
        else
            query = query.Where(row => row.ParentKey == null);

        return await query
            .OrderBy(row => row.Id)
            .Take(batchSize)
            .ToListAsync();
    }

    /// <summary>
    /// Get a batch of rows of a step (all statuses), ordered by Id.
    /// Pass an empty/null <paramref name="entityTypes"/> to include every type in the step.
    /// </summary>
    public virtual async Task<IList<MigrationStaging>> GetBatchAsync(int runId, MigrationStepType stepType, OpenCartEntityType[] entityTypes, int afterId, int batchSize)
    {
        var stepTypeId = (int)stepType;

        var query = _stagingRepository.Table
            .Where(row => row.RunId == runId && row.StepTypeId == stepTypeId && row.Id > afterId);

        if (entityTypes != null && entityTypes.Any())
        {
            var typeIds = entityTypes.Select(type => (int)type).ToArray();
            query = query.Where(row => typeIds.Contains(row.EntityTypeId));
        }

        return await query
            .OrderBy(row => row.Id)
            .Take(batchSize)
            .ToListAsync();
    }

    /// <summary>
    /// Get rows of a run filtered by ParentKey, ordered by SortOrder and Id.
    /// </summary>
    public virtual async Task<IList<MigrationStaging>> GetChildrenAsync(int runId, IEnumerable<string> parentKeys, OpenCartEntityType? entityType = null)
    {
        var query = _stagingRepository.Table
            .Where(row => row.RunId == runId);

        if (entityType.HasValue)
            query = query.Where(row => row.EntityTypeId == (int)entityType.Value);

        var result = new List<MigrationStaging>();

        foreach (var chunk in parentKeys.Where(parentKey => !string.IsNullOrEmpty(parentKey)).Distinct().Chunk(OpenCartMigrationDefaults.SqlInChunk))
            result.AddRange(await query.Where(row => chunk.Contains(row.ParentKey)).ToListAsync());

        return result.OrderBy(row => row.SortOrder).ThenBy(row => row.Id).ToList();
    }

    /// <summary>
    /// Get rows of a run whose source key is one of the given ones, ordered by SortOrder and Id.
    /// </summary>
    public virtual async Task<IList<MigrationStaging>> GetByKeysAsync(int runId, IEnumerable<string> sourceKeys, OpenCartEntityType? entityType = null)
    {
        var query = _stagingRepository.Table
            .Where(row => row.RunId == runId);

        if (entityType.HasValue)
            query = query.Where(row => row.EntityTypeId == (int)entityType.Value);

        var result = new List<MigrationStaging>();

        foreach (var chunk in sourceKeys.Where(sourceKey => !string.IsNullOrEmpty(sourceKey)).Distinct().Chunk(OpenCartMigrationDefaults.SqlInChunk))
            result.AddRange(await query.Where(row => chunk.Contains(row.SourceKey)).ToListAsync());

        return result.OrderBy(row => row.SortOrder).ThenBy(row => row.Id).ToList();
    }

    /// <summary>
    /// Get all rows of a step and entity type, ordered by Id.
    /// </summary>
    public virtual async Task<IList<MigrationStaging>> GetAllAsync(int runId, MigrationStepType stepType, OpenCartEntityType entityType)
    {
        return await _stagingRepository.Table
            .Where(row => row.RunId == runId && row.StepTypeId == (int)stepType && row.EntityTypeId == (int)entityType)
            .OrderBy(row => row.Id)
            .ToListAsync();
    }

    /// <summary>
    /// Get a few rows of a step (all statuses). Pass null <paramref name="entityType"/> for all types of the step.
    /// </summary>
    public virtual async Task<IList<MigrationStaging>> GetSamplesAsync(int runId, MigrationStepType stepType, OpenCartEntityType? entityType, int count)
    {
        var query = _stagingRepository.Table
            .Where(row => row.RunId == runId && row.StepTypeId == (int)stepType);

        if (entityType.HasValue)
            query = query.Where(row => row.EntityTypeId == (int)entityType.Value);

        return await query
            .OrderBy(row => row.Id)
            .Take(count)
            .ToListAsync();
    }

    /// <summary>
    /// Update staging rows
    /// </summary>
    public virtual async Task UpdateAsync(IList<MigrationStaging> rows)
    {
        if (rows == null || !rows.Any())
            return;

        foreach (var row in rows)
            row.Error = CommonHelper.EnsureMaximumLength(row.Error, 4000);

        await _stagingRepository.UpdateAsync(rows, false);
    }

    /// <summary>
    /// Count rows of a run, optionally of a step, entity type and/or status
    /// </summary>
    public virtual async Task<int> CountAsync(int runId, MigrationStepType? stepType = null, OpenCartEntityType[] entityTypes = null, StagingStatus? status = null)
    {
        var query = _stagingRepository.Table
            .Where(row => row.RunId == runId);

        if (stepType.HasValue)
            query = query.Where(row => row.StepTypeId == (int)stepType.Value);

        if (entityTypes != null && entityTypes.Any())
        {
            var typeIds = entityTypes.Select(type => (int)type).ToArray();
            query = query.Where(row => typeIds.Contains(row.EntityTypeId));
        }

        if (status.HasValue)
            query = query.Where(row => row.StatusId == (int)status.Value);

        return await query.CountAsync();
    }

    /// <summary>
    /// Reset Failed rows to Pending (used by a Retry), optionally for a single step and entity type.
    /// Pass an empty/null <paramref name="entityTypes"/> to cover the whole step; pass an empty/null
    /// <paramref name="excludedEntityTypes"/> to exclude no type.
    /// </summary>
    public virtual async Task<int> ResetFailedAsync(int runId, MigrationStepType stepType, OpenCartEntityType[] entityTypes = null, OpenCartEntityType[] excludedEntityTypes = null)
    {
        var failed = 20;
        var stepTypeId = (int)stepType;
        var typeIds = entityTypes?.Select(type => (int)type).ToArray();
        var excludedTypeIds = excludedEntityTypes?.Select(type => (int)type).ToArray();
        var affected = 0;

        while (true)
        {
            var query = _stagingRepository.Table
                .Where(row => row.RunId == runId && row.StepTypeId == stepTypeId && row.StatusId == failed);

            if (typeIds != null && typeIds.Any())
                query = query.Where(row => typeIds.Contains(row.EntityTypeId));

            if (excludedTypeIds != null && excludedTypeIds.Any())
                query = query.Where(row => !excludedTypeIds.Contains(row.EntityTypeId));

            var batch = await query.OrderBy(row => row.Id).Take(OpenCartMigrationDefaults.SqlInChunk).ToListAsync();
            if (!batch.Any())
                break;

            foreach (var row in batch)
            {
                row.Status = StagingStatus.Pending;
                row.Error = null;
            }

            await _stagingRepository.UpdateAsync(batch, false);
            affected += batch.Count;
        }

        return affected;
    }

    /// <summary>
    /// Permanently remove all staging rows of one step of a run. This only clears the run's staging
    /// rows - it never touches the nopCommerce catalog records.
    /// </summary>
    public virtual async Task<int> DeleteStepAsync(int runId, MigrationStepType stepType)
    {
        var stepTypeId = (int)stepType;

        return await DeleteInBatchesAsync(row => row.RunId == runId && row.StepTypeId == stepTypeId);
    }

    /// <summary>
    /// Permanently remove all staging rows of one step and the given entity types of a run.
    /// Pass an empty/null <paramref name="entityTypes"/> to clear the whole step.
    /// </summary>
    public virtual async Task<int> DeleteStepAsync(int runId, MigrationStepType stepType, OpenCartEntityType[] entityTypes)
    {
        var stepTypeId = (int)stepType;

        if (entityTypes == null || !entityTypes.Any())
            return await DeleteStepAsync(runId, stepType);

        var typeIds = entityTypes.Select(type => (int)type).ToArray();

        return await DeleteInBatchesAsync(row => row.RunId == runId
            && row.StepTypeId == stepTypeId
            && typeIds.Contains(row.EntityTypeId));
    }

    /// <summary>
    /// Permanently remove all staging rows referencing one of the given source keys within a step of a run.
    /// </summary>
    public virtual async Task<int> DeleteByKeysAsync(int runId, MigrationStepType stepType, IEnumerable<string> sourceKeys)
    {
        var stepTypeId = (int)stepType;
        var affected = 0;

        foreach (var chunk in sourceKeys.Where(sourceKey => !string.IsNullOrEmpty(sourceKey)).Distinct().Chunk(OpenCartMigrationDefaults.SqlInChunk))
            affected += await _stagingRepository.DeleteAsync(row => row.RunId == runId
                && row.StepTypeId == stepTypeId
                && (chunk.Contains(row.SourceKey) || chunk.Contains(row.ParentKey)), false);

        return affected;
    }

    /// <summary>
    /// Permanently remove all staging rows of a run (all steps).
    /// </summary>
    public virtual async Task<int> DeleteByRunAsync(int runId)
    {
        return await DeleteInBatchesAsync(row => row.RunId == runId);
    }

    /// <summary>
    /// Bounded batch delete: selects matching ids a pageful at a time, then removes each page.
    /// Avoids holding one long-running DELETE (and its lock contention) on a large staging table.
    /// </summary>
    protected async Task<int> DeleteInBatchesAsync(Expression<Func<MigrationStaging, bool>> predicate)
    {
        var affected = 0;
        var afterId = 0;

        while (true)
        {
            var ids = await _stagingRepository.Table
                .Where(row => row.Id > afterId)
                .Where(predicate)
                .OrderBy(row => row.Id)
                .Select(row => row.Id)
                .Take(OpenCartMigrationDefaults.SqlInChunk)
                .ToListAsync();

            if (!ids.Any())
                break;

            affected += await _stagingRepository.DeleteAsync(row => ids.Contains(row.Id), false);
            afterId = ids[^1];
        }

        return affected;
    }

    #endregion
}

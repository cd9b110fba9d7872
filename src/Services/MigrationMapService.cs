using System.Security.Cryptography;
using System.Text;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Provides migration map service functionality.
/// </summary>
public class MigrationMapService
{
    /// <summary>
    /// Stores the max cached maps.
    /// </summary>
    protected const int MaxCachedMaps = 300_000;

    /// <summary>
    /// Stores the map repository.
    /// </summary>
    protected readonly IRepository<MigrationMap> _mapRepository;

    /// <summary>
    /// Stores the maps.
    /// </summary>
    protected readonly Dictionary<string, MigrationMap> _cache = new(StringComparer.Ordinal);

    /// <summary>
    /// Stores the missing.
    /// </summary>
    protected readonly HashSet<string> _missing = new(StringComparer.Ordinal);

    /// <summary>
    /// Initializes a new instance of the MigrationMapService class.
    /// </summary>
    /// <param name="mapRepository">The map repository.</param>
    public MigrationMapService(IRepository<MigrationMap> mapRepository)
    {
        _mapRepository = mapRepository;
    }

    /// <summary>
    /// Executes key.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="sourceKey">The source key value.</param>
    /// <returns>The cache key.</returns>
    protected static string Key(int storeId, string sourceKey)
    {
        return $"{storeId}|{sourceKey}";
    }

    /// <summary>
    /// Executes remember.
    /// </summary>
    /// <param name="map">The map value.</param>
    protected void Remember(MigrationMap map)
    {
        if (_cache.Count >= MaxCachedMaps)
        {
            _cache.Clear();
        }

        var k = Key(map.StoreId, map.SourceKey);
        _cache[k] = map;
        _missing.Remove(k);
    }

    /// <summary>
    /// Gets the content hash.
    /// </summary>
    /// <param name="json">The JSON value.</param>
    /// <returns>The hex encoded SHA-256 hash.</returns>
    public static string GetContentHash(string json)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json ?? string.Empty)));
    }

    /// <summary>
    /// Gets the async.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="sourceKey">The source key value.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<MigrationMap> GetAsync(int storeId, string sourceKey)
    {
        sourceKey = SourceKeys.Normalize(sourceKey);
        if (string.IsNullOrEmpty(sourceKey))
            return null;

        var k = Key(storeId, sourceKey);
        if (_cache.TryGetValue(k, out var hit))
            return hit;

        if (_missing.Contains(k))
            return null;

        var map = await _mapRepository.Table
            .FirstOrDefaultAsync(m => m.StoreId == storeId && m.SourceKey == sourceKey);

        if (map == null)
        {
            if (_missing.Count >= MaxCachedMaps)
                _missing.Clear();
            _missing.Add(k);
            return null;
        }

        Remember(map);
        return map;
    }

    /// <summary>
    /// Gets the nop id.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="sourceKey">The source key value.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<int> GetNopIdAsync(int storeId, string sourceKey)
    {
        var m = await GetAsync(storeId, sourceKey);
        return m?.NopEntityId ?? 0;
    }

    /// <summary>
    /// Gets the many async.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="sourceKeys">The source keys.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<IDictionary<string, MigrationMap>> GetManyAsync(int storeId, IEnumerable<string> sourceKeys)
    {
        var result = new Dictionary<string, MigrationMap>(StringComparer.Ordinal);
        var toQuery = new List<string>();

        foreach (var sourceKey in sourceKeys.Where(sourceKey => !string.IsNullOrEmpty(sourceKey)).Distinct())
        {
            var k = Key(storeId, sourceKey);
            if (_cache.TryGetValue(k, out var hit))
                result[sourceKey] = hit;
            else if (!_missing.Contains(k))
                toQuery.Add(sourceKey);
        }

        // chunk lookups to keep parameter counts low
        foreach (var chunk in toQuery.Chunk(OpenCartMigrationDefaults.SqlInChunk))
        {
            var rows = await _mapRepository.Table
                .Where(m => m.StoreId == storeId && chunk.Contains(m.SourceKey))
                .ToListAsync();

            foreach (var map in rows)
            {
                Remember(map);
                result[map.SourceKey] = map;
            }

            foreach (var sourceKey in chunk.Where(sourceKey => !result.ContainsKey(sourceKey)))
                _missing.Add(Key(storeId, sourceKey));
        }

        return result;
    }

    /// <summary>
    /// Preloads the async.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="entityType">The entity type value.</param>
    /// <returns>A task that completes the operation.</returns>
    public virtual async Task PreloadAsync(int storeId, OpenCartEntityType entityType)
    {
        const int chunk = 5000;
        var typeId = (int)entityType;
        var lastId = 0;

        while (_cache.Count + chunk < MaxCachedMaps)
        {
            var rows = await _mapRepository.Table
                .Where(m => m.StoreId == storeId && m.EntityTypeId == typeId && m.Id > lastId)
                .OrderBy(m => m.Id)
                .Take(chunk)
                .ToListAsync();

            if (!rows.Any())
                break;

            foreach (var map in rows)
                Remember(map);

            lastId = rows.Last().Id;
        }
    }

    /// <summary>
    /// Gets by nop id async.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="entityType">The entity type value.</param>
    /// <param name="nopEntityId">The nop entity id.</param>
    /// <param name="nopEntityName">The nop entity name.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<MigrationMap> GetByNopIdAsync(int? storeId, OpenCartEntityType entityType,
        int nopEntityId, string nopEntityName = null)
    {
        var typeId = (int)entityType;
        var q = _mapRepository.Table
            .Where(m => m.EntityTypeId == typeId
                        && m.NopEntityId == nopEntityId);

        if (storeId.HasValue)
            q = q.Where(m => m.StoreId == storeId.Value);

        if (!string.IsNullOrEmpty(nopEntityName))
            q = q.Where(m => m.NopEntityName == nopEntityName);

        return await q.OrderByDescending(m => m.Id).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Gets by keyword async.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="entityType">The entity type value.</param>
    /// <param name="keyword">The keyword value.</param>
    /// <param name="languageId">The language id.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<MigrationMap> GetByKeywordAsync(int storeId, OpenCartEntityType entityType,
        string keyword, int languageId = 0)
    {
        if (string.IsNullOrWhiteSpace(keyword))
            return null;

        // Load 20 candidates then pick in-memory by language preference + Id desc.
        var typeId = (int)entityType;
        var value = keyword.Trim().ToLowerInvariant();
        var candidates = await _mapRepository.Table
            .Where(m => m.StoreId == storeId && m.EntityTypeId == typeId && m.Keyword == value)
            .OrderByDescending(m => m.Id)
            .Take(20)
            .ToListAsync();

        return candidates.FirstOrDefault(m => m.LanguageId == languageId) ?? candidates.FirstOrDefault();
    }

    /// <summary>
    /// Gets by type async.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="entityType">The entity type value.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<IList<MigrationMap>> GetByTypeAsync(int storeId, OpenCartEntityType entityType)
    {
        var typeId = (int)entityType;
        return await _mapRepository.Table
            .Where(m => m.StoreId == storeId && m.EntityTypeId == typeId)
            .OrderBy(m => m.Id)
            .ToListAsync();
    }

    /// <summary>Returns a batch of maps for Undo, ordered by Id, optionally limited to the maps created by one run.</summary>
    public virtual async Task<IList<MigrationMap>> GetForUndoAsync(int runId, int storeId, OpenCartEntityType[] entityTypes, int afterId, int batchSize)
    {
        var typeIds = entityTypes.Select(type => (int)type).ToArray();
        var query = _mapRepository.Table
            .Where(m => m.StoreId == storeId && typeIds.Contains(m.EntityTypeId) && m.Id > afterId);
        if (runId > 0)
            query = query.Where(m => m.CreatedByRunId == runId);

        return await query.OrderBy(m => m.Id).Take(batchSize).ToListAsync();
    }

    /// <summary>
    /// Provides save async functionality.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="entityType">The entity type value.</param>
    /// <param name="sourceKey">The source key value.</param>
    /// <param name="nopEntityName">The nop entity name.</param>
    /// <param name="nopEntityId">The nop entity id.</param>
    /// <param name="runId">The run identifier.</param>
    /// <param name="createdByPlugin">The created by plugin.</param>
    /// <param name="keyword">The keyword value.</param>
    /// <param name="parentNopEntityId">The parent nop entity id.</param>
    /// <param name="sourceModifiedUtc">The source modified utc.</param>
    /// <param name="contentHash">The content hash.</param>
    /// <param name="extraJson">The extra JSON.</param>
    /// <param name="languageId">The language id.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<MigrationMap> SaveAsync(int storeId, OpenCartEntityType entityType,
        string sourceKey, string nopEntityName, int nopEntityId, int runId, bool createdByPlugin,
        string keyword = null, int parentNopEntityId = 0, DateTime? sourceModifiedUtc = null,
        string contentHash = null, string extraJson = null, int? languageId = null)
    {
        sourceKey = SourceKeys.Normalize(sourceKey);
        var map = await GetAsync(storeId, sourceKey);
        var now = DateTime.UtcNow;

        if (map == null)
        {
            map = new MigrationMap
            {
                StoreId = storeId,
                EntityType = entityType,
                SourceKey = sourceKey,
                SourceId = SourceKeys.Parse(sourceKey).Id,
                CreatedByPlugin = createdByPlugin,
                CreatedByRunId = runId,
                CreatedOnUtc = now
            };
        }
        else if (map.NopEntityId > 0 && nopEntityId > 0 && map.NopEntityId != nopEntityId)
        {
            // Ownership moves only when the map now points to another nop row;
            // a row that stays the same keeps its original owner.
            map.CreatedByPlugin = createdByPlugin;
            map.CreatedByRunId = runId;
        }

        map.EntityType = entityType;
        map.NopEntityName = nopEntityName;
        map.NopEntityId = nopEntityId;
        map.RunId = runId;
        map.UpdatedOnUtc = now;

        if (parentNopEntityId > 0)
            map.ParentNopEntityId = parentNopEntityId;

        if (keyword != null)
            map.Keyword = CommonHelper.EnsureMaximumLength(keyword.Trim().ToLowerInvariant(), 400);

        if (languageId.HasValue)
            map.LanguageId = languageId.Value;

        if (sourceModifiedUtc.HasValue)
            map.SourceModifiedUtc = sourceModifiedUtc;

        if (contentHash != null)
            map.ContentHash = contentHash;

        if (extraJson != null)
            map.ExtraJson = extraJson;

        if (map.Id == 0)
            await _mapRepository.InsertAsync(map, false);
        else
            await _mapRepository.UpdateAsync(map, false);

        Remember(map);
        return map;
    }

    /// <summary>
    /// Provides search async functionality.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="entityTypeId">The entity type id.</param>
    /// <param name="runId">The run identifier.</param>
    /// <param name="searchText">The search text value.</param>
    /// <param name="pageIndex">The page index.</param>
    /// <param name="pageSize">The page size.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<IPagedList<MigrationMap>> SearchAsync(int? storeId = null, int? entityTypeId = null,
        int? runId = null, string searchText = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _mapRepository.Table;

        if (storeId.HasValue)
            query = query.Where(m => m.StoreId == storeId.Value);

        if (entityTypeId.HasValue)
            query = query.Where(m => m.EntityTypeId == entityTypeId.Value);

        if (runId.HasValue)
            query = query.Where(m => m.RunId == runId.Value);

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var text = searchText.Trim();
            if (long.TryParse(text, out var number))
            {
                var nopId = number <= int.MaxValue ? (int)number : -1;
                query = query.Where(m => m.SourceId == number || m.NopEntityId == nopId);
            }
            else
            {
                var lower = text.ToLowerInvariant();
                query = query.Where(m => m.SourceKey.Contains(text) || m.Keyword.Contains(lower));
            }
        }

        return await query.OrderByDescending(m => m.Id).ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Gets the by id async.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<MigrationMap> GetByIdAsync(int id)
    {
        return await _mapRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Deletes the async.
    /// </summary>
    /// <param name="map">The map value.</param>
    /// <returns>A task that completes the operation.</returns>
    public virtual async Task DeleteAsync(MigrationMap map)
    {
        _cache.Remove(Key(map.StoreId, map.SourceKey));
        await _mapRepository.DeleteAsync(map, false);
    }

    /// <summary>
    /// Deletes the async.
    /// </summary>
    /// <param name="ids">The ids.</param>
    /// <returns>A task that completes the operation.</returns>
    public virtual async Task DeleteAsync(int[] ids)
    {
        _cache.Clear();
        foreach (var chunk in ids.Chunk(OpenCartMigrationDefaults.SqlInChunk))
        {
            await _mapRepository.DeleteAsync(m => chunk.Contains(m.Id));
        }
    }

    /// <summary>
    /// Executes count by run.
    /// </summary>
    /// <param name="runId">The run identifier.</param>
    /// <returns>A task whose result is the operation result.</returns>
    public virtual async Task<IDictionary<OpenCartEntityType, int>> CountByRunAsync(int runId)
    {
        var counts = await _mapRepository.Table
            .Where(m => m.RunId == runId)
            .GroupBy(m => m.EntityTypeId)
            .Select(g => new { EntityTypeId = g.Key, Count = g.Count() })
            .ToListAsync();

        return counts.ToDictionary(c => (OpenCartEntityType)c.EntityTypeId, c => c.Count);
    }

    /// <summary>
    /// Clears the cache value.
    /// </summary>
    public virtual void ClearCache()
    {
        _cache.Clear();
        _missing.Clear();
    }
}

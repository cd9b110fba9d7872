// Stand-in for nopCommerce's Nop.Data.IRepository<T>: entity access over INopDataProvider (events and entity caching left out).
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Caching;

namespace Nop.Data;

public interface IRepository<TEntity> where TEntity : BaseEntity
{
    IQueryable<TEntity> Table { get; }

    Task<TEntity> GetByIdAsync(int? id, Func<ICacheKeyService, CacheKey> getCacheKey = null, bool includeDeleted = true);

    Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<ICacheKeyService, CacheKey> getCacheKey = null, bool includeDeleted = true);

    Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null);

    Task InsertAsync(TEntity entity, bool publishEvent = true);

    Task InsertAsync(IList<TEntity> entities, bool publishEvent = true);

    Task UpdateAsync(TEntity entity, bool publishEvent = true);

    Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true);

    Task DeleteAsync(TEntity entity, bool publishEvent = true);

    Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true);

    /// <returns>Number of deleted rows</returns>
    Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool publishEvent = true);
}

public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
{
    private static readonly System.Reflection.PropertyInfo _deleted =
        typeof(TEntity).GetProperty("Deleted") is { PropertyType: var t } p && t == typeof(bool) ? p : null;

    protected readonly INopDataProvider _dataProvider;

    public EntityRepository(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public virtual IQueryable<TEntity> Table => _dataProvider.GetTable<TEntity>();

    protected static bool IsVisible(TEntity entity, bool includeDeleted) =>
        entity != null && (includeDeleted || _deleted == null || !(bool)_deleted.GetValue(entity)!);

    public virtual async Task<TEntity> GetByIdAsync(int? id, Func<ICacheKeyService, CacheKey> getCacheKey = null, bool includeDeleted = true)
    {
        if (!id.HasValue || id.Value == 0)
            return null;

        var entity = await Table.FirstOrDefaultAsync(e => e.Id == id.Value);
        return IsVisible(entity, includeDeleted) ? entity : null;
    }

    public virtual async Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<ICacheKeyService, CacheKey> getCacheKey = null, bool includeDeleted = true)
    {
        if (ids == null || ids.Count == 0)
            return new List<TEntity>();

        var found = (await Table.Where(e => ids.Contains(e.Id)).ToListAsync()).Where(e => IsVisible(e, includeDeleted)).ToDictionary(e => e.Id);
        return ids.Where(found.ContainsKey).Select(id => found[id]).ToList();
    }

    public virtual async Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null)
    {
        return await (func?.Invoke(Table) ?? Table).ToListAsync();
    }

    public virtual async Task InsertAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);
        await _dataProvider.InsertEntityAsync(entity);
    }

    public virtual async Task InsertAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);
        await _dataProvider.BulkInsertEntitiesAsync(entities);
    }

    public virtual async Task UpdateAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);
        await _dataProvider.UpdateEntityAsync(entity);
    }

    public virtual async Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);
        await _dataProvider.UpdateEntitiesAsync(entities);
    }

    public virtual async Task DeleteAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);
        await _dataProvider.DeleteEntityAsync(entity);
    }

    public virtual async Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);
        await _dataProvider.BulkDeleteEntitiesAsync(entities);
    }

    public virtual Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(predicate);
        return _dataProvider.BulkDeleteEntitiesAsync(predicate);
    }
}

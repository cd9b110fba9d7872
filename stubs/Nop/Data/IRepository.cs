// Stand-in for nopCommerce's Nop.Data.IRepository<T>: entity access over INopDataProvider (events and entity caching left out).
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Caching;

namespace Nop.Data;

public interface IRepository<TEntity> where TEntity : BaseEntity
{
    IQueryable<TEntity> Table { get; }

    Task<TEntity> GetByIdAsync(int? id, Func<ICacheKeyService, CacheKey> getCacheKey = null, bool includeDeleted = true);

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
    protected readonly INopDataProvider _dataProvider;

    public EntityRepository(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public virtual IQueryable<TEntity> Table => _dataProvider.GetTable<TEntity>();

    /// <summary>
    /// getCacheKey and includeDeleted are ignored here; nopCommerce caches the lookup when a key is
    /// given and, with includeDeleted false, skips soft-deleted entities.
    /// </summary>
    public virtual async Task<TEntity> GetByIdAsync(int? id, Func<ICacheKeyService, CacheKey> getCacheKey = null, bool includeDeleted = true)
    {
        if (!id.HasValue || id.Value == 0)
            return null;

        return await Table.FirstOrDefaultAsync(e => e.Id == id.Value);
    }

    /// <summary>
    /// publishEvent is ignored by every method of this stub, while nopCommerce publishes inserted,
    /// updated or deleted events when it is true.
    /// </summary>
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

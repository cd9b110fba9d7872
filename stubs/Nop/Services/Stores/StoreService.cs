// Stand-in for nopCommerce's Nop.Services.Stores: stores and store mappings of entities (StoreMapping rows, EntityName = type name).
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

public interface IStoreService
{
    Task<Store> GetStoreByIdAsync(int storeId);

    Task<IList<Store>> GetAllStoresAsync();
}

/// <summary>
/// Two members only; nopCommerce's store mapping service also authorizes entities per store and
/// lists and deletes their mappings.
/// </summary>
public interface IStoreMappingService
{
    Task InsertStoreMappingAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;

    Task<int[]> GetStoresIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported;
}

public class StoreService : IStoreService
{
    protected readonly IRepository<Store> _storeRepository;

    public StoreService(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    public virtual async Task<Store> GetStoreByIdAsync(int storeId) => await _storeRepository.GetByIdAsync(storeId);

    public virtual async Task<IList<Store>> GetAllStoresAsync() =>
        await _storeRepository.Table.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).ToListAsync();
}

public class StoreMappingService : IStoreMappingService
{
    protected readonly IRepository<StoreMapping> _storeMappingRepository;

    public StoreMappingService(IRepository<StoreMapping> storeMappingRepository)
    {
        _storeMappingRepository = storeMappingRepository;
    }

    public virtual async Task InsertStoreMappingAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity, IStoreMappingSupported
    {
        ArgumentNullException.ThrowIfNull(entity);
        ArgumentOutOfRangeException.ThrowIfZero(storeId);

        await _storeMappingRepository.InsertAsync(new StoreMapping { EntityId = entity.Id, EntityName = entity.GetType().Name, StoreId = storeId });
    }

    public virtual async Task<int[]> GetStoresIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported
    {
        ArgumentNullException.ThrowIfNull(entity);

        var entityName = entity.GetType().Name;
        return await _storeMappingRepository.Table.Where(m => m.EntityId == entity.Id && m.EntityName == entityName)
            .Select(m => m.StoreId).ToArrayAsync();
    }
}

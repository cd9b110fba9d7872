// Stand-in for nopCommerce's Nop.Services.Common.IGenericAttributeService: key/value attributes per entity (KeyGroup = entity type name).
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Services.Configuration;

namespace Nop.Services.Common;

public interface IGenericAttributeService
{
    Task DeleteAttributeAsync(GenericAttribute attribute);

    Task UpdateAttributeAsync(GenericAttribute attribute);

    Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);

    Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);
}

public class GenericAttributeService : IGenericAttributeService
{
    protected readonly IRepository<GenericAttribute> _genericAttributeRepository;

    public GenericAttributeService(IRepository<GenericAttribute> genericAttributeRepository)
    {
        _genericAttributeRepository = genericAttributeRepository;
    }

    public virtual async Task DeleteAttributeAsync(GenericAttribute attribute) => await _genericAttributeRepository.DeleteAsync(attribute);

    protected virtual async Task InsertAttributeAsync(GenericAttribute attribute)
    {
        attribute.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
        await _genericAttributeRepository.InsertAsync(attribute);
    }

    public virtual async Task UpdateAttributeAsync(GenericAttribute attribute)
    {
        attribute.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
        await _genericAttributeRepository.UpdateAsync(attribute);
    }

    /// <summary>
    /// nopCommerce caches each entity's attribute list. This stub queries the table on every call,
    /// so no result here depends on cache invalidation.
    /// </summary>
    protected virtual async Task<IList<GenericAttribute>> GetAttributesForEntityAsync(int entityId, string keyGroup) =>
        await _genericAttributeRepository.Table.Where(a => a.EntityId == entityId && a.KeyGroup == keyGroup).ToListAsync();

    public virtual async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
    {
        ArgumentNullException.ThrowIfNull(entity);
        ArgumentNullException.ThrowIfNull(key);

        var keyGroup = entity.GetType().Name;
        var attribute = (await GetAttributesForEntityAsync(entity.Id, keyGroup))
            .FirstOrDefault(a => a.StoreId == storeId && a.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
        var valueStr = SettingService.ToStoredValue(value);

        if (attribute is not null)
        {
            if (string.IsNullOrWhiteSpace(valueStr))
                await DeleteAttributeAsync(attribute);
            else
            {
                attribute.Value = valueStr;
                await UpdateAttributeAsync(attribute);
            }
        }
        else if (!string.IsNullOrWhiteSpace(valueStr))
            await InsertAttributeAsync(new GenericAttribute
            {
                EntityId = entity.Id,
                Key = key,
                KeyGroup = keyGroup,
                Value = valueStr,
                StoreId = storeId
            });
    }

    public virtual async Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
    {
        ArgumentNullException.ThrowIfNull(entity);

        var attribute = (await GetAttributesForEntityAsync(entity.Id, entity.GetType().Name))
            .FirstOrDefault(a => a.StoreId == storeId && a.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));

        return string.IsNullOrEmpty(attribute?.Value) ? defaultValue : CommonHelper.To<TPropType>(attribute.Value);
    }
}

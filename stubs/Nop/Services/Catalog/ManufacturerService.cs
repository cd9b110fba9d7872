// Stand-in for nopCommerce's manufacturer services (Nop.Services.Catalog): only what the plug-in calls.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Data;
namespace Nop.Services.Catalog;

public interface IManufacturerService
{
    Task DeleteManufacturerAsync(Manufacturer manufacturer);
    Task InsertManufacturerAsync(Manufacturer manufacturer);
    Task UpdateManufacturerAsync(Manufacturer manufacturer);
    Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
    Task<IPagedList<Manufacturer>> GetAllManufacturersAsync(string manufacturerName = "", int storeId = 0,
        int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false);
    Task InsertProductManufacturerAsync(ProductManufacturer productManufacturer);
    Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false);
}

public interface IManufacturerTemplateService
{
    Task<IList<ManufacturerTemplate>> GetAllManufacturerTemplatesAsync();
}

public class ManufacturerService(IRepository<Manufacturer> manufacturerRepository,
    IRepository<ProductManufacturer> productManufacturerRepository, IRepository<StoreMapping> storeMappingRepository) : IManufacturerService
{
    public Task DeleteManufacturerAsync(Manufacturer manufacturer)
    {
        manufacturer.Deleted = true;
        return manufacturerRepository.UpdateAsync(manufacturer);
    }

    public Task InsertManufacturerAsync(Manufacturer manufacturer) => manufacturerRepository.InsertAsync(manufacturer);

    public Task UpdateManufacturerAsync(Manufacturer manufacturer) => manufacturerRepository.UpdateAsync(manufacturer);

    public Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => manufacturerRepository.GetByIdAsync(manufacturerId);

    public Task<IPagedList<Manufacturer>> GetAllManufacturersAsync(string manufacturerName = "", int storeId = 0,
        int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false)
    {
        var query = manufacturerRepository.Table.Where(m => !m.Deleted);
        if (!showHidden)
            query = query.Where(m => m.Published);
        if (!string.IsNullOrWhiteSpace(manufacturerName))
            query = query.Where(m => m.Name.Contains(manufacturerName));
        // With showHidden false, nopCommerce also applies ACL by the current customer's roles.
        // This stub filters only by store mapping, and only when storeId is above zero.
        if (storeId > 0)
            query = query.Where(m => !m.LimitedToStores || storeMappingRepository.Table.Any(sm =>
                sm.EntityName == nameof(Manufacturer) && sm.EntityId == m.Id && sm.StoreId == storeId));
        return query.OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToPagedListAsync(pageIndex, pageSize);
    }

    public Task InsertProductManufacturerAsync(ProductManufacturer productManufacturer) =>
        productManufacturerRepository.InsertAsync(productManufacturer);

    /// <summary>
    /// Unlike nopCommerce with showHidden false, there is no ACL or store-mapping filter here. Only
    /// Deleted and Published are checked.
    /// </summary>
    public async Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false) =>
        await (from pm in productManufacturerRepository.Table
               join m in manufacturerRepository.Table on pm.ManufacturerId equals m.Id
               where pm.ProductId == productId && !m.Deleted && (showHidden || m.Published)
               orderby pm.DisplayOrder, pm.Id
               select pm).ToListAsync();
}

public class ManufacturerTemplateService(IRepository<ManufacturerTemplate> manufacturerTemplateRepository) : IManufacturerTemplateService
{
    public async Task<IList<ManufacturerTemplate>> GetAllManufacturerTemplatesAsync() =>
        await manufacturerTemplateRepository.Table.OrderBy(t => t.DisplayOrder).ThenBy(t => t.Id).ToListAsync();
}

// Stand-in for nopCommerce's ISpecificationAttributeService (Nop.Services.Catalog): only what the plug-in calls.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
namespace Nop.Services.Catalog;

public interface ISpecificationAttributeService
{
    Task DeleteSpecificationAttributeGroupAsync(SpecificationAttributeGroup g);
    Task InsertSpecificationAttributeGroupAsync(SpecificationAttributeGroup g);
    Task UpdateSpecificationAttributeGroupAsync(SpecificationAttributeGroup g);
    Task<SpecificationAttributeGroup> GetSpecificationAttributeGroupByIdAsync(int id);
    Task<IPagedList<SpecificationAttributeGroup>> GetSpecificationAttributeGroupsAsync(int pageIndex = 0, int pageSize = int.MaxValue);
    Task DeleteSpecificationAttributeAsync(SpecificationAttribute a);
    Task InsertSpecificationAttributeAsync(SpecificationAttribute a);
    Task UpdateSpecificationAttributeAsync(SpecificationAttribute a);
    Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int id);
    Task<IList<SpecificationAttribute>> GetSpecificationAttributesByGroupIdAsync(int? groupId = null);
    Task DeleteSpecificationAttributeOptionAsync(SpecificationAttributeOption o);
    Task InsertSpecificationAttributeOptionAsync(SpecificationAttributeOption o);
    Task UpdateSpecificationAttributeOptionAsync(SpecificationAttributeOption o);
    Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int id);
    Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsBySpecificationAttributeAsync(int specificationAttributeId);
    Task DeleteProductSpecificationAttributeAsync(ProductSpecificationAttribute psa);
    Task InsertProductSpecificationAttributeAsync(ProductSpecificationAttribute psa);
    Task UpdateProductSpecificationAttributeAsync(ProductSpecificationAttribute psa);
    Task<ProductSpecificationAttribute> GetProductSpecificationAttributeByIdAsync(int id);
    Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0);
}

public class SpecificationAttributeService(IRepository<SpecificationAttributeGroup> groupRepository,
    IRepository<SpecificationAttribute> attributeRepository, IRepository<SpecificationAttributeOption> optionRepository,
    IRepository<ProductSpecificationAttribute> productSpecificationAttributeRepository) : ISpecificationAttributeService
{
    public Task DeleteSpecificationAttributeGroupAsync(SpecificationAttributeGroup g) => groupRepository.DeleteAsync(g);

    public Task InsertSpecificationAttributeGroupAsync(SpecificationAttributeGroup g) => groupRepository.InsertAsync(g);

    public Task UpdateSpecificationAttributeGroupAsync(SpecificationAttributeGroup g) => groupRepository.UpdateAsync(g);

    public Task<SpecificationAttributeGroup> GetSpecificationAttributeGroupByIdAsync(int id) => groupRepository.GetByIdAsync(id);

    public Task<IPagedList<SpecificationAttributeGroup>> GetSpecificationAttributeGroupsAsync(int pageIndex = 0, int pageSize = int.MaxValue) =>
        groupRepository.Table.OrderBy(g => g.DisplayOrder).ThenBy(g => g.Id).ToPagedListAsync(pageIndex, pageSize);

    // Options and their product mappings go with the attribute.
    public async Task DeleteSpecificationAttributeAsync(SpecificationAttribute a)
    {
        foreach (var option in await GetSpecificationAttributeOptionsBySpecificationAttributeAsync(a.Id))
            await DeleteSpecificationAttributeOptionAsync(option);
        await attributeRepository.DeleteAsync(a);
    }

    public Task InsertSpecificationAttributeAsync(SpecificationAttribute a) => attributeRepository.InsertAsync(a);

    public Task UpdateSpecificationAttributeAsync(SpecificationAttribute a) => attributeRepository.UpdateAsync(a);

    public Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int id) => attributeRepository.GetByIdAsync(id);

    // No group id: the attributes that belong to no group.
    public async Task<IList<SpecificationAttribute>> GetSpecificationAttributesByGroupIdAsync(int? groupId = null)
    {
        var query = groupId > 0
            ? attributeRepository.Table.Where(a => a.SpecificationAttributeGroupId == groupId)
            : attributeRepository.Table.Where(a => a.SpecificationAttributeGroupId == null || a.SpecificationAttributeGroupId == 0);
        return await query.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToListAsync();
    }

    public async Task DeleteSpecificationAttributeOptionAsync(SpecificationAttributeOption o)
    {
        await productSpecificationAttributeRepository.DeleteAsync(psa => psa.SpecificationAttributeOptionId == o.Id);
        await optionRepository.DeleteAsync(o);
    }

    public Task InsertSpecificationAttributeOptionAsync(SpecificationAttributeOption o) => optionRepository.InsertAsync(o);

    public Task UpdateSpecificationAttributeOptionAsync(SpecificationAttributeOption o) => optionRepository.UpdateAsync(o);

    public Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int id) => optionRepository.GetByIdAsync(id);

    public async Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsBySpecificationAttributeAsync(int specificationAttributeId) =>
        await optionRepository.Table.Where(o => o.SpecificationAttributeId == specificationAttributeId)
            .OrderBy(o => o.DisplayOrder).ThenBy(o => o.Id).ToListAsync();

    public Task DeleteProductSpecificationAttributeAsync(ProductSpecificationAttribute psa) => productSpecificationAttributeRepository.DeleteAsync(psa);

    public Task InsertProductSpecificationAttributeAsync(ProductSpecificationAttribute psa) => productSpecificationAttributeRepository.InsertAsync(psa);

    public Task UpdateProductSpecificationAttributeAsync(ProductSpecificationAttribute psa) => productSpecificationAttributeRepository.UpdateAsync(psa);

    public Task<ProductSpecificationAttribute> GetProductSpecificationAttributeByIdAsync(int id) => productSpecificationAttributeRepository.GetByIdAsync(id);

    public async Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0) =>
        await productSpecificationAttributeRepository.Table.Where(psa => productId == 0 || psa.ProductId == productId)
            .OrderBy(psa => psa.DisplayOrder).ThenBy(psa => psa.Id).ToListAsync();
}

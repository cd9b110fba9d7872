// Stand-in for nopCommerce's IProductAttributeService (Nop.Services.Catalog): only what the plug-in calls.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
namespace Nop.Services.Catalog;

/// <summary>
/// Product attributes, predefined values, mappings, values and combinations are read and written
/// straight through their repositories, without the static caching that nopCommerce's
/// ProductAttributeService uses.
/// </summary>
public interface IProductAttributeService
{
    Task DeleteProductAttributeAsync(ProductAttribute productAttribute);
    Task InsertProductAttributeAsync(ProductAttribute productAttribute);
    Task UpdateProductAttributeAsync(ProductAttribute productAttribute);
    Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId);
    Task<IPagedList<ProductAttribute>> GetAllProductAttributesAsync(string productAttributeName = "", int pageIndex = 0, int pageSize = int.MaxValue);
    Task DeletePredefinedProductAttributeValueAsync(PredefinedProductAttributeValue ppav);
    Task InsertPredefinedProductAttributeValueAsync(PredefinedProductAttributeValue ppav);
    Task UpdatePredefinedProductAttributeValueAsync(PredefinedProductAttributeValue ppav);
    Task<PredefinedProductAttributeValue> GetPredefinedProductAttributeValueByIdAsync(int id);
    Task<IList<PredefinedProductAttributeValue>> GetPredefinedProductAttributeValuesAsync(int productAttributeId);
    Task InsertProductAttributeMappingAsync(ProductAttributeMapping productAttributeMapping);
    Task UpdateProductAttributeMappingAsync(ProductAttributeMapping productAttributeMapping);
    Task<ProductAttributeMapping> GetProductAttributeMappingByIdAsync(int productAttributeMappingId);
    Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId);
    Task InsertProductAttributeValueAsync(ProductAttributeValue productAttributeValue);
    Task UpdateProductAttributeValueAsync(ProductAttributeValue productAttributeValue);
    Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId);
    Task InsertProductAttributeCombinationAsync(ProductAttributeCombination combination);
    Task UpdateProductAttributeCombinationAsync(ProductAttributeCombination combination);
    Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId);
    Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku);
}

public class ProductAttributeService(IRepository<ProductAttribute> productAttributeRepository,
    IRepository<PredefinedProductAttributeValue> predefinedValueRepository, IRepository<ProductAttributeMapping> mappingRepository,
    IRepository<ProductAttributeValue> valueRepository, IRepository<ProductAttributeCombination> combinationRepository,
    IRepository<Product> productRepository) : IProductAttributeService
{
    // Its predefined values and product mappings (with their values) go with the attribute.
    public async Task DeleteProductAttributeAsync(ProductAttribute productAttribute)
    {
        await predefinedValueRepository.DeleteAsync(v => v.ProductAttributeId == productAttribute.Id);
        var mappingIds = mappingRepository.Table.Where(m => m.ProductAttributeId == productAttribute.Id).Select(m => m.Id);
        await valueRepository.DeleteAsync(v => mappingIds.Contains(v.ProductAttributeMappingId));
        await mappingRepository.DeleteAsync(m => m.ProductAttributeId == productAttribute.Id);
        await productAttributeRepository.DeleteAsync(productAttribute);
    }

    public Task InsertProductAttributeAsync(ProductAttribute productAttribute) => productAttributeRepository.InsertAsync(productAttribute);

    public Task UpdateProductAttributeAsync(ProductAttribute productAttribute) => productAttributeRepository.UpdateAsync(productAttribute);

    public Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId) => productAttributeRepository.GetByIdAsync(productAttributeId);

    public Task<IPagedList<ProductAttribute>> GetAllProductAttributesAsync(string productAttributeName = "", int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = productAttributeRepository.Table;
        if (!string.IsNullOrWhiteSpace(productAttributeName))
            query = query.Where(pa => pa.Name.Contains(productAttributeName));
        return query.OrderBy(pa => pa.Name).ThenBy(pa => pa.Id).ToPagedListAsync(pageIndex, pageSize);
    }

    public Task DeletePredefinedProductAttributeValueAsync(PredefinedProductAttributeValue ppav) => predefinedValueRepository.DeleteAsync(ppav);

    public Task InsertPredefinedProductAttributeValueAsync(PredefinedProductAttributeValue ppav) => predefinedValueRepository.InsertAsync(ppav);

    public Task UpdatePredefinedProductAttributeValueAsync(PredefinedProductAttributeValue ppav) => predefinedValueRepository.UpdateAsync(ppav);

    public Task<PredefinedProductAttributeValue> GetPredefinedProductAttributeValueByIdAsync(int id) => predefinedValueRepository.GetByIdAsync(id);

    public async Task<IList<PredefinedProductAttributeValue>> GetPredefinedProductAttributeValuesAsync(int productAttributeId) =>
        await predefinedValueRepository.Table.Where(v => v.ProductAttributeId == productAttributeId)
            .OrderBy(v => v.DisplayOrder).ThenBy(v => v.Id).ToListAsync();

    public Task InsertProductAttributeMappingAsync(ProductAttributeMapping productAttributeMapping) => mappingRepository.InsertAsync(productAttributeMapping);

    public Task UpdateProductAttributeMappingAsync(ProductAttributeMapping productAttributeMapping) => mappingRepository.UpdateAsync(productAttributeMapping);

    public Task<ProductAttributeMapping> GetProductAttributeMappingByIdAsync(int productAttributeMappingId) =>
        mappingRepository.GetByIdAsync(productAttributeMappingId);

    public async Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId) =>
        await mappingRepository.Table.Where(m => m.ProductId == productId).OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToListAsync();

    public Task InsertProductAttributeValueAsync(ProductAttributeValue productAttributeValue) => valueRepository.InsertAsync(productAttributeValue);

    public Task UpdateProductAttributeValueAsync(ProductAttributeValue productAttributeValue) => valueRepository.UpdateAsync(productAttributeValue);

    public async Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId) =>
        await valueRepository.Table.Where(v => v.ProductAttributeMappingId == productAttributeMappingId)
            .OrderBy(v => v.DisplayOrder).ThenBy(v => v.Id).ToListAsync();

    public Task InsertProductAttributeCombinationAsync(ProductAttributeCombination combination) => combinationRepository.InsertAsync(combination);

    public Task UpdateProductAttributeCombinationAsync(ProductAttributeCombination combination) => combinationRepository.UpdateAsync(combination);

    public async Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId) =>
        await combinationRepository.Table.Where(c => c.ProductId == productId).OrderBy(c => c.Id).ToListAsync();

    // Combination with exactly this SKU whose product is not deleted.
    public Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku)
    {
        if (string.IsNullOrEmpty(sku))
            return Task.FromResult<ProductAttributeCombination>(null);
        sku = sku.Trim();
        return (from c in combinationRepository.Table
                join p in productRepository.Table on c.ProductId equals p.Id
                where c.Sku == sku && !p.Deleted
                orderby c.Id
                select c).FirstOrDefaultAsync();
    }
}

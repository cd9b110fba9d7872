// Stand-in for nopCommerce's category services (Nop.Services.Catalog): only what the plug-in calls.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Data;
namespace Nop.Services.Catalog;

public interface ICategoryService
{
    Task DeleteCategoryAsync(Category category);
    Task InsertCategoryAsync(Category category);
    Task UpdateCategoryAsync(Category category);
    Task<Category> GetCategoryByIdAsync(int categoryId);
    Task InsertProductCategoryAsync(ProductCategory productCategory);
    Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
    Task InsertDiscountCategoryMappingAsync(DiscountCategoryMapping discountCategoryMapping);
    Task<DiscountCategoryMapping> GetDiscountAppliedToCategoryAsync(int categoryId, int discountId);
}

public interface ICategoryTemplateService
{
    Task<IList<CategoryTemplate>> GetAllCategoryTemplatesAsync();
}

public class CategoryService(IRepository<Category> categoryRepository, IRepository<ProductCategory> productCategoryRepository,
    IRepository<DiscountCategoryMapping> discountCategoryMappingRepository) : ICategoryService
{
    // Soft delete, as for every entity with a Deleted flag; sub-categories move up to the parent.
    public async Task DeleteCategoryAsync(Category category)
    {
        category.Deleted = true;
        await categoryRepository.UpdateAsync(category);
        // nopCommerce resets each subcategory's ParentCategoryId to 0, which makes it top-level.
        // This stub instead gives it the deleted category's own ParentCategoryId.
        foreach (var child in await categoryRepository.Table.Where(c => c.ParentCategoryId == category.Id).ToListAsync())
        {
            child.ParentCategoryId = category.ParentCategoryId;
            await categoryRepository.UpdateAsync(child);
        }
    }

    public Task InsertCategoryAsync(Category category) => categoryRepository.InsertAsync(category);

    public Task UpdateCategoryAsync(Category category) => categoryRepository.UpdateAsync(category);

    public Task<Category> GetCategoryByIdAsync(int categoryId) => categoryRepository.GetByIdAsync(categoryId);

    public Task InsertProductCategoryAsync(ProductCategory productCategory) => productCategoryRepository.InsertAsync(productCategory);

    /// <summary>
    /// With showHidden false, nopCommerce also drops categories the current customer may not see by
    /// ACL or store mapping. This stub checks only Deleted and Published.
    /// </summary>
    public async Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false) =>
        await (from pc in productCategoryRepository.Table
               join c in categoryRepository.Table on pc.CategoryId equals c.Id
               where pc.ProductId == productId && !c.Deleted && (showHidden || c.Published)
               orderby pc.DisplayOrder, pc.Id
               select pc).ToListAsync();

    public Task InsertDiscountCategoryMappingAsync(DiscountCategoryMapping discountCategoryMapping) =>
        discountCategoryMappingRepository.InsertAsync(discountCategoryMapping);

    public Task<DiscountCategoryMapping> GetDiscountAppliedToCategoryAsync(int categoryId, int discountId) =>
        discountCategoryMappingRepository.Table.FirstOrDefaultAsync(m => m.EntityId == categoryId && m.DiscountId == discountId);
}

public class CategoryTemplateService(IRepository<CategoryTemplate> categoryTemplateRepository) : ICategoryTemplateService
{
    public async Task<IList<CategoryTemplate>> GetAllCategoryTemplatesAsync() =>
        await categoryTemplateRepository.Table.OrderBy(t => t.DisplayOrder).ThenBy(t => t.Id).ToListAsync();
}

// Stand-in for nopCommerce's ITaxCategoryService (Nop.Services.Tax): only what the plug-in calls.
using Nop.Core.Domain.Tax;
using Nop.Data;
namespace Nop.Services.Tax;

public interface ITaxCategoryService
{
    Task DeleteTaxCategoryAsync(TaxCategory taxCategory);
    Task InsertTaxCategoryAsync(TaxCategory taxCategory);
    Task<TaxCategory> GetTaxCategoryByIdAsync(int taxCategoryId);
    Task<IList<TaxCategory>> GetAllTaxCategoriesAsync();
}

public class TaxCategoryService(IRepository<TaxCategory> taxCategoryRepository) : ITaxCategoryService
{
    public Task DeleteTaxCategoryAsync(TaxCategory taxCategory) => taxCategoryRepository.DeleteAsync(taxCategory);

    public Task InsertTaxCategoryAsync(TaxCategory taxCategory) => taxCategoryRepository.InsertAsync(taxCategory);

    public Task<TaxCategory> GetTaxCategoryByIdAsync(int taxCategoryId) => taxCategoryRepository.GetByIdAsync(taxCategoryId);

    public async Task<IList<TaxCategory>> GetAllTaxCategoriesAsync() =>
        await taxCategoryRepository.Table.OrderBy(tc => tc.DisplayOrder).ThenBy(tc => tc.Id).ToListAsync();
}

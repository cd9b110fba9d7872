// Stand-in for nopCommerce's IDiscountService (Nop.Services.Discounts): only what the plug-in calls.
using Nop.Core.Domain.Discounts;
using Nop.Data;
namespace Nop.Services.Discounts;

public interface IDiscountService
{
    Task DeleteDiscountAsync(Discount discount);
    Task InsertDiscountAsync(Discount discount);
    Task UpdateDiscountAsync(Discount discount);
    Task<Discount> GetDiscountByIdAsync(int discountId);
    Task InsertDiscountUsageHistoryAsync(DiscountUsageHistory discountUsageHistory);
}

public class DiscountService(IRepository<Discount> discountRepository, IRepository<DiscountUsageHistory> usageHistoryRepository,
    IRepository<DiscountCategoryMapping> categoryMappingRepository, IRepository<DiscountProductMapping> productMappingRepository) : IDiscountService
{
    // Its category/product mappings and usage history go with the discount.
    public async Task DeleteDiscountAsync(Discount discount)
    {
        await categoryMappingRepository.DeleteAsync(m => m.DiscountId == discount.Id);
        await productMappingRepository.DeleteAsync(m => m.DiscountId == discount.Id);
        await usageHistoryRepository.DeleteAsync(h => h.DiscountId == discount.Id);
        await discountRepository.DeleteAsync(discount);
    }

    public Task InsertDiscountAsync(Discount discount) => discountRepository.InsertAsync(discount);

    public Task UpdateDiscountAsync(Discount discount) => discountRepository.UpdateAsync(discount);

    public Task<Discount> GetDiscountByIdAsync(int discountId) => discountRepository.GetByIdAsync(discountId);

    public Task InsertDiscountUsageHistoryAsync(DiscountUsageHistory discountUsageHistory) => usageHistoryRepository.InsertAsync(discountUsageHistory);
}

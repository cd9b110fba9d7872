// Stand-in for nopCommerce's IRewardPointService and IShoppingCartService (Nop.Services.Orders): only what the plug-in calls.
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Data;
namespace Nop.Services.Orders;

public interface IRewardPointService
{
    Task<int> AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "");
    Task UpdateRewardPointsHistoryEntryAsync(RewardPointsHistory rewardPointsHistory);
    Task DeleteRewardPointsHistoryEntryAsync(RewardPointsHistory rewardPointsHistory);
    Task<RewardPointsHistory> GetRewardPointsHistoryEntryByIdAsync(int rewardPointsHistoryId);
    Task<IPagedList<RewardPointsHistory>> GetRewardPointsHistoryAsync(int customerId = 0, int? storeId = null,
        bool showNotActivated = false, int pageIndex = 0, int pageSize = int.MaxValue);
}

// Taken by the customer registration service's constructor only.
public interface IShoppingCartService
{
}

public class ShoppingCartService : IShoppingCartService
{
}

public class RewardPointService(IRepository<RewardPointsHistory> rewardPointsHistoryRepository) : IRewardPointService
{
    // New entry with the customer's balance in the store after it; returns its Id.
    public async Task<int> AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "")
    {
        var now = DateTime.UtcNow;
        // Sums only this store's entries dated up to now, while nopCommerce's balance counts every
        // store when its reward points settings accumulate points across stores.
        var balance = (await rewardPointsHistoryRepository.Table
            .Where(h => h.CustomerId == customer.Id && h.StoreId == storeId && h.CreatedOnUtc <= now).Select(h => h.Points).ToListAsync()).Sum();
        var entry = new RewardPointsHistory
        {
            CustomerId = customer.Id,
            StoreId = storeId,
            Points = points,
            PointsBalance = balance + points,
            Message = message,
            CreatedOnUtc = now
        };
        await rewardPointsHistoryRepository.InsertAsync(entry);
        return entry.Id;
    }

    public Task UpdateRewardPointsHistoryEntryAsync(RewardPointsHistory rewardPointsHistory) => rewardPointsHistoryRepository.UpdateAsync(rewardPointsHistory);

    public Task DeleteRewardPointsHistoryEntryAsync(RewardPointsHistory rewardPointsHistory) => rewardPointsHistoryRepository.DeleteAsync(rewardPointsHistory);

    public Task<RewardPointsHistory> GetRewardPointsHistoryEntryByIdAsync(int rewardPointsHistoryId) =>
        rewardPointsHistoryRepository.GetByIdAsync(rewardPointsHistoryId);

    // Newest first; entries dated in the future only with showNotActivated.
    public Task<IPagedList<RewardPointsHistory>> GetRewardPointsHistoryAsync(int customerId = 0, int? storeId = null,
        bool showNotActivated = false, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var now = DateTime.UtcNow;
        var query = rewardPointsHistoryRepository.Table;
        if (customerId > 0)
            query = query.Where(h => h.CustomerId == customerId);
        // This filter applies whenever a store is given, even where nopCommerce would skip it
        // because points accumulate across all stores.
        if (storeId.HasValue)
            query = query.Where(h => h.StoreId == storeId.Value);
        if (!showNotActivated)
            query = query.Where(h => h.CreatedOnUtc <= now);
        return query.OrderByDescending(h => h.CreatedOnUtc).ThenByDescending(h => h.Id).ToPagedListAsync(pageIndex, pageSize);
    }
}

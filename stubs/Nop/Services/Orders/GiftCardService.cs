// Stand-in for nopCommerce's IGiftCardService (Nop.Services.Orders): only what the plug-in calls.
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;
namespace Nop.Services.Orders;

public interface IGiftCardService
{
    Task DeleteGiftCardAsync(GiftCard giftCard);
    Task InsertGiftCardAsync(GiftCard giftCard);
    Task UpdateGiftCardAsync(GiftCard giftCard);
    Task<GiftCard> GetGiftCardByIdAsync(int giftCardId);
    Task<IPagedList<GiftCard>> GetAllGiftCardsAsync(string giftCardCouponCode = null, int pageIndex = 0, int pageSize = int.MaxValue);
    Task InsertGiftCardUsageHistoryAsync(GiftCardUsageHistory giftCardUsageHistory);
}

public class GiftCardService(IRepository<GiftCard> giftCardRepository, IRepository<GiftCardUsageHistory> usageHistoryRepository) : IGiftCardService
{
    public async Task DeleteGiftCardAsync(GiftCard giftCard)
    {
        await usageHistoryRepository.DeleteAsync(h => h.GiftCardId == giftCard.Id);
        await giftCardRepository.DeleteAsync(giftCard);
    }

    public Task InsertGiftCardAsync(GiftCard giftCard) => giftCardRepository.InsertAsync(giftCard);

    public Task UpdateGiftCardAsync(GiftCard giftCard) => giftCardRepository.UpdateAsync(giftCard);

    public Task<GiftCard> GetGiftCardByIdAsync(int giftCardId) => giftCardRepository.GetByIdAsync(giftCardId);

    // Exact coupon code; TotalCount is the number of all matches.
    public Task<IPagedList<GiftCard>> GetAllGiftCardsAsync(string giftCardCouponCode = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = giftCardRepository.Table;
        if (!string.IsNullOrWhiteSpace(giftCardCouponCode))
            query = query.Where(gc => gc.GiftCardCouponCode == giftCardCouponCode);
        return query.OrderByDescending(gc => gc.CreatedOnUtc).ThenByDescending(gc => gc.Id).ToPagedListAsync(pageIndex, pageSize);
    }

    public Task InsertGiftCardUsageHistoryAsync(GiftCardUsageHistory giftCardUsageHistory) => usageHistoryRepository.InsertAsync(giftCardUsageHistory);
}

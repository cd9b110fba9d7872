// Stand-in for nopCommerce's IReturnRequestService (Nop.Services.Orders): only what the plug-in calls.
using Nop.Core.Domain.Orders;
using Nop.Data;
namespace Nop.Services.Orders;

public interface IReturnRequestService
{
    Task DeleteReturnRequestAsync(ReturnRequest returnRequest);
    Task InsertReturnRequestAsync(ReturnRequest returnRequest);
    Task UpdateReturnRequestAsync(ReturnRequest returnRequest);
    Task<ReturnRequest> GetReturnRequestByIdAsync(int returnRequestId);
    Task DeleteReturnRequestActionAsync(ReturnRequestAction returnRequestAction);
    Task InsertReturnRequestActionAsync(ReturnRequestAction returnRequestAction);
    Task<ReturnRequestAction> GetReturnRequestActionByIdAsync(int returnRequestActionId);
    Task<IList<ReturnRequestAction>> GetAllReturnRequestActionsAsync();
    Task DeleteReturnRequestReasonAsync(ReturnRequestReason returnRequestReason);
    Task InsertReturnRequestReasonAsync(ReturnRequestReason returnRequestReason);
    Task<ReturnRequestReason> GetReturnRequestReasonByIdAsync(int returnRequestReasonId);
    Task<IList<ReturnRequestReason>> GetAllReturnRequestReasonsAsync();
}

public class ReturnRequestService(IRepository<ReturnRequest> returnRequestRepository,
    IRepository<ReturnRequestAction> actionRepository, IRepository<ReturnRequestReason> reasonRepository) : IReturnRequestService
{
    public Task DeleteReturnRequestAsync(ReturnRequest returnRequest) => returnRequestRepository.DeleteAsync(returnRequest);

    public Task InsertReturnRequestAsync(ReturnRequest returnRequest) => returnRequestRepository.InsertAsync(returnRequest);

    public Task UpdateReturnRequestAsync(ReturnRequest returnRequest) => returnRequestRepository.UpdateAsync(returnRequest);

    public Task<ReturnRequest> GetReturnRequestByIdAsync(int returnRequestId) => returnRequestRepository.GetByIdAsync(returnRequestId);

    public Task DeleteReturnRequestActionAsync(ReturnRequestAction returnRequestAction) => actionRepository.DeleteAsync(returnRequestAction);

    public Task InsertReturnRequestActionAsync(ReturnRequestAction returnRequestAction) => actionRepository.InsertAsync(returnRequestAction);

    public Task<ReturnRequestAction> GetReturnRequestActionByIdAsync(int returnRequestActionId) => actionRepository.GetByIdAsync(returnRequestActionId);

    /// <summary>
    /// Each call reads the table afresh, as does the reason list below, whereas nopCommerce caches
    /// both lists.
    /// </summary>
    public async Task<IList<ReturnRequestAction>> GetAllReturnRequestActionsAsync() =>
        await actionRepository.Table.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToListAsync();

    public Task DeleteReturnRequestReasonAsync(ReturnRequestReason returnRequestReason) => reasonRepository.DeleteAsync(returnRequestReason);

    public Task InsertReturnRequestReasonAsync(ReturnRequestReason returnRequestReason) => reasonRepository.InsertAsync(returnRequestReason);

    public Task<ReturnRequestReason> GetReturnRequestReasonByIdAsync(int returnRequestReasonId) => reasonRepository.GetByIdAsync(returnRequestReasonId);

    public async Task<IList<ReturnRequestReason>> GetAllReturnRequestReasonsAsync() =>
        await reasonRepository.Table.OrderBy(r => r.DisplayOrder).ThenBy(r => r.Id).ToListAsync();
}

// Stand-in for nopCommerce's Nop.Core.IStoreContext: the current store and the admin's store scope.
using Nop.Core.Domain.Stores;

namespace Nop.Core;

public interface IStoreContext
{
    Task<Store> GetCurrentStoreAsync();

    /// <summary>0 = all stores</summary>
    Task<int> GetActiveStoreScopeConfigurationAsync();
}

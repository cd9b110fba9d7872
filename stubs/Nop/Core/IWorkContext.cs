// Stand-in for nopCommerce's Nop.Core.IWorkContext: the customer of the current request.
using Nop.Core.Domain.Customers;

namespace Nop.Core;

public interface IWorkContext
{
    Task<Customer> GetCurrentCustomerAsync();
}

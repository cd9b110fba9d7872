// Stand-in for nopCommerce's ICustomerService (Nop.Services.Customers): only what the plug-in calls.
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Data;
namespace Nop.Services.Customers;

public interface ICustomerService
{
    Task InsertCustomerAsync(Customer customer);
    Task UpdateCustomerAsync(Customer customer);
    Task DeleteCustomerAsync(Customer customer);
    Task<Customer> InsertGuestCustomerAsync();
    Task<Customer> GetCustomerByIdAsync(int customerId);
    Task<Customer> GetCustomerByEmailAsync(string email);
    Task<Customer> GetCustomerByUsernameAsync(string username);
    Task InsertCustomerPasswordAsync(CustomerPassword customerPassword);
    Task<CustomerPassword> GetCurrentPasswordAsync(int customerId);
    Task InsertCustomerAddressAsync(Customer customer, Address address);
    Task RemoveCustomerAddressAsync(Customer customer, Address address);
    Task<IList<Address>> GetAddressesByCustomerIdAsync(int customerId);
    Task InsertCustomerRoleAsync(CustomerRole customerRole);
    Task UpdateCustomerRoleAsync(CustomerRole customerRole);
    Task DeleteCustomerRoleAsync(CustomerRole customerRole);
    Task<CustomerRole> GetCustomerRoleByIdAsync(int customerRoleId);
    Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName);
    Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false);
    Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping);
    Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role);
    Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false);
    Task<bool> IsAdminAsync(Customer customer, bool onlyActiveCustomerRoles = true);
    Task<bool> IsRegisteredAsync(Customer customer, bool onlyActiveCustomerRoles = true);
}

public class CustomerService(IRepository<Customer> customerRepository, IRepository<CustomerPassword> customerPasswordRepository,
    IRepository<CustomerAddressMapping> customerAddressMappingRepository, IRepository<Address> addressRepository,
    IRepository<CustomerRole> customerRoleRepository, IRepository<CustomerCustomerRoleMapping> customerRoleMappingRepository) : ICustomerService
{
    public Task InsertCustomerAsync(Customer customer) => customerRepository.InsertAsync(customer);

    public Task UpdateCustomerAsync(Customer customer) => customerRepository.UpdateAsync(customer);

    public Task DeleteCustomerAsync(Customer customer)
    {
        if (customer.IsSystemAccount)
            throw new NopException($"System customer account ({customer.SystemName}) could not be deleted");
        // nopCommerce also appends a "-DELETED" suffix to email and username when
        // CustomerSettings.SuffixDeletedCustomers is on; this stub takes no settings and only sets
        // the flag.
        customer.Deleted = true;
        return customerRepository.UpdateAsync(customer);
    }

    // A new active customer in the Guests role.
    public async Task<Customer> InsertGuestCustomerAsync()
    {
        var guestRole = await GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.GuestsRoleName)
            ?? throw new NopException("'Guests' role could not be loaded");
        var customer = new Customer { CustomerGuid = Guid.NewGuid(), Active = true, CreatedOnUtc = DateTime.UtcNow, LastActivityDateUtc = DateTime.UtcNow };
        await customerRepository.InsertAsync(customer);
        await AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = guestRole.Id });
        return customer;
    }

    public Task<Customer> GetCustomerByIdAsync(int customerId) => customerRepository.GetByIdAsync(customerId);

    // Deleted customers are found too.
    public Task<Customer> GetCustomerByEmailAsync(string email) => string.IsNullOrWhiteSpace(email)
        ? Task.FromResult<Customer>(null)
        : customerRepository.Table.Where(c => c.Email == email).OrderBy(c => c.Id).FirstOrDefaultAsync();

    public Task<Customer> GetCustomerByUsernameAsync(string username) => string.IsNullOrWhiteSpace(username)
        ? Task.FromResult<Customer>(null)
        : customerRepository.Table.Where(c => c.Username == username).OrderBy(c => c.Id).FirstOrDefaultAsync();

    public Task InsertCustomerPasswordAsync(CustomerPassword customerPassword) => customerPasswordRepository.InsertAsync(customerPassword);

    // The newest password of the customer, null when there is none.
    public Task<CustomerPassword> GetCurrentPasswordAsync(int customerId) => customerId == 0
        ? Task.FromResult<CustomerPassword>(null)
        : customerPasswordRepository.Table.Where(p => p.CustomerId == customerId)
            .OrderByDescending(p => p.CreatedOnUtc).ThenByDescending(p => p.Id).FirstOrDefaultAsync();

    public async Task InsertCustomerAddressAsync(Customer customer, Address address)
    {
        if (!await customerAddressMappingRepository.Table.AnyAsync(m => m.CustomerId == customer.Id && m.AddressId == address.Id))
            await customerAddressMappingRepository.InsertAsync(new CustomerAddressMapping { CustomerId = customer.Id, AddressId = address.Id });
    }

    // Unlinks the address; it stops being the customer's billing/shipping address.
    public async Task RemoveCustomerAddressAsync(Customer customer, Address address)
    {
        await customerAddressMappingRepository.DeleteAsync(m => m.CustomerId == customer.Id && m.AddressId == address.Id);
        if (customer.BillingAddressId != address.Id && customer.ShippingAddressId != address.Id)
            return;
        if (customer.BillingAddressId == address.Id)
            customer.BillingAddressId = null;
        if (customer.ShippingAddressId == address.Id)
            customer.ShippingAddressId = null;
        await customerRepository.UpdateAsync(customer);
    }

    public async Task<IList<Address>> GetAddressesByCustomerIdAsync(int customerId) =>
        await (from a in addressRepository.Table
               join m in customerAddressMappingRepository.Table on a.Id equals m.AddressId
               where m.CustomerId == customerId
               orderby a.Id
               select a).ToListAsync();

    public Task InsertCustomerRoleAsync(CustomerRole customerRole) => customerRoleRepository.InsertAsync(customerRole);

    public Task UpdateCustomerRoleAsync(CustomerRole customerRole) => customerRoleRepository.UpdateAsync(customerRole);

    public async Task DeleteCustomerRoleAsync(CustomerRole customerRole)
    {
        if (customerRole.IsSystemRole)
            throw new NopException("System role could not be deleted");
        await customerRoleMappingRepository.DeleteAsync(m => m.CustomerRoleId == customerRole.Id);
        await customerRoleRepository.DeleteAsync(customerRole);
    }

    public Task<CustomerRole> GetCustomerRoleByIdAsync(int customerRoleId) => customerRoleRepository.GetByIdAsync(customerRoleId);

    // Case-insensitive.
    public Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName)
    {
        if (string.IsNullOrWhiteSpace(systemName))
            return Task.FromResult<CustomerRole>(null);
        var name = systemName.Trim().ToLowerInvariant();
        return customerRoleRepository.Table.Where(r => r.SystemName.ToLower() == name).OrderBy(r => r.Id).FirstOrDefaultAsync();
    }

    public async Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false) =>
        await customerRoleRepository.Table.Where(r => showHidden || r.Active).OrderBy(r => r.Name).ThenBy(r => r.Id).ToListAsync();

    public Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping) => customerRoleMappingRepository.InsertAsync(roleMapping);

    public Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role) =>
        customerRoleMappingRepository.DeleteAsync(m => m.CustomerId == customer.Id && m.CustomerRoleId == role.Id);

    public async Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false) =>
        (await (from r in customerRoleRepository.Table
                join m in customerRoleMappingRepository.Table on r.Id equals m.CustomerRoleId
                where m.CustomerId == customer.Id && (showHidden || r.Active)
                select r.Id).ToListAsync()).ToArray();

    public Task<bool> IsAdminAsync(Customer customer, bool onlyActiveCustomerRoles = true) =>
        IsInCustomerRoleAsync(customer, NopCustomerDefaults.AdministratorsRoleName, onlyActiveCustomerRoles);

    public Task<bool> IsRegisteredAsync(Customer customer, bool onlyActiveCustomerRoles = true) =>
        IsInCustomerRoleAsync(customer, NopCustomerDefaults.RegisteredRoleName, onlyActiveCustomerRoles);

    /// <summary>
    /// A null customer or an empty system name gets no argument check here, unlike nopCommerce,
    /// which throws ArgumentNullException for either.
    /// </summary>
    protected Task<bool> IsInCustomerRoleAsync(Customer customer, string systemName, bool onlyActiveCustomerRoles) =>
        (from r in customerRoleRepository.Table
         join m in customerRoleMappingRepository.Table on r.Id equals m.CustomerRoleId
         where m.CustomerId == customer.Id && r.SystemName == systemName && (!onlyActiveCustomerRoles || r.Active)
         select r).AnyAsync();
}

// Stand-in for nopCommerce's Nop.Services.Common.IAddressService: addresses over their table.
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common;

public interface IAddressService
{
    Task<Address> GetAddressByIdAsync(int addressId);

    Task InsertAddressAsync(Address address);

    Task UpdateAddressAsync(Address address);

    Task DeleteAddressAsync(Address address);
}

public class AddressService : IAddressService
{
    protected readonly IRepository<Address> _addressRepository;

    public AddressService(IRepository<Address> addressRepository)
    {
        _addressRepository = addressRepository;
    }

    public virtual async Task<Address> GetAddressByIdAsync(int addressId) => await _addressRepository.GetByIdAsync(addressId);

    public virtual async Task InsertAddressAsync(Address address)
    {
        // Unlike nopCommerce, this stub keeps a CreatedOnUtc that is already set, and it does not
        // turn a CountryId or StateProvinceId of 0 into null.
        if (address.CreatedOnUtc == default)
            address.CreatedOnUtc = DateTime.UtcNow;
        await _addressRepository.InsertAsync(address);
    }

    public virtual async Task UpdateAddressAsync(Address address) => await _addressRepository.UpdateAsync(address);

    public virtual async Task DeleteAddressAsync(Address address) => await _addressRepository.DeleteAsync(address);
}

// Stand-in for nopCommerce's Nop.Services.Security: permission checks over roles (administrators hold every permission, no other role holds any) and password hashing/encryption.
using System.Security.Cryptography;
using System.Text;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Security;

public interface IPermissionService
{
    /// <summary>Whether the current customer holds the permission</summary>
    Task<bool> AuthorizeAsync(string permissionSystemName);

    Task<bool> AuthorizeAsync(string permissionSystemName, int customerRoleId);
}

public interface IEncryptionService
{
    string CreateSaltKey(int size);

    string CreatePasswordHash(string password, string saltkey, string passwordFormat);

    string EncryptText(string plainText);
}

public class PermissionService : IPermissionService
{
    protected readonly IWorkContext _workContext;
    protected readonly IRepository<CustomerRole> _customerRoleRepository;
    protected readonly IRepository<CustomerCustomerRoleMapping> _customerRoleMappingRepository;

    public PermissionService(IWorkContext workContext,
        IRepository<CustomerRole> customerRoleRepository,
        IRepository<CustomerCustomerRoleMapping> customerRoleMappingRepository)
    {
        _workContext = workContext;
        _customerRoleRepository = customerRoleRepository;
        _customerRoleMappingRepository = customerRoleMappingRepository;
    }

    public virtual async Task<bool> AuthorizeAsync(string permissionSystemName)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (customer is null || string.IsNullOrEmpty(permissionSystemName))
            return false;

        var roleIds = await _customerRoleMappingRepository.Table.Where(m => m.CustomerId == customer.Id).Select(m => m.CustomerRoleId).ToListAsync();
        foreach (var roleId in roleIds)
            if (await AuthorizeAsync(permissionSystemName, roleId))
                return true;

        return false;
    }

    public virtual async Task<bool> AuthorizeAsync(string permissionSystemName, int customerRoleId)
    {
        var role = await _customerRoleRepository.GetByIdAsync(customerRoleId);
        return role is not null && role.Active && !string.IsNullOrEmpty(permissionSystemName)
            && role.SystemName == NopCustomerDefaults.AdministratorsRoleName;
    }
}

public class EncryptionService : IEncryptionService
{
    protected const string EncryptionKey = "stand-in-encryption-key";

    public virtual string CreateSaltKey(int size) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(size));

    public virtual string CreatePasswordHash(string password, string saltkey, string passwordFormat)
    {
        var data = Encoding.UTF8.GetBytes(string.Concat(password, saltkey));
        var hash = (passwordFormat ?? "SHA512").ToUpperInvariant() switch
        {
            "SHA1" => SHA1.HashData(data),
            "SHA256" => SHA256.HashData(data),
            "SHA384" => SHA384.HashData(data),
            "SHA512" => SHA512.HashData(data),
            "MD5" => MD5.HashData(data),
            _ => throw new ArgumentException($"Unknown hash algorithm '{passwordFormat}'", nameof(passwordFormat))
        };

        return Convert.ToHexString(hash);
    }

    /// <summary>Key and IV both come from the key text, so equal texts encrypt equally (the login check compares cipher texts).</summary>
    protected static Aes CreateAes()
    {
        var keyBytes = Encoding.UTF8.GetBytes(EncryptionKey);
        var aes = Aes.Create();
        aes.Key = SHA256.HashData(keyBytes);
        aes.IV = MD5.HashData(keyBytes);
        return aes;
    }

    /// <summary>
    /// The key is the constant above. nopCommerce's EncryptText takes an optional private key
    /// argument and otherwise reads its key from the security settings.
    /// </summary>
    public virtual string EncryptText(string plainText)
    {
        if (string.IsNullOrEmpty(plainText))
            return plainText;

        using var aes = CreateAes();
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV));
    }
}

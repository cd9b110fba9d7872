// Stand-in for nopCommerce's Nop.Core.Domain.Customers types used by the plug-in.
using Nop.Core.Configuration;
namespace Nop.Core.Domain.Customers;

public class Customer : BaseEntity
{
    public DateTime CreatedOnUtc { get; set; }
    public DateTime LastActivityDateUtc { get; set; }
    public DateTime? CannotLoginUntilDateUtc { get; set; }
    public Guid CustomerGuid { get; set; }
    public bool Active { get; set; }
    public bool Deleted { get; set; }
    public bool HasShoppingCartItems { get; set; }
    public bool IsSystemAccount { get; set; }
    public bool MustChangePassword { get; set; }
    public int CountryId { get; set; }
    public int FailedLoginAttempts { get; set; }
    public int RegisteredInStoreId { get; set; }
    public int StateProvinceId { get; set; }
    public int? BillingAddressId { get; set; }
    public int? LanguageId { get; set; }
    public int? ShippingAddressId { get; set; }
    public string AdminComment { get; set; }
    public string City { get; set; }
    public string Company { get; set; }
    public string Email { get; set; }
    public string Fax { get; set; }
    public string FirstName { get; set; }
    public string LastIpAddress { get; set; }
    public string LastName { get; set; }
    public string Phone { get; set; }
    public string StreetAddress { get; set; }
    public string StreetAddress2 { get; set; }
    public string Username { get; set; }
    public string ZipPostalCode { get; set; }
    public string SystemName { get; set; }
}

public class CustomerAddressMapping : BaseEntity
{
    public int CustomerId { get; set; }
    public int AddressId { get; set; }
}

public class CustomerCustomerRoleMapping : BaseEntity
{
    public int CustomerId { get; set; }
    public int CustomerRoleId { get; set; }
}

public class CustomerPassword : BaseEntity
{
    public int PasswordFormatId { get; set; }
    public PasswordFormat PasswordFormat { get => (PasswordFormat)PasswordFormatId; set => PasswordFormatId = (int)value; }
    public DateTime CreatedOnUtc { get; set; }
    public int CustomerId { get; set; }
    public string Password { get; set; }
    public string PasswordSalt { get; set; }
}

public class CustomerRole : BaseEntity
{
    public bool Active { get; set; }
    public bool EnablePasswordLifetime { get; set; }
    public bool FreeShipping { get; set; }
    public bool IsSystemRole { get; set; }
    public bool TaxExempt { get; set; }
    public string Name { get; set; }
    public string SystemName { get; set; }
}

/// <summary>
/// In this stub the Hashed format and "SHA512" come from property initializers. nopCommerce's class
/// has no initializers and takes these values from stored settings.
/// </summary>
public class CustomerSettings : ISettings
{
    public PasswordFormat DefaultPasswordFormat { get; set; } = PasswordFormat.Hashed;
    public bool UsernamesEnabled { get; set; }
    public string HashedPasswordFormat { get; set; } = "SHA512";
}

public static partial class NopCustomerDefaults
{
    public static string AdministratorsRoleName => "Administrators";
    public static string ForumModeratorsRoleName => "ForumModerators";
    public static string GuestsRoleName => "Guests";
    public static string PasswordRecoveryTokenAttribute => "PasswordRecoveryToken";
    public static string PasswordRecoveryTokenDateGeneratedAttribute => "PasswordRecoveryTokenDateGenerated";
    public static string RegisteredRoleName => "Registered";
    public static string VendorsRoleName => "Vendors";
}

/// <summary>
/// nopCommerce numbers Clear 0, Hashed 1 and Encrypted 2. A PasswordFormatId of 1 saved there
/// matches no member here.
/// </summary>
public enum PasswordFormat
{
    Clear = 10,
    Encrypted = 20,
    Hashed = 30
}

public class RewardPointsSettings : ISettings
{
    public bool Enabled { get; set; } = true;
}

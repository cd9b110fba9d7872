// Stand-in for nopCommerce's customer registration service (Nop.Services.Customers): the login check only.
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Services.Authentication;
using Nop.Services.Authentication.MultiFactor;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
namespace Nop.Services.Customers;

public enum CustomerLoginResults
{
    Successful = 1,
    CustomerNotExist = 2,
    WrongPassword = 3,
    NotActive = 4,
    Deleted = 5,
    NotRegistered = 6,
    LockedOut = 7
}

public static class NopCustomerServicesDefaults
{
    public static int PasswordSaltKeySize => 5;
}

public interface ICustomerRegistrationService
{
    Task<CustomerLoginResults> ValidateCustomerAsync(string usernameOrEmail, string password);
}

public class CustomerRegistrationService : ICustomerRegistrationService
{
    protected readonly CustomerSettings _customerSettings;
    protected readonly ICustomerService _customerService;
    protected readonly IEncryptionService _encryptionService;
    protected readonly IGenericAttributeService _genericAttributeService;

    // The services the stand-in does not use are taken to keep the constructor of the original.
    public CustomerRegistrationService(CustomerSettings customerSettings, IActionContextAccessor actionContextAccessor,
        IAuthenticationService authenticationService, ICustomerActivityService customerActivityService,
        ICustomerService customerService, IEncryptionService encryptionService, IEventPublisher eventPublisher,
        IGenericAttributeService genericAttributeService, ILocalizationService localizationService,
        IMultiFactorAuthenticationPluginManager multiFactorAuthenticationPluginManager,
        INewsLetterSubscriptionService newsLetterSubscriptionService, INotificationService notificationService,
        IPermissionService permissionService, IRewardPointService rewardPointService, IShoppingCartService shoppingCartService,
        IStoreContext storeContext, IUrlHelperFactory urlHelperFactory, IWorkContext workContext,
        IWorkflowMessageService workflowMessageService, RewardPointsSettings rewardPointsSettings)
    {
        _customerSettings = customerSettings;
        _customerService = customerService;
        _encryptionService = encryptionService;
        _genericAttributeService = genericAttributeService;
    }

    protected bool PasswordsMatch(CustomerPassword customerPassword, string enteredPassword)
    {
        if (customerPassword == null || string.IsNullOrEmpty(enteredPassword))
            return false;
        var saved = customerPassword.PasswordFormat switch
        {
            PasswordFormat.Clear => enteredPassword,
            PasswordFormat.Encrypted => _encryptionService.EncryptText(enteredPassword),
            PasswordFormat.Hashed => _encryptionService.CreatePasswordHash(enteredPassword, customerPassword.PasswordSalt, _customerSettings.HashedPasswordFormat),
            _ => null
        };
        return saved != null && saved == customerPassword.Password;
    }

    public virtual async Task<CustomerLoginResults> ValidateCustomerAsync(string usernameOrEmail, string password)
    {
        var customer = _customerSettings.UsernamesEnabled
            ? await _customerService.GetCustomerByUsernameAsync(usernameOrEmail)
            : await _customerService.GetCustomerByEmailAsync(usernameOrEmail);
        if (customer == null)
            return CustomerLoginResults.CustomerNotExist;
        if (customer.Deleted)
            return CustomerLoginResults.Deleted;
        if (!customer.Active)
            return CustomerLoginResults.NotActive;
        if (!await _customerService.IsRegisteredAsync(customer))
            return CustomerLoginResults.NotRegistered;
        if (customer.CannotLoginUntilDateUtc > DateTime.UtcNow)
            return CustomerLoginResults.LockedOut;

        if (!PasswordsMatch(await _customerService.GetCurrentPasswordAsync(customer.Id), password))
        {
            // A wrong password only raises the failure count here. nopCommerce also sets
            // CannotLoginUntilDateUtc and resets the count once FailedPasswordAllowedAttempts
            // (when above 0) is reached, which this stub never does.
            customer.FailedLoginAttempts++;
            await _customerService.UpdateCustomerAsync(customer);
            return CustomerLoginResults.WrongPassword;
        }

        // On success nopCommerce also records LastLoginDateUtc and clears RequireReLogin; this
        // stub only resets the failure count and the lockout.
        customer.FailedLoginAttempts = 0;
        customer.CannotLoginUntilDateUtc = null;
        await _customerService.UpdateCustomerAsync(customer);
        return CustomerLoginResults.Successful;
    }
}

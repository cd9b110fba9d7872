using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Services.Authentication;
using Nop.Services.Authentication.MultiFactor;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using System.Globalization;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

public class OpenCartCustomerRegistrationService : CustomerRegistrationService
{
    public OpenCartCustomerRegistrationService(CustomerSettings customerSettings, IActionContextAccessor actionContextAccessor,
        IAuthenticationService authenticationService, ICustomerActivityService customerActivityService,
        ICustomerService customerService, IEncryptionService encryptionService, IEventPublisher eventPublisher,
        IGenericAttributeService genericAttributeService, ILocalizationService localizationService,
        IMultiFactorAuthenticationPluginManager multiFactorAuthenticationPluginManager,
        INewsLetterSubscriptionService newsLetterSubscriptionService, INotificationService notificationService,
        IPermissionService permissionService, IRewardPointService rewardPointService, IShoppingCartService shoppingCartService,
        IStoreContext storeContext, IUrlHelperFactory urlHelperFactory, IWorkContext workContext,
        IWorkflowMessageService workflowMessageService, RewardPointsSettings rewardPointsSettings)
        : base(customerSettings, actionContextAccessor, authenticationService, customerActivityService,
            customerService, encryptionService, eventPublisher, genericAttributeService, localizationService,
            multiFactorAuthenticationPluginManager, newsLetterSubscriptionService, notificationService,
            permissionService, rewardPointService, shoppingCartService, storeContext, urlHelperFactory,
            workContext, workflowMessageService, rewardPointsSettings) { }

    protected virtual async Task DeleteLegacyPasswordAsync(Customer customer)
    {
        foreach (var key in new[]
        {
            OpenCartMigrationDefaults.PasswordHashAttribute,
            OpenCartMigrationDefaults.PasswordSaltAttribute,
            OpenCartMigrationDefaults.PasswordSchemeAttribute,
            OpenCartMigrationDefaults.PasswordImportedUtcAttribute
        }) await _genericAttributeService.SaveAttributeAsync<string>(customer, key, null);
    }

    protected virtual async Task ReplaceLegacyPasswordAsync(Customer customer, string password)
    {
        var current = new CustomerPassword
        {
            CustomerId = customer.Id,
            PasswordFormat = _customerSettings.DefaultPasswordFormat,
            CreatedOnUtc = DateTime.UtcNow
        };

        switch (_customerSettings.DefaultPasswordFormat)
        {
            case PasswordFormat.Clear:
                current.Password = password;
                break;
            case PasswordFormat.Encrypted:
                current.Password = _encryptionService.EncryptText(password);
                break;
            case PasswordFormat.Hashed:
                var salt = _encryptionService.CreateSaltKey(
                    Nop.Services.Customers.NopCustomerServicesDefaults.PasswordSaltKeySize);
                current.PasswordSalt = salt;
                current.Password = _encryptionService.CreatePasswordHash(password, salt, _customerSettings.HashedPasswordFormat);
                break;
        }

        await _customerService.InsertCustomerPasswordAsync(current);
        await DeleteLegacyPasswordAsync(customer);
        customer.FailedLoginAttempts = 0;
        customer.CannotLoginUntilDateUtc = null;
        await _customerService.UpdateCustomerAsync(customer);
    }

    public override async Task<CustomerLoginResults> ValidateCustomerAsync(string usernameOrEmail, string password)
    {
        var result = await base.ValidateCustomerAsync(usernameOrEmail, password);
        if (result != CustomerLoginResults.WrongPassword || string.IsNullOrEmpty(password)) return result;

        var customer = _customerSettings.UsernamesEnabled
            ? await _customerService.GetCustomerByUsernameAsync(usernameOrEmail)
            : await _customerService.GetCustomerByEmailAsync(usernameOrEmail);
        if (customer == null) return result;

        var scheme = await _genericAttributeService.GetAttributeAsync<string>(customer,
            OpenCartMigrationDefaults.PasswordSchemeAttribute);
        if (string.IsNullOrEmpty(scheme)) return result;

        var imported = await _genericAttributeService.GetAttributeAsync<string>(customer,
            OpenCartMigrationDefaults.PasswordImportedUtcAttribute);
        var current = await _customerService.GetCurrentPasswordAsync(customer.Id);

        if (!DateTime.TryParse(imported, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var importedUtc)
            || (current != null && current.CreatedOnUtc > importedUtc))
        {
            await DeleteLegacyPasswordAsync(customer);
            return result;
        }

        var hash = await _genericAttributeService.GetAttributeAsync<string>(customer,
            OpenCartMigrationDefaults.PasswordHashAttribute);
        var salt = await _genericAttributeService.GetAttributeAsync<string>(customer,
            OpenCartMigrationDefaults.PasswordSaltAttribute);
        if (!OpenCartPasswordVerifier.Verify(password, scheme, hash, salt)) return result;

        await ReplaceLegacyPasswordAsync(customer, password);
        return await base.ValidateCustomerAsync(usernameOrEmail, password);
    }
}

using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public class CustomerMigrator : EntityMigratorBase
{
//Only one or zero customers can use a guest/real email address.
//If existing nopCommerce customers exist with the same email address, update the data
//Hash the password if required
//Set either the random password or the custom password depending on the settings
//Update/Insert the customer address plus default addresses
//Save wishlists

    public CustomerMigrator(
        MigrationServices services,
        CustomerSettings customerSettings,
        IAddressService addressService,
        ICustomerService customerService,
        IEncryptionService encryptionService,
        INewsLetterSubscriptionService newsLetterSubscriptionService,
        INewsLetterSubscriptionTypeService newsLetterSubscriptionTypeService,
        IPermissionService permissionService,
        IRepository<ShoppingCartItem> shoppingCartItemRepository,
        IRewardPointService rewardPointService) : base(services)
    {
        _customerSettings = customerSettings;
        _addressService = addressService;
        _customerService = customerService;
        _encryptionService = encryptionService;
        _newsLetterSubscriptionService = newsLetterSubscriptionService;
        _newsLetterSubscriptionTypeService = newsLetterSubscriptionTypeService;
        _permissionService = permissionService;
        _shoppingCartItemRepository = shoppingCartItemRepository;
        _rewardPointService = rewardPointService;
    }

    public override MigrationStepType StepType => MigrationStepType.Customers;

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);
        var settings = context.Settings;
        var schema = context.Schema;

        await ExtractPagedAsync(
            context,
            "customers",
            OpenCartQueries.CustomerPage(schema, context.StoreFilter),
            "customer_id",
            async page =>
            {
                var ids = page.Select(row => row.Long("customer_id")).ToList();
                var addresses = await ChildrenAsync(context, OpenCartQueries.CustomerAddresses(schema), ids);
                IList<OpenCartRow> wishlists = settings.ImportWishlists && schema.HasCustomerWishlistTable
                    ? await ChildrenAsync(context, OpenCartQueries.CustomerWishlists, ids)
                    : new List<OpenCartRow>();
                IList<OpenCartRow> rewards = settings.ImportRewardPoints && schema.HasCustomerReward
                    ? await ChildrenAsync(context, OpenCartQueries.CustomerRewards, ids)
                    : new List<OpenCartRow>();
                var orders = (await ChildrenAsync(context, OpenCartQueries.CustomerOrderCounts, ids))
                    .GroupBy(row => row.Long("customer_id"))
                    .ToDictionary(group => group.Key, group => group.Sum(row => row.Long("orders")));
                var addressesByCustomer = addresses.ToLookup(row => row.Long("customer_id"));
                var wishlistsByCustomer = wishlists.ToLookup(row => row.Long("customer_id"));
                var rewardsByCustomer = rewards.ToLookup(row => row.Long("customer_id"));
                var result = new List<MigrationStaging>();
                var counter = context.Step.Extracted;
                foreach (var row in page)
                {
                    var id = row.Long("customer_id");
                    var node = BuildCustomer(context, row, addressesByCustomer[id], wishlistsByCustomer[id], rewardsByCustomer[id], orders.TryGetValue(id, out var orderCount) ? orderCount : 0);
                    result.Add(NewRow(context, OpenCartEntityType.Customer, SourceKeys.Customer(id), null, counter++, OpenCartJson.ToCompactJson(node)));
                }
                return result;
            });
        await EndExtractAsync(context);
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        if (context.Settings.PasswordMode == PasswordMode.FixedPasswordFromSetting)
            await WarnOnceAsync(context, "customer.fixed-password",
                "All imported customer accounts share one static password from settings. Use it only as a temporary administrative transfer password and require every user to change it immediately.");
        await LoadRootsAsync(context, [OpenCartEntityType.Customer], OpenCartMigrationDefaults.LoadBatchCustomers, async batch =>
        {
            var keys = new List<string>();
            foreach (var row in batch)
            {
                keys.Add(row.SourceKey);
                var json = OpenCartJson.Parse(row.Json);
                keys.AddRange(OpenCartJson.Arr(json, "addresses")
                    .Select(address => OpenCartJson.Long(address, "address_id") ?? 0)
                    .Where(id => id > 0)
                    .Select(SourceKeys.Address));
                if (context.Settings.ImportWishlists)
                    keys.AddRange(OpenCartJson.Arr(json, "wishlist")
                        .Select(item => OpenCartJson.Long(item, "product_id") ?? 0)
                        .Where(id => id > 0)
                        .Select(SourceKeys.Product));
            }
            await _services.MapService.GetManyAsync(context.StoreId, keys);
        }, (row, json) => LoadCustomerAsync(context, row, json));
    }

    protected async Task<LoadResult> LoadCustomerAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var settings = context.Settings;
        var sourceId = OpenCartJson.Long(json, "customer_id") ?? SourceKeys.Parse(row.SourceKey).Id;
        var isActive = OpenCartJson.Bool(json, "status", true);
        if (!isActive && !settings.ImportInactiveCustomers) return LoadResult.Skipped("inactive-customer-not-selected");

        var email = OpenCartJson.Str(json, "email")?.Trim().ToLowerInvariant();
        if (!string.IsNullOrEmpty(email) && !CommonHelper.IsValidEmail(email) && !settings.AllowInvalidEmails)
        {
            await WarnAsync(context, $"Customer {email} ({sourceId}) has an invalid email address.", OpenCartEntityType.Customer, row.SourceKey, 0);
            email = null;
        }
        var hasPlaceholderEmail = string.IsNullOrEmpty(email);
        if (hasPlaceholderEmail)
        {
            email = $"{sourceId}@{OpenCartMigrationDefaults.PlaceholderEmailDomain}";
            await WarnOnceAsync(context, "customer.missing-email", "Some source customers have no email address. Deterministic placeholder email addresses were generated and marked in the admin comment.");
        }

        var sourceHash = TextHelper.GetHash(row.Json);
        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var customer = map == null ? null : await _customerService.GetCustomerByIdAsync(map.NopEntityId);
        if (customer?.Deleted == true && (!map!.CreatedByPlugin || !await IsUndoneCustomerAsync(customer)))
            return await SkipDeletedCustomerAsync(context, row, customer, sourceId);
        if (customer is { Deleted: false } && !ShouldUpdate(context, map, null, sourceHash))
            return LoadResult.Skipped(null, customer.Id);
        var wasCreated = map?.CreatedByPlugin != false;
        if (customer == null)
        {
            customer = hasPlaceholderEmail ? null : await _customerService.GetCustomerByEmailAsync(email);
            if (customer?.Deleted == true)
            {
                if (!await IsUndoneCustomerAsync(customer)) return await SkipDeletedCustomerAsync(context, row, customer!, sourceId);
                wasCreated = true;
            }
            else if (customer != null)
            {
                wasCreated = false;
                var registeredMap = await _services.MapService.GetByKeywordAsync(context.StoreId, OpenCartEntityType.Customer, email);
                if (registeredMap != null && registeredMap.NopEntityId == customer.Id && !string.Equals(registeredMap.SourceKey, row.SourceKey, StringComparison.Ordinal))
                    await WarnAsync(context, $"Source customer {registeredMap.SourceKey} already registered email {email}; {row.SourceKey} shared the account.", OpenCartEntityType.Customer, row.SourceKey, customer.Id);
            }
        }
        var undeleted = customer?.Deleted == true;
        if (undeleted)
        {
            customer!.Deleted = false;
            await _services.GenericAttributeService.SaveAttributeAsync<string?>(customer, OpenCartMigrationDefaults.UndoneCustomerAttribute, null);
        }
        var created = customer == null;
        if (created) wasCreated = true;
        var timestamp = DateTime.UtcNow;
        var migratedCreatedOn = OpenCartJson.OcDate(json, "date_added", context.TimeZone) ?? timestamp;
        if (created)
        {
            customer = new Customer
            {
                CustomerGuid = Guid.NewGuid(),
                Email = CommonHelper.EnsureMaximumLength(email, 1000),
                Active = isActive,
                CreatedOnUtc = migratedCreatedOn,
                LastActivityDateUtc = migratedCreatedOn
            };
            await _customerService.InsertCustomerAsync(customer);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Customer, row.SourceKey, nameof(Customer), customer.Id, context.Run.Id,
                true, email, 0, null, string.Empty);
        }

        var updateExisting = created || wasCreated || settings.OverwriteExisting;
        if (updateExisting)
        {
            customer.Email = CommonHelper.EnsureMaximumLength(email, 1000);
            if (_customerSettings.UsernamesEnabled && string.IsNullOrEmpty(customer.Username)) customer.Username = customer.Email;
            customer.FirstName = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(Decode(OpenCartJson.Str(json, "firstname"))), 1000);
            customer.LastName = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(Decode(OpenCartJson.Str(json, "lastname"))), 1000);
            customer.Phone = CommonHelper.EnsureMaximumLength(OpenCartJson.Str(json, "telephone")?.Trim(), 1000);
            customer.Fax = CommonHelper.EnsureMaximumLength(OpenCartJson.Str(json, "fax")?.Trim(), 1000);
            if (OpenCartJson.Int(json, "language_id") is { } languageId and > 0)
                customer.LanguageId = EntityMigratorBase.LanguageId(context, languageId) ?? customer.LanguageId;
            customer.LastIpAddress = CommonHelper.EnsureMaximumLength(OpenCartJson.Str(json, "ip")?.Trim(), 100);
            customer.AdminComment = BuildComment(context, json, hasPlaceholderEmail);
            if (isActive || wasCreated) customer.Active = isActive;
            customer.RegisteredInStoreId = customer.RegisteredInStoreId > 0 ? customer.RegisteredInStoreId : context.StoreId;
        }

        var isNewPassword = created || undeleted || await _customerService.GetCurrentPasswordAsync(customer.Id) == null;
        string? legacyScheme = OpenCartPasswordVerifier.Detect(OpenCartJson.Str(json, "password"), OpenCartJson.Str(json, "salt"));
        if (isNewPassword)
        {
            customer.MustChangePassword = !hasPlaceholderEmail && settings.PasswordMode is PasswordMode.RandomPasswordNoEmail or PasswordMode.RandomPasswordAndQueuePasswordRecovery or PasswordMode.FixedPasswordFromSetting;
        }

        await _customerService.UpdateCustomerAsync(customer);
        await SaveRolesAsync(context, customer, OpenCartJson.Int(json, "customer_group_id") ?? 0, updateExisting);
        if (isNewPassword) await SetPasswordAsync(context, customer);
        if (settings.PasswordMode == PasswordMode.LegacyLogin && !hasPlaceholderEmail &&
            (isNewPassword || (wasCreated && !string.IsNullOrEmpty(await _services.GenericAttributeService.GetAttributeAsync<string>(customer, OpenCartMigrationDefaults.PasswordSchemeAttribute)))))
            await SaveLegacyPasswordAsync(context, customer, row.SourceKey, json, legacyScheme!);

        Address? primaryAddress = null;
        if (settings.ImportAddresses)
        {
            primaryAddress = await SaveAddressesAsync(context, customer, json);
            if (primaryAddress != null && (updateExisting || customer.BillingAddressId == null))
            {
                customer.BillingAddressId = primaryAddress.Id;
                customer.ShippingAddressId = primaryAddress.Id;
            }
        }
        else
        {
            var primary = OpenCartJson.Arr(json, "addresses").FirstOrDefault(address => OpenCartJson.Bool(address, "__primary", false));
            if (primary.ValueKind == JsonValueKind.Object)
                primaryAddress = await _services.AddressHelper.BuildAsync(primary,
                    customer.Email, OpenCartJson.Str(json, "telephone"), customer.FirstName + " " + customer.LastName, context.Source, (warningKey, message) => WarnOnceAsync(context, warningKey, message));
        }
        if (primaryAddress != null && updateExisting)
            CopyAddressColumns(customer, primaryAddress);

        if (settings.ImportWishlists && await SaveWishlistAsync(context, customer, sourceId, json) > 0)
            customer.HasShoppingCartItems = true;
        await _customerService.UpdateCustomerAsync(customer);

        var newsletter = ReadNewsletterFlag(map);
        if (settings.ImportNewsletterSubscriptions && !hasPlaceholderEmail && OpenCartJson.Bool(json, "newsletter", false))
        {
            if (CommonHelper.IsValidEmail(customer.Email))
                newsletter = newsletter | await SubscribeAsync(context, customer.Email, customer.LanguageId ?? context.DefaultLanguage?.Id ?? 0, migratedCreatedOn);
            else await WarnAsync(context, $"Newsletter subscription skipped for invalid email {customer.Email} ({sourceId}).", OpenCartEntityType.Customer, row.SourceKey, customer.Id);
        }

        if (settings.ImportRewardPoints)
            await SaveRewardPointsAsync(context, customer, json);
        if (isNewPassword && !hasPlaceholderEmail && isActive && settings.PasswordMode == PasswordMode.RandomPasswordAndQueuePasswordRecovery &&
            (!settings.SendPasswordRecoveryOnlyToCustomersWithOrders || (OpenCartJson.Int(json, "__order_count") ?? 0) > 0))
            await _services.GenericAttributeService.SaveAttributeAsync(customer, OpenCartMigrationDefaults.PasswordRecoveryPendingAttribute, context.Run.Id);

        var meta = new JsonObject
        {
            ["customerGroupId"] = OpenCartJson.Int(json, "customer_group_id"),
            ["sourceAddressId"] = OpenCartJson.Int(json, "address_id"),
            ["passwordScheme"] = legacyScheme,
            ["__order_count"] = OpenCartJson.Int(json, "__order_count"),
            ["placeholderEmail"] = hasPlaceholderEmail,
            ["newsletter"] = newsletter
        };
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Customer, row.SourceKey, nameof(Customer), customer.Id, context.Run.Id,
            wasCreated, customer.Email, 0, null, sourceHash, meta.ToJsonString());
        return created ? LoadResult.Inserted(customer.Id) : LoadResult.Updated(customer.Id);
    }

    public async Task<CustomerRole> GetOrCreateRoleAsync(MigrationContext context, string systemName, string name)
    {
        if (string.IsNullOrWhiteSpace(systemName)) return null;
        systemName = CommonHelper.EnsureMaximumLength(systemName.Trim(), 255)!;
        var roles = await context.GetOrAddAsync("customer-roles", () => Task.FromResult(new Dictionary<string, CustomerRole>(StringComparer.OrdinalIgnoreCase)));
        if (roles.TryGetValue(systemName, out var cached)) return cached;
        var role = await _customerService.GetCustomerRoleBySystemNameAsync(systemName);
        if (role == null)
        {
            role = new CustomerRole { Name = CommonHelper.EnsureMaximumLength(name ?? systemName, 255)!, SystemName = systemName, Active = true, IsSystemRole = false };
            await _customerService.InsertCustomerRoleAsync(role);
        }
        roles[systemName] = role;
        return role;
    }

    protected async Task AddRoleAsync(Customer customer, CustomerRole role)
    {
        if (role == null || (await _customerService.GetCustomerRoleIdsAsync(customer, showHidden: true)).Contains(role.Id)) return;
        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = role.Id });
    }

    protected async Task<CustomerRole?> GetSettingsRoleAsync(MigrationContext context, string? systemName)
    {
        systemName = systemName?.Trim();
        if (string.IsNullOrEmpty(systemName) || string.Equals(systemName, NopCustomerDefaults.RegisteredRoleName, StringComparison.OrdinalIgnoreCase))
            return null;

        var role = OpenCartMigrationDefaults.NotAllowedCustomerRoleSystemNames.Contains(systemName, StringComparer.OrdinalIgnoreCase) ? null : await GetOrCreateRoleAsync(context, systemName, systemName);
        if (role != null && !await _permissionService.AuthorizeAsync("ACCESSADMINPANEL", role.Id))
            return role;

        await WarnOnceAsync(context, "customer.missing-role-setting:" + systemName,
            $"Default or additional customer role '{systemName}' could not be selected because that nopCommerce role grants administration-panel access or is User Manager. The setting was skipped.");
        return null;
    }

    protected async Task SaveRolesAsync(MigrationContext context, Customer customer, int groupId, bool allRoles)
    {
        var settings = context.Settings;
        await AddRoleAsync(customer, await GetOrCreateRoleAsync(context, NopCustomerDefaults.RegisteredRoleName, null));
        if (allRoles)
        {
            if (await GetRoleIdAsync(context, groupId) is { } groupRoleId)
            {
                var group = await context.GetOrAddAsync($"customer-role:{groupRoleId}",
                    () => _customerService.GetCustomerRoleByIdAsync(groupRoleId));
                await AddRoleAsync(customer, group);
            }
            await AddRoleAsync(customer, await GetSettingsRoleAsync(context, settings.DefaultCustomerRoleSystemName));
            await AddRoleAsync(customer, await GetSettingsRoleAsync(context, settings.ExtraCustomerRoleSystemName));
        }

        var guests = await GetOrCreateRoleAsync(context, NopCustomerDefaults.GuestsRoleName, null);
        if (guests != null && (await _customerService.GetCustomerRoleIdsAsync(customer, showHidden: true)).Contains(guests.Id) && await _customerService.IsRegisteredAsync(customer))
            await _customerService.RemoveCustomerRoleMappingAsync(customer, guests);
    }

    protected async Task SetPasswordAsync(MigrationContext context, Customer customer)
    {
        var settings = context.Settings;
        var password = settings.PasswordMode == PasswordMode.FixedPasswordFromSetting && !string.IsNullOrEmpty(settings.FixedPassword)
            ? settings.FixedPassword
            : Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
        var passwordObject = new CustomerPassword { CustomerId = customer.Id, PasswordFormat = _customerSettings.DefaultPasswordFormat, CreatedOnUtc = DateTime.UtcNow };
        switch (_customerSettings.DefaultPasswordFormat)
        {
            case PasswordFormat.Clear:
                passwordObject.Password = password;
                break;
            case PasswordFormat.Encrypted:
                passwordObject.Password = _encryptionService.EncryptText(password);
                break;
            case PasswordFormat.Hashed:
                var salt = _encryptionService.CreateSaltKey(NopCustomerServicesDefaults.PasswordSaltKeySize);
                passwordObject.PasswordSalt = salt;
                passwordObject.Password = _encryptionService.CreatePasswordHash(password, salt, _customerSettings.HashedPasswordFormat);
                break;
        }
        await _customerService.InsertCustomerPasswordAsync(passwordObject);
    }

    protected async Task SaveLegacyPasswordAsync(MigrationContext context, Customer customer, string key, JsonElement json, string scheme)
    {
        var attributes = _services.GenericAttributeService;
        if (scheme is "sha1-salt-hex" or "md5-salt-hex" or "legacy-sha1")
        {
            await attributes.SaveAttributeAsync(customer, OpenCartMigrationDefaults.PasswordHashAttribute, OpenCartJson.Str(json, "password")?.Trim());
            await attributes.SaveAttributeAsync(customer, OpenCartMigrationDefaults.PasswordSaltAttribute, OpenCartJson.Str(json, "salt"));
            await attributes.SaveAttributeAsync(customer, OpenCartMigrationDefaults.PasswordSchemeAttribute, scheme);
            await attributes.SaveAttributeAsync(customer, OpenCartMigrationDefaults.PasswordImportedUtcAttribute,
                DateTime.UtcNow.ToString("O", System.Globalization.CultureInfo.InvariantCulture));
            return;
        }

        foreach (var attribute in new[] { OpenCartMigrationDefaults.PasswordHashAttribute, OpenCartMigrationDefaults.PasswordSaltAttribute, OpenCartMigrationDefaults.PasswordSchemeAttribute, OpenCartMigrationDefaults.PasswordImportedUtcAttribute })
            await attributes.SaveAttributeAsync<string?>(customer, attribute, null);
        var reason = string.IsNullOrWhiteSpace(OpenCartJson.Str(json, "password")) ? "no stored password" : "unknown " + scheme + " scheme";
        await WarnAsync(context, $"Password migration for {customer.Email} fell back to an administrative reset mechanism because the source password could not be imported as a preserved legacy hash ({reason}).", OpenCartEntityType.Customer, key, customer.Id);
    }

    public static bool ReadNewsletterFlag(MigrationMap? map)
    {
        if (string.IsNullOrEmpty(map?.ExtraJson)) return false;
        try { return JsonNode.Parse(map.ExtraJson) is JsonObject j && j["newsletter"] is JsonValue v && v.TryGetValue<bool>(out var b) && b; }
        catch (JsonException) { return false; }
    }

    protected async Task<bool> SubscribeAsync(MigrationContext context, string email, int languageId, DateTime createdOnUtc)
    {
        var typeId = await context.GetOrAddAsync("newsletter-type:first", async () =>
            (await _newsLetterSubscriptionTypeService.GetAllNewsLetterSubscriptionTypesAsync(context.StoreId)).OrderBy(type => type.DisplayOrder).FirstOrDefault()?.Id ?? 0);
        if (typeId == 0)
        {
            await WarnOnceAsync(context, "newsletter.no-type", "No nopCommerce newsletter subscription type is available for this store, so newsletter subscriptions were skipped.");
            return false;
        }
        var existing = (await _newsLetterSubscriptionService.GetNewsLetterSubscriptionsByEmailAsync(email, context.StoreId, typeId)).FirstOrDefault();
        if (existing != null)
        {
            if (!existing.Active)
            {
                existing.Active = true;
                await _newsLetterSubscriptionService.UpdateNewsLetterSubscriptionAsync(existing, false);
            }
            return false;
        }
        await _newsLetterSubscriptionService.InsertNewsLetterSubscriptionAsync(new NewsLetterSubscription
        {
            NewsLetterSubscriptionGuid = Guid.NewGuid(),
            Email = CommonHelper.EnsureMaximumLength(email, 255)!,
            Active = true,
            StoreId = context.StoreId,
            CreatedOnUtc = createdOnUtc,
            LanguageId = languageId,
            TypeId = typeId
        }, false);
        return true;
    }

    protected async Task<Address?> SaveAddressesAsync(MigrationContext context, Customer customer, JsonElement json)
    {
        Address? defaultAddress = null;
        var phone = OpenCartJson.Str(json, "telephone");
        var fallbackName = customer.FirstName + " " + customer.LastName;
        var existing = (await _customerService.GetAddressesByCustomerIdAsync(customer.Id)).ToList();
        foreach (var item in OpenCartJson.Arr(json, "addresses"))
        {
            var addressId = OpenCartJson.Long(item, "address_id").GetValueOrDefault();
            if (addressId == 0) continue;
            var key = SourceKeys.Address(addressId);
            var built = await _services.AddressHelper.BuildAsync(item, customer.Email, phone, fallbackName, context.Source, (warningKey, message) => WarnOnceAsync(context, warningKey, message));
            var map = await _services.MapService.GetAsync(context.StoreId, key);
            var address = map == null ? null : existing.FirstOrDefault(i => i.Id == map.NopEntityId);
            address ??= existing.FirstOrDefault(l => AddressHelper.AddressesEqual(l, built));
            var inserted = false;
            if (address == null)
            {
                await _addressService.InsertAddressAsync(built);
                await _customerService.InsertCustomerAddressAsync(customer, built);
                existing.Add(built);
                address = built;
                inserted = true;
            }
            else if (map != null)
            {
                address.FirstName = built.FirstName;
                address.LastName = built.LastName;
                address.Email = built.Email;
                address.Company = built.Company;
                address.CountryId = built.CountryId;
                address.StateProvinceId = built.StateProvinceId;
                address.City = built.City;
                address.Address1 = built.Address1;
                address.Address2 = built.Address2;
                address.ZipPostalCode = built.ZipPostalCode;
                address.PhoneNumber = built.PhoneNumber;
                await _addressService.UpdateAddressAsync(address);
            }
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Address, key, nameof(Address), address.Id, context.Run.Id,
                createdByPlugin: map?.CreatedByPlugin ?? inserted, parentNopEntityId: customer.Id);
            if (OpenCartJson.Bool(item, "__primary", false) || (defaultAddress == null && addressId == OpenCartJson.Long(json, "__default_address_id").GetValueOrDefault()))
                defaultAddress = address;
        }
        return defaultAddress;
    }

    protected static void CopyAddressColumns(Customer customer, Address address)
    {
        customer.Company = address.Company;
        customer.StreetAddress = address.Address1;
        customer.StreetAddress2 = address.Address2;
        customer.City = address.City;
        customer.ZipPostalCode = address.ZipPostalCode;
        customer.CountryId = address.CountryId.GetValueOrDefault();
        customer.StateProvinceId = address.StateProvinceId.GetValueOrDefault();
    }

    protected async Task<int> SaveWishlistAsync(MigrationContext context, Customer customer, long customerId, JsonElement json)
    {
        const int wishlistTypeId = (int)ShoppingCartType.Wishlist;
        var count = 0;
        foreach (var item in OpenCartJson.Arr(json, "wishlist"))
        {
            var productId = OpenCartJson.Long(item, "product_id").GetValueOrDefault();
            if (productId == 0) continue;
            var nopProductId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Product(productId));
            if (nopProductId == 0) continue;
            var key = SourceKeys.Wishlist(customerId, productId);
            if (await _services.MapService.GetAsync(context.StoreId, key) != null) continue;
            if (await _shoppingCartItemRepository.Table.AnyAsync(i => i.CustomerId == customer.Id && i.ProductId == nopProductId && i.ShoppingCartTypeId == wishlistTypeId && i.StoreId == context.StoreId)) continue;
            var timestamp = OpenCartJson.OcDate(item, "date_added", context.TimeZone) ?? DateTime.UtcNow;
            var cartItem = new ShoppingCartItem
            {
                StoreId = context.StoreId,
                ShoppingCartType = ShoppingCartType.Wishlist,
                CustomerId = customer.Id,
                ProductId = nopProductId,
                AttributesXml = string.Empty,
                CustomerEnteredPrice = 0,
                Quantity = 1,
                CreatedOnUtc = timestamp,
                UpdatedOnUtc = timestamp
            };
            await _shoppingCartItemRepository.InsertAsync(cartItem, false);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Wishlist, key, nameof(ShoppingCartItem), cartItem.Id, context.Run.Id,
                createdByPlugin: true, parentNopEntityId: customer.Id);
            count++;
        }
        return count;
    }

    protected async Task SaveRewardPointsAsync(MigrationContext context, Customer customer, JsonElement json)
    {
        foreach (var reward in OpenCartJson.Arr(json, "rewards").OrderBy(reward => OpenCartJson.Long(reward, "date_added").GetValueOrDefault()))
        {
            var sourceId = OpenCartJson.Long(reward, "customer_reward_id") ?? 0;
            var points = OpenCartJson.Int(reward, "points") ?? 0;
            if (sourceId == 0 || points == 0) continue;
            var key = SourceKeys.CustomerReward(sourceId);
            if (await _services.MapService.GetAsync(context.StoreId, key) != null) continue;
            var orderId = OpenCartJson.Long(reward, "order_id") ?? 0;
            var source = "Migrated from OpenCart. " + HtmlHelper.SingleLine(Decode(OpenCartJson.Str(reward, "description")))
                + (orderId > 0 ? $" Source order {orderId}." : string.Empty);
            var message = CommonHelper.EnsureMaximumLength(source.Trim(), 1000)!;
            var entryId = await _rewardPointService.AddRewardPointsHistoryEntryAsync(customer, points, context.StoreId, message);
            var entry = await _rewardPointService.GetRewardPointsHistoryEntryByIdAsync(entryId);
            var createdOnUtc = OpenCartJson.OcDate(reward, "date_added", context.TimeZone);
            if (entry != null && createdOnUtc != null)
            {
                var newer = (await _rewardPointService.GetRewardPointsHistoryAsync(customer.Id, context.StoreId, true, pageIndex: 0, pageSize: 2)).FirstOrDefault(item => item.Id != entry.Id);
                if (newer == null || newer.CreatedOnUtc <= createdOnUtc.Value)
                    entry.CreatedOnUtc = createdOnUtc.Value;
                else
                    entry.Message = CommonHelper.EnsureMaximumLength($"{entry.Message} Original source date: {createdOnUtc.Value:O}.", 1000)!;
                await _rewardPointService.UpdateRewardPointsHistoryEntryAsync(entry);
            }
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.CustomerReward, key, nameof(RewardPointsHistory), entryId, context.Run.Id,
                createdByPlugin: true, parentNopEntityId: customer.Id);
        }
    }

    protected async Task<bool> IsUndoneCustomerAsync(Customer customer) =>
        !string.IsNullOrEmpty(await _services.GenericAttributeService.GetAttributeAsync<string>(customer, OpenCartMigrationDefaults.UndoneCustomerAttribute));

    protected async Task<LoadResult> SkipDeletedCustomerAsync(MigrationContext context, MigrationStaging row, Customer customer, long customerId)
    {
        var account = !string.IsNullOrEmpty(customer.Email) ? customer.Email : $"customer #{customer.Id}";
        await WarnAsync(context, $"Customer {account} was not created or changed because the imported source customer {customerId} is currently deleted in nopCommerce. This protects the deletion decisions you made in nopCommerce admin instead of undeleting records automatically. To undelete a customer deliberately instead, change the customer from Deleted to Active in the nopCommerce admin panel and reapply the mapping.",
            OpenCartEntityType.Customer, row.SourceKey, customer.Id);
        return LoadResult.Skipped("customer-deleted-in-nop-preserved", 0);
    }

    protected static string BuildComment(MigrationContext context, JsonElement json, bool hasPlaceholderEmail)
    {
        var rows = new List<string>();
        if (PhpSerialized.ToNode(OpenCartJson.Get(json, "custom_field")) is JsonObject custom)
            foreach (var (key, value) in custom)
            {
                var text = value is JsonArray values
                    ? string.Join(", ", values.Select(item => item is JsonValue j && j.TryGetValue<string>(out var itemText) ? itemText : item?.ToJsonString()))
                    : (value is JsonValue jv && jv.TryGetValue<string>(out var s) ? s : value?.ToJsonString());
                if (!string.IsNullOrWhiteSpace(text)) rows.Add(key + ": " + Decode(text));
            }
        var groupId = OpenCartJson.Int(json, "customer_group_id") ?? 0;
        rows.Add($"Migrated from OpenCart customer #{OpenCartJson.Long(json, "customer_id")}. Source group: {context.Source?.GetCustomerGroupName(groupId) ?? groupId.ToString(System.Globalization.CultureInfo.InvariantCulture)}; source status: {OpenCartJson.Int(json, "status") ?? 0}."
            + (hasPlaceholderEmail ? $" Original source email: {OpenCartJson.Str(json, "__original_email")}." : string.Empty));
        return string.Join(Environment.NewLine, rows);
    }

    protected readonly CustomerSettings _customerSettings;
    protected readonly IAddressService _addressService;
    protected readonly ICustomerService _customerService;
    protected readonly IEncryptionService _encryptionService;
    protected readonly INewsLetterSubscriptionService _newsLetterSubscriptionService;
    protected readonly INewsLetterSubscriptionTypeService _newsLetterSubscriptionTypeService;
    protected readonly IPermissionService _permissionService;
    protected readonly IRepository<ShoppingCartItem> _shoppingCartItemRepository;
    protected readonly IRewardPointService _rewardPointService;

    protected static JsonObject BuildAddress(MigrationContext context, OpenCartRow row, long defaultAddressId)
    {
        var node = OpenCartJson.Put(new JsonObject(), row,
            ("address_id", "address_id"), ("firstname", "firstname"), ("lastname", "lastname"), ("company", "company"),
            ("address_1", "address_1"), ("address_2", "address_2"), ("city", "city"),
            ("postcode", "postcode"), ("country_id", "country_id"), ("zone_id", "zone_id"), ("telephone", "__phone_fallback"));
        var country = context.Source?.GetCountry(row.Int("country_id", 0));
        var zone = context.Source?.GetZone(row.Int("zone_id", 0));
        node["iso_code_2"] = country?.IsoCode2;
        node["zone_code"] = zone?.Code;
        node["zone_name"] = zone?.Name;
        node["__primary"] = row.Bool("__primary", false) || (defaultAddressId > 0 && row.Long("address_id") == defaultAddressId);
        return node;
    }

    protected static JsonObject BuildCustomer(MigrationContext context, OpenCartRow row, IEnumerable<OpenCartRow> addresses, IEnumerable<OpenCartRow> wishlist, IEnumerable<OpenCartRow> rewards, long orders)
    {
        var node = OpenCartJson.Put(new JsonObject(), row,
            ("customer_id", "customer_id"), ("customer_group_id", "customer_group_id"), ("store_id", "store_id"), ("language_id", "language_id"),
            ("firstname", "firstname"), ("lastname", "lastname"), ("email", "email"), ("telephone", "telephone"),
            ("fax", "fax"), ("password", "password"), ("salt", "salt"), ("cart", "cart"), ("wishlist", "__wishlist_raw"),
            ("newsletter", "newsletter"), ("ip", "ip"), ("status", "status"), ("safe", "safe"), ("token", "token"),
            ("custom_field", "custom_field"), ("date_added", "date_added"), ("__default_address_id", "address_id"));
        node["__order_count"] = orders;
        if (context.IsDryRun)
        {
            node["password"] = "[" + OpenCartPasswordVerifier.Detect(row.Str("password"), row.Str("salt")) + "; redacted in dry run]";
            node["salt"] = null;
        }
        var defaultAddressId = row.Long("address_id", 0);
        var projectedAddresses = new JsonArray();
        foreach (var address in addresses) projectedAddresses.Add(BuildAddress(context, address, defaultAddressId));
        node["addresses"] = projectedAddresses;
        var wishlistItems = new JsonArray();
        if (context.Settings.ImportWishlists)
        {
            if (context.Schema.HasCustomerWishlistTable)
                foreach (var item in wishlist) wishlistItems.Add(OpenCartJson.Put(new JsonObject(), item, ("product_id", "product_id"), ("date_added", "date_added")));
            else if (context.Schema.HasCustomerWishlistColumn)
                foreach (var productId in PhpSerialized.ParseIds(row.Str("wishlist"))) wishlistItems.Add(new JsonObject { ["product_id"] = productId });
        }
        node["wishlist"] = wishlistItems;
        var rewardItems = new JsonArray();
        foreach (var reward in rewards) rewardItems.Add(OpenCartJson.Put(new JsonObject(), reward, ("customer_reward_id", "customer_reward_id"), ("points", "points"), ("description", "description"), ("order_id", "order_id"), ("date_added", "date_added")));
        node["rewards"] = rewardItems;
        return node;
    }
}

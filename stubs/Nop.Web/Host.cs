// Stand-in for the nopCommerce host's start-up work: seed data, plug-in install, store/work context, task runner.
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Menus;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;

namespace Nop.Web;

public static class NopHost
{
    public const string PluginAssemblyName = "MelveVo.Plugin.Misc.OpenCartMigrationToolkit";
    public const string PluginFolder = "Plugins/Misc.OpenCartMigrationToolkit";
    public const string AdminEmail = "admin@yourstore.com";
    public const string AdminPassword = "admin";

    /// <summary>The data a fresh nopCommerce install has: a store, a language, a currency, units, roles, the administrator.</summary>
    public static async Task SeedAsync(IServiceProvider services)
    {
        // Seeds only an empty database, and far less than a nopCommerce install, which also writes
        // every country, the full set of locale resources, all message templates and many more
        // settings.
        using var scope = services.CreateScope();
        var sp = scope.ServiceProvider;
        var stores = sp.GetRequiredService<IRepository<Store>>();
        if (stores.Table.Any())
            return;

        var language = new Language { Name = "English", LanguageCulture = "en-US", UniqueSeoCode = "en", Published = true, DisplayOrder = 1 };
        await sp.GetRequiredService<IRepository<Language>>().InsertAsync(language);
        await stores.InsertAsync(new Store { Name = "Your store name", Url = "http://127.0.0.1:5080/", DefaultLanguageId = language.Id });

        var currency = new Currency { Name = "US Dollar", CurrencyCode = "USD", Rate = 1, DisplayLocale = "en-US", Published = true, DisplayOrder = 1,
            RoundingType = RoundingType.Rounding001, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow };
        await sp.GetRequiredService<IRepository<Currency>>().InsertAsync(currency);

        var weights = sp.GetRequiredService<IRepository<MeasureWeight>>();
        var kg = new MeasureWeight { SystemKeyword = "kg", Ratio = 1 };
        await weights.InsertAsync(kg);
        await weights.InsertAsync(new MeasureWeight { SystemKeyword = "grams", Ratio = 1000 });
        await weights.InsertAsync(new MeasureWeight { SystemKeyword = "lb", Ratio = 2.20462262m });
        await weights.InsertAsync(new MeasureWeight { SystemKeyword = "ounce", Ratio = 35.27396195m });
        var dimensions = sp.GetRequiredService<IRepository<MeasureDimension>>();
        var inches = new MeasureDimension { SystemKeyword = "inches", Ratio = 1 };
        await dimensions.InsertAsync(inches);
        await dimensions.InsertAsync(new MeasureDimension { SystemKeyword = "feet", Ratio = 0.08333333m });
        await dimensions.InsertAsync(new MeasureDimension { SystemKeyword = "meters", Ratio = 0.0254m });
        await dimensions.InsertAsync(new MeasureDimension { SystemKeyword = "millimetres", Ratio = 25.4m });

        var countries = sp.GetRequiredService<IRepository<Country>>();
        foreach (var (name, two, three, number) in new[] { ("United States", "US", "USA", 840), ("Canada", "CA", "CAN", 124),
                     ("United Kingdom", "GB", "GBR", 826), ("Germany", "DE", "DEU", 276), ("France", "FR", "FRA", 250) })
            await countries.InsertAsync(new Country { Name = name, TwoLetterIsoCode = two, ThreeLetterIsoCode = three, NumericIsoCode = number,
                AllowsBilling = true, AllowsShipping = true, Published = true });
        await sp.GetRequiredService<IRepository<Menu>>().InsertAsync(new Menu { Name = "Main menu", MenuTypeId = (int)MenuType.Main, Published = true });
        await sp.GetRequiredService<IRepository<NewsLetterSubscriptionType>>().InsertAsync(new NewsLetterSubscriptionType { Name = "Newsletter" });

        // the host's own texts that the plug-in's pages read
        await sp.GetRequiredService<ILocalizationService>().AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
        {
            ["Admin.Common.All"] = "All", ["Admin.Common.Auto"] = "Auto", ["Admin.Common.Unknown"] = "Unknown",
            ["Admin.Catalog.Products.Fields.Language.AllLanguages"] = "All languages",
            ["Admin.ContentManagement.UrlRedirects.Added"] = "The redirect has been added.",
            ["Admin.ContentManagement.UrlRedirects.Updated"] = "The redirect has been updated.",
            ["Admin.ContentManagement.UrlRedirects.Deleted"] = "The redirect has been deleted."
        }, language.Id);

        var settings = sp.GetRequiredService<ISettingService>();
        await settings.SaveSettingAsync(new CurrencySettings { PrimaryStoreCurrencyId = currency.Id, PrimaryExchangeRateCurrencyId = currency.Id });
        await settings.SaveSettingAsync(new MeasureSettings { BaseWeightId = kg.Id, BaseDimensionId = inches.Id });
        await settings.SaveSettingAsync(new CustomerSettings { DefaultPasswordFormat = PasswordFormat.Hashed, HashedPasswordFormat = "SHA512" });

        var roles = sp.GetRequiredService<IRepository<CustomerRole>>();
        var admin = new Customer { Email = AdminEmail, Username = AdminEmail, Active = true, CustomerGuid = Guid.NewGuid(),
            CreatedOnUtc = DateTime.UtcNow, LastActivityDateUtc = DateTime.UtcNow, RegisteredInStoreId = 1 };
        await sp.GetRequiredService<IRepository<Customer>>().InsertAsync(admin);
        foreach (var (name, system) in new[] { ("Administrators", NopCustomerDefaults.AdministratorsRoleName),
                     ("Registered", NopCustomerDefaults.RegisteredRoleName), ("Guests", NopCustomerDefaults.GuestsRoleName) })
        {
            var role = new CustomerRole { Name = name, SystemName = system, Active = true, IsSystemRole = true };
            await roles.InsertAsync(role);
            if (system != NopCustomerDefaults.GuestsRoleName)
                await sp.GetRequiredService<IRepository<CustomerCustomerRoleMapping>>().InsertAsync(new CustomerCustomerRoleMapping { CustomerId = admin.Id, CustomerRoleId = role.Id });
        }
        await sp.GetRequiredService<IRepository<MessageTemplate>>().InsertAsync(new MessageTemplate { Name = MessageTemplateSystemNames.CUSTOMER_PASSWORD_RECOVERY_MESSAGE,
            IsActive = true, Subject = "Password recovery", Body = "Hello %Customer.FullName%, set a new password with the token %Customer.PasswordRecoveryToken%." });
        var encryption = sp.GetRequiredService<IEncryptionService>();
        var salt = encryption.CreateSaltKey(5);
        await sp.GetRequiredService<IRepository<CustomerPassword>>().InsertAsync(new CustomerPassword { CustomerId = admin.Id, PasswordFormat = PasswordFormat.Hashed,
            PasswordSalt = salt, Password = encryption.CreatePasswordHash(AdminPassword, salt, "SHA512"), CreatedOnUtc = DateTime.UtcNow });
    }

    /// <summary>The plug-in's descriptor (plugin.json in its folder).</summary>
    public static (string SystemName, string Version) ReadDescriptor()
    {
        using var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, PluginFolder, "plugin.json")));
        return (json.RootElement.GetProperty("SystemName").GetString(), json.RootElement.GetProperty("Version").GetString());
    }

    /// <summary>Installs the plug-in on first start; afterwards calls its update when plugin.json has a new version.</summary>
    public static async Task InstallPluginsAsync(IServiceProvider services, IEnumerable<Type> pluginTypes)
    {
        foreach (var type in pluginTypes)
        {
            var (systemName, version) = ReadDescriptor();
            using var scope = services.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingService>();
            // The installed version is kept as a setting here; nopCommerce keeps installed
            // plug-ins and their versions in its plugins file.
            var key = $"host.pluginversion.{systemName}";
            var installed = await settings.GetSettingByKeyAsync<string>(key);
            var plugin = (IPlugin)scope.ServiceProvider.GetRequiredService(type);
            var plugins = scope.ServiceProvider.GetRequiredService<IPluginService>();
            // never installed, or uninstalled since: install as on a first start
            if (await plugins.GetPluginDescriptorBySystemNameAsync<IPlugin>(systemName) == null)
            {
                // Installs on first start with no admin action; in nopCommerce a plug-in is
                // installed only after it is chosen in the admin plug-in list.
                await plugin.InstallAsync();
                await plugins.MarkPluginAsInstalledAsync(systemName);
            }
            else if (installed != version)
                await plugin.UpdateAsync(installed, version);
            else
                continue;
            await settings.SetSettingAsync(key, version);
        }
    }
}

/// <summary>The current store is the first one; the admin's store scope is kept in a cookie (0 = all stores).</summary>
public class HostStoreContext(IRepository<Store> stores, IHttpContextAccessor http) : IStoreContext
{
    public const string ScopeCookie = "storeScope";

    /// <summary>
    /// Always the lowest-Id store; nopCommerce matches the request host against each store's hosts
    /// and falls back to the first store when none match.
    /// </summary>
    public Task<Store> GetCurrentStoreAsync() => Task.FromResult(stores.Table.OrderBy(s => s.Id).First());

    /// <summary>
    /// Read from a cookie even with one store; nopCommerce returns 0 when fewer than two stores
    /// exist and otherwise reads the scope saved for the current customer.
    /// </summary>
    public Task<int> GetActiveStoreScopeConfigurationAsync() =>
        Task.FromResult(int.TryParse(http.HttpContext?.Request.Cookies[ScopeCookie], out var id) ? id : 0);
}

/// <summary>Sign-in stand-in: every request acts as the seeded administrator.</summary>
public class HostWorkContext(IRepository<Customer> customers) : IWorkContext
{
    /// <summary>
    /// Every caller gets the seeded administrator; nopCommerce gives the signed-in customer or a
    /// guest.
    /// </summary>
    public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(customers.Table.First(c => c.Email == NopHost.AdminEmail));
}

/// <summary>Runs the enabled ScheduleTask rows on their interval, each in its own scope.</summary>
public class ScheduleTaskRunner(IServiceProvider services, ILogger<ScheduleTaskRunner> logger) : BackgroundService
{
    /// <summary>
    /// Last runs live only in memory, so after a restart each task runs at the first poll;
    /// nopCommerce records start and end times on the ScheduleTask row.
    /// </summary>
    private readonly Dictionary<int, DateTime> _lastRun = new();

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
            using var scope = services.CreateScope();
            foreach (var task in await scope.ServiceProvider.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync())
            {
                if (_lastRun.TryGetValue(task.Id, out var last) && last.AddSeconds(task.Seconds) > DateTime.UtcNow)
                    continue;
                _lastRun[task.Id] = DateTime.UtcNow;
                await RunAsync(task);
            }
        }
    }

    public async Task RunAsync(ScheduleTask task)
    {
        try
        {
            using var scope = services.CreateScope();
            var type = Type.GetType(task.Type) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(task.Type)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"Task type {task.Type} not found");
            await ((IScheduleTask)ActivatorUtilities.GetServiceOrCreateInstance(scope.ServiceProvider, type)).ExecuteAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Schedule task {Name} failed", task.Name);
        }
    }
}

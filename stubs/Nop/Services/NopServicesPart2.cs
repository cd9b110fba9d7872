// Stand-in for nopCommerce's service registration: settings, common, localization, SEO, stores, topics, menus, messages, plug-ins, tasks, security, logging, events and the web framework's services.
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Events;
using Nop.Services.Authentication;
using Nop.Services.Authentication.MultiFactor;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Menus;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Topics;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Framework.Validators;

namespace Nop.Services;

public static class NopServicesPart2ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the services (scoped), every ISettings class of the stand-in and of <paramref name="assemblies"/> (scoped, loaded for
    /// the current store), every IConsumer&lt;T&gt; of <paramref name="assemblies"/> (scoped), and the MVC string trimming and validation filter.
    /// </summary>
    public static IServiceCollection AddNopServicesPart2(this IServiceCollection services, params Assembly[] assemblies)
    {
        services.AddHttpContextAccessor();
        services.TryAddSingleton<IActionContextAccessor, ActionContextAccessor>();

        services
            .AddScoped<ISettingService, SettingService>()
            .AddScoped<IGenericAttributeService, GenericAttributeService>()
            .AddScoped<IAddressService, AddressService>()
            .AddScoped<ILanguageService, LanguageService>()
            .AddScoped<ILocalizationService, LocalizationService>()
            .AddScoped<ILocalizedEntityService, LocalizedEntityService>()
            .AddScoped<IUrlRecordService, UrlRecordService>()
            .AddScoped<IStoreService, StoreService>()
            .AddScoped<IStoreMappingService, StoreMappingService>()
            .AddScoped<ITopicService, TopicService>()
            .AddScoped<ITopicTemplateService, TopicTemplateService>()
            .AddScoped<IMenuService, MenuService>()
            .AddScoped<IWorkflowMessageService, WorkflowMessageService>()
            .AddScoped<INotificationService, NotificationService>()
            .AddScoped<INewsLetterSubscriptionService, NewsLetterSubscriptionService>()
            .AddScoped<INewsLetterSubscriptionTypeService, NewsLetterSubscriptionTypeService>()
            .AddScoped<IPluginService, PluginService>()
            .AddScoped<IScheduleTaskService, ScheduleTaskService>()
            .AddScoped<IPermissionService, PermissionService>()
            .AddScoped<IEncryptionService, EncryptionService>()
            .AddScoped<ILogger, DefaultLogger>()
            .AddScoped<ICustomerActivityService, CustomerActivityService>()
            .AddScoped<IEventPublisher, EventPublisher>()
            .AddScoped<IDateTimeHelper, DateTimeHelper>()
            .AddScoped<IAuthenticationService, AuthenticationService>()
            .AddScoped<IMultiFactorAuthenticationPluginManager, MultiFactorAuthenticationPluginManager>()
            .AddScoped<INopUrlHelper, NopUrlHelper>();

        var types = assemblies.Append(typeof(ISettings).Assembly).Distinct()
            .SelectMany(assembly => assembly.GetTypes())
            .Where(type => type is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false })
            .ToList();

        foreach (var settingsType in types.Where(type => typeof(ISettings).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null))
            services.AddScoped(settingsType, provider =>
            {
                // If no IStoreContext is registered, GetService gives null and the settings load
                // for store 0, with no exception.
                var storeId = provider.GetService<IStoreContext>()?.GetCurrentStoreAsync().GetAwaiter().GetResult()?.Id ?? 0;
                return provider.GetRequiredService<ISettingService>().LoadSettingAsync(settingsType, storeId).GetAwaiter().GetResult();
            });

        foreach (var consumerType in types.Where(type => type.Assembly != typeof(ISettings).Assembly))
            foreach (var consumerInterface in consumerType.GetInterfaces()
                         .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                services.AddScoped(consumerInterface, consumerType);

        services.Configure<MvcOptions>(options =>
        {
            options.ModelBinderProviders.Insert(0, new NopStringModelBinderProvider());
            options.Filters.Add<FluentValidationActionFilter>();
        });

        return services;
    }
}

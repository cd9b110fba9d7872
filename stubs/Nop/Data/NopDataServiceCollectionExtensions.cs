// Stand-in for nopCommerce's data-layer registrations.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;

namespace Nop.Data;

public static class NopDataServiceCollectionExtensions
{
    /// <summary>INopDataProvider (one per host, a connection per operation) and IRepository&lt;T&gt;.</summary>
    public static IServiceCollection AddNopData(this IServiceCollection services, string connectionString)
    {
        services.AddSingleton<INopDataProvider>(new MySqlNopDataProvider(connectionString));
        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
        return services;
    }

    /// <summary>In-process static cache, locker, the file provider, and EngineContext set to the built app's services.</summary>
    public static IServiceCollection AddNopCore(this IServiceCollection services)
    {
        services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
        services.AddSingleton<ILocker, MemoryLocker>();
        services.AddSingleton<INopFileProvider>(new NopFileProvider());
        services.AddTransient<IStartupFilter, EngineContextStartupFilter>();
        return services;
    }

    private sealed class EngineContextStartupFilter : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            EngineContext.Initialize(app.ApplicationServices);
            next(app);
        };
    }
}

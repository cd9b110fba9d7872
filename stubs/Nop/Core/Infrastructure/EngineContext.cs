// Stand-in for nopCommerce's Nop.Core.Infrastructure engine: a static service locator over the host's IServiceProvider.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

public interface INopEngine
{
    T Resolve<T>(IServiceScope scope = null) where T : class;

    object Resolve(Type type, IServiceScope scope = null);
}

public class NopEngine : INopEngine
{
    public IServiceProvider ServiceProvider { get; set; }

    protected IServiceProvider GetServiceProvider(IServiceScope scope)
    {
        if (scope != null)
            return scope.ServiceProvider;

        return new HttpContextAccessor().HttpContext?.RequestServices ?? ServiceProvider
            ?? throw new InvalidOperationException("The engine has no service provider: call EngineContext.Initialize first");
    }

    public T Resolve<T>(IServiceScope scope = null) where T : class => (T)Resolve(typeof(T), scope);

    public object Resolve(Type type, IServiceScope scope = null) => GetServiceProvider(scope).GetService(type);
}

public static class EngineContext
{
    private static readonly NopEngine _engine = new();

    public static INopEngine Current => _engine;

    /// <summary>Called by the host once its service provider is built.</summary>
    public static void Initialize(IServiceProvider serviceProvider) => _engine.ServiceProvider = serviceProvider;
}

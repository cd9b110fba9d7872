// Stand-in for nopCommerce's Nop.Core.Infrastructure engine: a static service locator over the host's IServiceProvider.
using Microsoft.AspNetCore.Http;

namespace Nop.Core.Infrastructure;

public interface INopEngine
{
    T Resolve<T>() where T : class;
}

public class NopEngine : INopEngine
{
    public IServiceProvider ServiceProvider { get; set; }

    /// <summary>From the current request's services, else from the host's.</summary>
    public T Resolve<T>() where T : class => (T)(new HttpContextAccessor().HttpContext?.RequestServices ?? ServiceProvider
        ?? throw new InvalidOperationException("The engine has no service provider: call EngineContext.Initialize first")).GetService(typeof(T));
}

public static class EngineContext
{
    private static readonly NopEngine _engine = new();

    public static INopEngine Current => _engine;

    /// <summary>Called by the host once its service provider is built.</summary>
    public static void Initialize(IServiceProvider serviceProvider) => _engine.ServiceProvider = serviceProvider;
}

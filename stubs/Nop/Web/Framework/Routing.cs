// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Routing: plug-in route registration and URLs of named routes.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Routing;

public interface IRouteProvider
{
    void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);

    int Priority { get; }
}

public interface INopUrlHelper
{
    string RouteUrl(string routeName);
}

public class NopUrlHelper : INopUrlHelper
{
    protected readonly LinkGenerator _linkGenerator;
    protected readonly IHttpContextAccessor _httpContextAccessor;

    public NopUrlHelper(LinkGenerator linkGenerator, IHttpContextAccessor httpContextAccessor)
    {
        _linkGenerator = linkGenerator;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Takes only a route name and passes no values, while nopCommerce's RouteUrl also accepts
    /// values, protocol, host and fragment.
    /// </summary>
    public virtual string RouteUrl(string routeName)
    {
        var httpContext = _httpContextAccessor.HttpContext;
        var values = new RouteValueDictionary();
        return httpContext is not null
            ? _linkGenerator.GetPathByRouteValues(httpContext, routeName, values)
            : _linkGenerator.GetPathByRouteValues(routeName, values);
    }
}

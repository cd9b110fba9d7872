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
    string RouteUrl(string routeName, object routeValues = null, string protocol = null, string host = null, string fragment = null);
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

    public virtual string RouteUrl(string routeName, object routeValues = null, string protocol = null, string host = null, string fragment = null)
    {
        var httpContext = _httpContextAccessor.HttpContext;
        var values = new RouteValueDictionary(routeValues);
        var fragmentString = string.IsNullOrEmpty(fragment) ? default : new FragmentString("#" + fragment);

        if (!string.IsNullOrEmpty(protocol) || !string.IsNullOrEmpty(host))
            return _linkGenerator.GetUriByRouteValues(routeName, values, protocol ?? httpContext?.Request.Scheme ?? "http",
                new HostString(host ?? httpContext?.Request.Host.Value ?? "localhost"), httpContext?.Request.PathBase ?? default, fragmentString);

        return httpContext is not null
            ? _linkGenerator.GetPathByRouteValues(httpContext, routeName, values, fragment: fragmentString)
            : _linkGenerator.GetPathByRouteValues(routeName, values, fragment: fragmentString);
    }
}

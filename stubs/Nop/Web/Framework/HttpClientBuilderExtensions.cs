// Stand-in for nopCommerce's Nop.Web.Framework.Infrastructure.Extensions.WithProxy: the stand-in has no proxy settings, so clients go direct.
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Web.Framework.Infrastructure.Extensions;

public static class HttpClientBuilderExtensions
{
    public static IHttpClientBuilder WithProxy(this IHttpClientBuilder httpClientBuilder) => httpClientBuilder;
}

using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using System.Text;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure;

/// <summary>
/// Request middleware — executes redirects from legacy OpenCart URLs
/// to the corresponding nopCommerce catalog pages.
/// </summary>
public class OpenCartRedirectMiddleware
{
    /// <summary>
    /// Paths that are service, administrative, or checkout routes — excluded
    /// from the hot path because they can never be redirect hits.
    /// </summary>
    private static readonly HashSet<string> ExcludedPrefixes = new(StringComparer.OrdinalIgnoreCase)
    {
        "admin", ".well-known", "js", "css", "img", "webjars", "images", "fonts",
        "sitemap", "sitemap.xml", "sitemap.xml.gz", "robots.txt", "manifest.json",
        "manifest.webmanifest", "ads.txt", "humans.txt", "favicon.ico", "apple-touch-icon.png"
    };

    private readonly RequestDelegate _next;

    public OpenCartRedirectMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    /// <summary>
    /// OpenCart markers for legacy URLs in the query string: classic route= / s=.
    /// </summary>
    protected static bool HasRoute(QueryString queryString)
    {
        var query = queryString.Value;
        return !string.IsNullOrEmpty(query)
               && (query.Contains("route=", StringComparison.OrdinalIgnoreCase)
                   || query.Contains("s=", StringComparison.OrdinalIgnoreCase));
    }

    protected static bool IsCandidate(HttpRequest request)
    {
        if (!HttpMethods.IsGet(request.Method) && !HttpMethods.IsHead(request.Method))
            return false;

        var path = request.Path.Value;
        if (string.IsNullOrEmpty(path))
            path = "/";
        if (path.Length > 2_000)
            return false;

        var hasRoute = HasRoute(request.QueryString);

        if (path == "/")
            return hasRoute;

        var firstSegment = path.TrimStart('/').Split('/')[0];
        if (ExcludedPrefixes.Contains(firstSegment))
            return false;

        var segments = path.TrimEnd('/').Split('/');
        var last = segments[^1];

        // real file (styles.css) without query => do not touch it
        var isFile = last.Contains('.');
        if (isFile && !hasRoute && !string.Equals(last, "index.php", StringComparison.OrdinalIgnoreCase))
            return false;

        return true;
    }

    protected static async Task<(string TargetUrl, int StatusCode, RedirectMatch Redirect, MigrationRedirectService RedirectService)>
        FindRedirectAsync(HttpContext context)
    {
        var services = context.RequestServices;

        var storeContext = services.GetRequiredService<IStoreContext>();
        var store = await storeContext.GetCurrentStoreAsync();
        var storeId = store?.Id ?? 0;

        var settingService = services.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<OpenCartMigrationSettings>(storeId);
        if (!settings.RedirectsEnabled)
            return (null, 0, null, null);

        var redirectService = services.GetRequiredService<MigrationRedirectService>();

        var requestPath = string.IsNullOrEmpty(context.Request.Path.Value) ? "/" : context.Request.Path.Value;
        var (languagePrefix, sourcePath) = await redirectService.SplitLanguagePrefixAsync(requestPath, storeId);
        var redirect = await redirectService.FindAsync(storeId, sourcePath, context.Request.Query, context.Request.Path.Value);
        if (redirect == null || string.IsNullOrWhiteSpace(redirect.TargetUrl))
            return (null, 0, null, null);

        var target = MigrationRedirectService.BuildTargetUrl(redirect, languagePrefix, context.Request.QueryString, settings.RedirectPreserveQueryString);
        var targetPath = target.Split('?')[0];

        // a same-site target that points back to the requested path would loop
        var isLocal = !Uri.TryCreate(target, UriKind.Absolute, out _) || target.StartsWith('/');
        if (isLocal)
        {
            if (string.Equals(MigrationRedirectService.NormalizePath(targetPath), MigrationRedirectService.NormalizePath(context.Request.Path.Value),
                    StringComparison.OrdinalIgnoreCase))
                return (null, 0, null, null);
        }

        // a same-site relative target MUST be prefixed with the application base path
        if (isLocal && context.Request.PathBase.HasValue)
            target = context.Request.PathBase.Value.TrimEnd('/') + target;

        var statusCode = redirect.StatusCode is 301 or 302
            ? redirect.StatusCode
            : (settings.RedirectStatusCode == 302 ? 302 : 301);

        return (target, statusCode, redirect, redirectService);
    }

    /// <summary>IRI → ASCII: a Location value must not contain control bytes or non-ASCII</summary>
    protected static string ToAsciiUrl(string url)
    {
        if (url.All(c => c > ' ' && c < 127))
            return url;

        var sb = new StringBuilder(url.Length * 2);
        Span<byte> utf8 = stackalloc byte[4];
        foreach (var rune in url.EnumerateRunes())
        {
            if (rune.Value > 32 && rune.Value < 127)
                sb.Append((char)rune.Value);
            else
            {
                var count = rune.EncodeToUtf8(utf8);
                for (var i = 0; i < count; i++)
                    sb.Append('%').Append(utf8[i].ToString("X2"));
            }
        }

        return sb.ToString();
    }

    public async Task InvokeAsync(HttpContext context)
    {
        if (!DataSettingsManager.IsDatabaseInstalled() || !IsCandidate(context.Request))
        {
            await _next(context);
            return;
        }

        string targetUrl = null;
        var statusCode = 301;

        try
        {
            (targetUrl, statusCode, var matched, var redirectService) = await FindRedirectAsync(context);
            if (targetUrl != null)
                await redirectService.IncrementHitAsync(matched);
        }
        catch (Exception ex)
        {
            // a DB problem MUST not break the ENTIRE storefront — pass-through
            targetUrl = null;
            try
            {
                var logger = context.RequestServices.GetService<ILogger>();
                if (logger != null)
                    await logger.ErrorAsync($"{OpenCartMigrationDefaults.SystemName} redirect: {context.Request.Path}{context.Request.QueryString} failed: {ex.Message}", ex);
            }
            catch
            {
            }
        }

        if (targetUrl == null || context.Response.HasStarted)
        {
            await _next(context);
            return;
        }

        context.Response.StatusCode = statusCode;
        context.Response.Headers.Location = ToAsciiUrl(targetUrl);
        context.Response.Headers.CacheControl = statusCode == StatusCodes.Status301MovedPermanently
            ? "public,max-age=3600"
            : "no-cache";
    }
}

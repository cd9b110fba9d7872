// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Filters: admin access, permission and anti-forgery filters, form-button parameters; permission names.
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Services.Security;

namespace Nop.Web.Framework.Mvc.Filters;

public static class StandardPermission
{
    public static class Security
    {
        public const string ACCESS_ADMIN_PANEL = "ACCESSADMINPANEL";
    }

    public static class Configuration
    {
        public const string MANAGE_PLUGINS = "Configuration.ManagePlugins";
        public const string MANAGE_SETTINGS = "Configuration.ManageSettings";
    }
}

internal static class FilterResults
{
    /// <summary>Sends a visitor to the login page when the host has a sign-in scheme, else answers 403.</summary>
    public static async Task<IActionResult> DenyAsync(HttpContext httpContext, bool challenge)
    {
        var schemes = httpContext.RequestServices.GetService(typeof(IAuthenticationSchemeProvider)) as IAuthenticationSchemeProvider;
        return challenge && schemes is not null && await schemes.GetDefaultChallengeSchemeAsync() is not null
            ? new ChallengeResult()
            : new StatusCodeResult(StatusCodes.Status403Forbidden);
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
public sealed class AuthorizeAdminAttribute : TypeFilterAttribute
{
    public AuthorizeAdminAttribute(bool ignore = false) : base(typeof(AuthorizeAdminFilter))
    {
        IgnoreFilter = ignore;
        Arguments = [ignore];
    }

    public bool IgnoreFilter { get; }

    private class AuthorizeAdminFilter(bool ignoreFilter, IPermissionService permissionService) : IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            // the attribute nearest to the action decides
            var nearest = context.ActionDescriptor.FilterDescriptors.Where(f => f.Filter is AuthorizeAdminAttribute)
                .OrderByDescending(f => f.Scope).Select(f => (AuthorizeAdminAttribute)f.Filter).FirstOrDefault();
            if (ignoreFilter || nearest?.IgnoreFilter == true)
                return;

            if (!await permissionService.AuthorizeAsync(StandardPermission.Security.ACCESS_ADMIN_PANEL))
                context.Result = await FilterResults.DenyAsync(context.HttpContext, true);
        }
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public sealed class CheckPermissionAttribute : TypeFilterAttribute
{
    public CheckPermissionAttribute(string permissionSystemName) : base(typeof(CheckPermissionFilter))
    {
        Arguments = [permissionSystemName];
    }

    private class CheckPermissionFilter(string permissionSystemName, IPermissionService permissionService) : IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (!await permissionService.AuthorizeAsync(permissionSystemName))
                context.Result = await FilterResults.DenyAsync(context.HttpContext, false);
        }
    }
}

/// <summary>
/// Validates the anti-forgery token of admin POSTs. Its filter is an anti-forgery policy ordered like [AutoValidateAntiforgeryToken]'s,
/// so the one nearest to the action is the effective policy: [AdminAntiForgery(true)] on an action turns validation off there.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
public sealed class AdminAntiForgeryAttribute : TypeFilterAttribute
{
    public AdminAntiForgeryAttribute(bool ignore = false) : base(typeof(AdminAntiForgeryFilter))
    {
        Arguments = [ignore];
        Order = 1000;
    }

    private class AdminAntiForgeryFilter(bool ignoreFilter, IAntiforgery antiforgery) : IAsyncAuthorizationFilter, IAntiforgeryPolicy
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (ignoreFilter || !context.IsEffectivePolicy<IAntiforgeryPolicy>(this))
                return;

            var method = context.HttpContext.Request.Method;
            if (HttpMethods.IsGet(method) || HttpMethods.IsHead(method) || HttpMethods.IsOptions(method) || HttpMethods.IsTrace(method))
                return;

            try
            {
                await antiforgery.ValidateRequestAsync(context.HttpContext);
            }
            catch (AntiforgeryValidationException)
            {
                context.Result = new AntiforgeryValidationFailedResult();
            }
        }
    }
}

/// <summary>Sets the bool action argument <c>actionParameterName</c> to whether the form holds a field named <c>formKeyName</c> (the pressed button).</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class ParameterBasedOnFormNameAttribute : TypeFilterAttribute
{
    public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName) : base(typeof(ParameterBasedOnFormNameFilter))
    {
        Arguments = [formKeyName, actionParameterName];
    }

    private class ParameterBasedOnFormNameFilter(string formKeyName, string actionParameterName) : IActionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {
            var request = context.HttpContext.Request;
            context.ActionArguments[actionParameterName] = request.HasFormContentType &&
                request.Form.Keys.Any(key => key.Equals(formKeyName, StringComparison.InvariantCultureIgnoreCase));
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}

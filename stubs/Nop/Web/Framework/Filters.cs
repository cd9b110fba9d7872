// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Filters: admin access, permission and anti-forgery filters, form-button parameters; permission names.
using Microsoft.AspNetCore.Antiforgery;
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
    }
}

/// <summary>The host has no sign-in scheme: a request without the permission is answered 403.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
public sealed class AuthorizeAdminAttribute : TypeFilterAttribute
{
    /// <summary>
    /// Takes no ignore flag, unlike nopCommerce's, so an action cannot opt out of the check when
    /// its class carries the attribute.
    /// </summary>
    public AuthorizeAdminAttribute() : base(typeof(AuthorizeAdminFilter))
    {
    }

    private class AuthorizeAdminFilter(IPermissionService permissionService) : IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (!await permissionService.AuthorizeAsync(StandardPermission.Security.ACCESS_ADMIN_PANEL))
                context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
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
                context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
        }
    }
}

/// <summary>
/// Validates the anti-forgery token of admin POSTs. Its filter is an anti-forgery policy ordered like [AutoValidateAntiforgeryToken]'s,
/// so only the one nearest to the action validates.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
public sealed class AdminAntiForgeryAttribute : TypeFilterAttribute
{
    /// <summary>
    /// As with the admin check above, there is no ignore flag here, while nopCommerce's takes one
    /// that lets an action skip validation.
    /// </summary>
    public AdminAntiForgeryAttribute() : base(typeof(AdminAntiForgeryFilter))
    {
        Order = 1000;
    }

    private class AdminAntiForgeryFilter(IAntiforgery antiforgery) : IAsyncAuthorizationFilter, IAntiforgeryPolicy
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (!context.IsEffectivePolicy<IAntiforgeryPolicy>(this))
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

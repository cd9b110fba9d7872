// Stand-in for nopCommerce's Nop.Web.Framework.Controllers (action selection by submit button) and the admin base controllers of Nop.Web.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Controllers
{
    /// <summary>The action is chosen only for a POSTed form that holds a field with one of the names (the pressed submit button).</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        protected readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames)
        {
            _submitButtonNames = submitButtonNames;
        }

        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            if (!HttpMethods.IsPost(request.Method) || !request.HasFormContentType)
                return false;

            return request.Form.Keys.Any(key => _submitButtonNames.Any(name => key.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    using Nop.Web.Framework;
    using Nop.Web.Framework.Mvc.Filters;

    [Area(AreaNames.ADMIN)]
    [AuthorizeAdmin]
    [AdminAntiForgery]
    public abstract class BaseAdminController : Controller
    {
    }

    /// <summary>Only named by the plug-in (nameof); the stand-in has no settings pages of its own.</summary>
    public class SettingController : BaseAdminController
    {
    }
}

// Stand-in for the nopCommerce host's admin home and public login pages.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Customers;
using Nop.Services.Messages;
using Nop.Services.Plugins;

namespace Nop.Web.Controllers
{
    public class LoginController(ICustomerRegistrationService registration) : Controller
    {
        public IActionResult Index() => View("~/Views/Login/Index.cshtml");

        [HttpPost]
        public async Task<IActionResult> Index(string email, string password)
        {
            ViewBag.Result = await registration.ValidateCustomerAsync(email, password);
            return View("~/Views/Login/Index.cshtml");
        }
    }
}

namespace Nop.Web.Areas.Admin
{
    [Area("Admin")]
    public class HomeController : Controller
    {
        public IActionResult Index() => View("~/Views/Home/Index.cshtml");

        /// <summary>The admin's store scope for settings pages (0 = all stores).</summary>
        public IActionResult ChangeStoreScope(int storeId, string returnUrl)
        {
            Response.Cookies.Append(HostStoreContext.ScopeCookie, storeId.ToString());
            return LocalRedirect(string.IsNullOrEmpty(returnUrl) ? "/Admin" : returnUrl);
        }

        /// <summary>Uninstalls the plug-in as the plug-in list does; a refusal of the plug-in is shown as an error.</summary>
        [HttpPost]
        public async Task<IActionResult> UninstallPlugin([FromServices] IPluginService plugins, [FromServices] INotificationService notifications)
        {
            var type = System.Reflection.Assembly.Load(NopHost.PluginAssemblyName).GetTypes().First(t => !t.IsAbstract && typeof(BasePlugin).IsAssignableFrom(t));
            try
            {
                // UninstallAsync runs at once, inside the request; nopCommerce instead marks the
                // plug-in for uninstall and only uninstalls it when the application next starts.
                await ((IPlugin)HttpContext.RequestServices.GetRequiredService(type)).UninstallAsync();
                await plugins.MarkPluginAsUninstalledAsync(NopHost.ReadDescriptor().SystemName);
                notifications.SuccessNotification("The plug-in has been uninstalled.");
            }
            catch (NopException exception)
            {
                notifications.ErrorNotification(exception.Message);
            }
            return LocalRedirect("/Admin");
        }
    }
}

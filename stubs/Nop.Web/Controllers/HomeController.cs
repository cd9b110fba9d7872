// Stand-in for the nopCommerce host's admin home and public login pages.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Customers;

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
    }
}

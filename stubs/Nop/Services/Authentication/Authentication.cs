// Stand-in for nopCommerce's Nop.Services.Authentication(.MultiFactor/.External): only the service types the customer registration service takes.
namespace Nop.Services.Authentication
{
    public interface IAuthenticationService
    {
    }

    public class AuthenticationService : IAuthenticationService
    {
    }
}

namespace Nop.Services.Authentication.MultiFactor
{
    public interface IMultiFactorAuthenticationPluginManager
    {
    }

    public class MultiFactorAuthenticationPluginManager : IMultiFactorAuthenticationPluginManager
    {
    }
}

namespace Nop.Services.Authentication.External
{
    internal static class ExternalAuthenticationDefaults
    {
    }
}

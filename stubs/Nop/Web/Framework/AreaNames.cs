// Stand-in for nopCommerce's Nop.Web.Framework root types and the web namespaces the plug-in only imports.
namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Web.Framework.Mvc
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Web.Framework.Extensions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    internal static class NamespacePlaceholder
    {
    }
}

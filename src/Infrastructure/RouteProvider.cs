using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure;

public class RouteProvider : IRouteProvider
{
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        endpointRouteBuilder.MapControllerRoute(OpenCartMigrationDefaults.ConfigurationRouteName,
            OpenCartMigrationDefaults.ConfigurationRoute,
            new { controller = "OpenCartMigrationSettings", action = "Configure", area = AreaNames.ADMIN });

        endpointRouteBuilder.MapControllerRoute(OpenCartMigrationDefaults.DashboardRouteName,
            OpenCartMigrationDefaults.DashboardRoute,
            new { controller = "OpenCartMigrationRun", action = "Index", area = AreaNames.ADMIN });

        endpointRouteBuilder.MapControllerRoute(OpenCartMigrationDefaults.OrderStatusRouteName,
            OpenCartMigrationDefaults.OrderStatusRoute,
            new { controller = "OpenCartMigrationOrderStatus", action = "List", area = AreaNames.ADMIN });

        endpointRouteBuilder.MapControllerRoute(OpenCartMigrationDefaults.ReadmeRouteName,
            OpenCartMigrationDefaults.ReadmeRoute,
            new { controller = "OpenCartMigrationRun", action = "Readme", area = AreaNames.ADMIN });

        endpointRouteBuilder.MapControllerRoute(OpenCartMigrationDefaults.OtherRouteName,
            OpenCartMigrationDefaults.OtherRoute,
            new { controller = "OpenCartMigrationRun", action = "Other", area = AreaNames.ADMIN });
    }

    public int Priority => 0;
}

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
            new { controller = "OpenCartMigration", action = "Configure", area = AreaNames.ADMIN });

        endpointRouteBuilder.MapControllerRoute(OpenCartMigrationDefaults.DashboardRouteName,
            OpenCartMigrationDefaults.DashboardRoute,
            new { controller = "OpenCartMigration", action = "Dashboard", area = AreaNames.ADMIN });

        endpointRouteBuilder.MapControllerRoute(OpenCartMigrationDefaults.OrderStatusRouteName,
            OpenCartMigrationDefaults.OrderStatusRoute,
            new { controller = "OpenCartMigration", action = "OrderStatusMap", area = AreaNames.ADMIN });
    }

    public int Priority => 0;
}

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure;

/// <summary>Middleware registered very early — before routing and the SEO filter</summary>
public class OpenCartRedirectStartup : INopStartup
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
    }

    public void Configure(IApplicationBuilder application)
    {
        application.UseMiddleware<OpenCartRedirectMiddleware>();
    }

    public int Order => 101;
}

// Stand-in for the nopCommerce web host (Nop.Web): starts the plug-in the way the real host does.
using System.Reflection;
using Microsoft.Extensions.FileProviders;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web;

var builder = WebApplication.CreateBuilder(args);
var connectionString = builder.Configuration.GetConnectionString("Nop");
var plugin = Assembly.Load(new AssemblyName(NopHost.PluginAssemblyName));
Type[] Implementing(Type type) => plugin.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false } && type.IsAssignableFrom(t)).ToArray();

// database, stand-in tables and every [NopMigration] of the stand-in and the plug-in
NopDataSetup.Install(connectionString, plugin);

// like nopCommerce, services resolved through EngineContext outside a request come from the root provider
builder.Host.UseDefaultServiceProvider(o => o.ValidateScopes = false);
var services = builder.Services;
services.AddHttpClient();
services.AddNopCore().AddNopData(connectionString).AddNopServicesPart1().AddNopServicesPart2(plugin);
services.AddScoped<Nop.Core.IStoreContext, HostStoreContext>();
services.AddScoped<Nop.Core.IWorkContext, HostWorkContext>();
services.AddHostedService<ScheduleTaskRunner>();
services.AddControllersWithViews().AddApplicationPart(plugin)
    .AddRazorRuntimeCompilation(o => o.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)));

// the plug-in's parts, found the way the type finder finds them (settings and consumers: AddNopServicesPart2)
foreach (var type in Implementing(typeof(IScheduleTask)).Concat(Implementing(typeof(BasePlugin))))
    services.AddScoped(type);
var startups = Implementing(typeof(INopStartup)).Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order).ToList();
foreach (var startup in startups)
    startup.ConfigureServices(services, builder.Configuration);

var app = builder.Build();
EngineContext.Initialize(app.Services);
await NopHost.SeedAsync(app.Services);
await NopHost.InstallPluginsAsync(app.Services, Implementing(typeof(BasePlugin)));

foreach (var startup in startups)
    startup.Configure(app);
app.UseRouting();
foreach (var routes in Implementing(typeof(IRouteProvider)).Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(r => r.Priority))
    routes.RegisterRoutes(app);
app.MapAreaControllerRoute("admin", "Admin", "Admin/{controller=Home}/{action=Index}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.Run();

public partial class Program;

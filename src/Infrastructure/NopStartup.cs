using System.Net.Http;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Validators;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using FluentValidation;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Customers;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure {
    public class NopStartup : INopStartup {

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration) {
            var downloaderClientBuilder = services.AddHttpClient<OpenCartFileDownloader>();
            downloaderClientBuilder.WithProxy();
            downloaderClientBuilder.ConfigurePrimaryHttpMessageHandler((handler, _) => DisableAutoRedirect(handler));

            var bridgeClientBuilder = services.AddHttpClient<BridgeSource>();
            bridgeClientBuilder.WithProxy();
            bridgeClientBuilder.ConfigurePrimaryHttpMessageHandler((handler, _) => DisableAutoRedirect(handler));

            services.AddScoped<OpenCartSourceFactory>();
            services.AddScoped<SchemaDetector>();
            services.AddScoped<MigrationSettingsService>();
            services.AddScoped<MigrationRunService>();
            services.AddScoped<MigrationStagingService>();
            services.AddScoped<MigrationMapService>();
            services.AddScoped<MigrationLogService>();
            services.AddScoped<MigrationRedirectService>();
            services.AddScoped<MigrationUndoService>();
            services.AddScoped<MigrationClearService>();
            services.AddScoped<MigrationOrderStatusService>();
            services.AddScoped<AddressHelper>();
            services.AddScoped<SlugHelper>();
            services.AddScoped<WeightHelper>();
            services.AddScoped<DimensionHelper>();

            services.AddSingleton<MigrationJobRunner>();
            services.AddScoped<MigrationServices>();
            services.AddScoped<MigrationEngine>();

            services.AddScoped<IEntityMigrator, SourceMigrator>();
            services.AddScoped<IEntityMigrator, LocalizationMigrator>();
            services.AddScoped<IEntityMigrator, CategoryMigrator>();
            services.AddScoped<IEntityMigrator, ManufacturerMigrator>();
            services.AddScoped<IEntityMigrator, OptionMigrator>();
            services.AddScoped<IEntityMigrator, AttributeMigrator>();
            services.AddScoped<IEntityMigrator, ProductMigrator>();
            services.AddScoped<IEntityMigrator, CustomerMigrator>();
            services.AddScoped<IEntityMigrator, CouponMigrator>();
            services.AddScoped<IEntityMigrator, VoucherMigrator>();
            services.AddScoped<IEntityMigrator, OrderMigrator>();
            services.AddScoped<IEntityMigrator, ReturnMigrator>();
            services.AddScoped<IEntityMigrator, ReviewMigrator>();
            services.AddScoped<IEntityMigrator, InformationMigrator>();
            services.AddScoped<IEntityMigrator, SeoUrlMigrator>();

            services.AddScoped<PasswordRecoveryService>();
            services.AddScoped<ICustomerRegistrationService, OpenCartCustomerRegistrationService>();
            services.AddScoped(_ => new ZENDATRALogger(true));

            services.AddTransient<IValidator<ConfigurationModel>, ConfigurationValidator>();
            services.AddTransient<IValidator<RedirectModel>, RedirectValidator>();
        }

        private static void DisableAutoRedirect(System.Net.Http.HttpMessageHandler handler) {
            if (handler is HttpClientHandler httpClientHandler)
                httpClientHandler.AllowAutoRedirect = false;
            else if (handler is SocketsHttpHandler socketsHandler)
                socketsHandler.AllowAutoRedirect = false;
        }

        public void Configure(IApplicationBuilder application) { }

        public int Order => 3000;
    }
}

using FluentMigrator.Runner;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Menu;
using System;
using System.Linq;
using System.Threading.Tasks;
using Nop.Web.Framework.Infrastructure;
using Nop.Core.Domain.Cms;
using Nop.Services.Common;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit;

public class OpenCartMigrationPlugin : BasePlugin, IMiscPlugin
{
    protected readonly INopUrlHelper _nopUrlHelper;
    protected readonly IRepository<Nop.Core.Domain.Common.GenericAttribute> _genericAttributeRepository;
    protected readonly IScheduleTaskService _scheduleTaskService;
    protected readonly ISettingService _settingService;
    protected readonly MigrationJobRunner _jobRunner;

    public OpenCartMigrationPlugin(
        INopUrlHelper nopUrlHelper,
        IRepository<Nop.Core.Domain.Common.GenericAttribute> genericAttributeRepository,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        MigrationJobRunner jobRunner)
    {
        _nopUrlHelper = nopUrlHelper;
        _genericAttributeRepository = genericAttributeRepository;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _jobRunner = jobRunner;
    }

    protected async Task InstallScheduleTasksAsync()
    {
        var (name, type, seconds) = OpenCartMigrationDefaults.WatchdogTask;
        if (await _scheduleTaskService.GetTaskByTypeAsync(type) is not null)
            return;
        await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
        {
            Enabled = true,
            LastEnabledUtc = DateTime.UtcNow,
            Seconds = seconds,
            Name = name,
            Type = type,
            StopOnError = false
        });
    } 

    public override string GetConfigurationPageUrl() => _nopUrlHelper.RouteUrl(OpenCartMigrationDefaults.ConfigurationRouteName);

    public override async Task InstallAsync()
    {
        await _settingService.SaveSettingAsync(new OpenCartMigrationSettings
        {
            Enabled = false,
            Transport = SourceTransport.MySql,
            DbHost = string.Empty,
            DbPort = OpenCartMigrationDefaults.DefaultPort,
            DbName = string.Empty,
            DbUser = string.Empty,
            DbPassword = string.Empty,
            DbSslMode = DbSslMode.Preferred,
            DbCharset = OpenCartMigrationDefaults.DefaultCharset,
            DbConnectionTimeoutSeconds = 15,
            DbCommandTimeoutSeconds = 120,
            TablePrefix = OpenCartMigrationDefaults.DefaultTablePrefix,
            BridgeUrl = string.Empty,
            BridgeToken = string.Empty,
            StoreUrl = string.Empty,
            ImageSource = ImageSource.StoreUrl,
            ImagesLocalPath = string.Empty,
            DownloadsLocalPath = string.Empty,
            SourceStoreId = -1,
            SourceLanguageCode = string.Empty,
            SourceTimeZoneId = string.Empty,
            SchemaFamilyOverride = SchemaFamily.Auto,
            LimitToTargetStore = false,
            PageSize = 500,
            ImportCategories = true,
            MatchExistingCategoriesBySlug = true,
            CategoriesParentCategoryId = 0,
            TopCategoriesToMainMenu = true,
            ImportManufacturers = true,
            ImportOptions = true,
            CreatePredefinedAttributeValues = true,
            TranslateAttributes = true,
            ImportAttributes = true,
            ImportFilters = true,
            ImportProducts = true,
            ProductPublishMode = ProductPublishMode.AsInOpenCart,
            SkuSource = SkuSource.SkuThenModel,
            MatchExistingProductsBy = MatchExistingProductsBy.None,
            ImportTags = true,
            GenerateShortDescription = false,
            ImportRelatedProducts = true,
            SpecialsMode = SpecialsMode.Auto,
            ImportQuantityDiscounts = true,
            ImportDownloads = true,
            SkipDownloadsLargerThanMb = 200,
            SkipRecurringProducts = true,
            VariantMode = VariantMode.SeparateProducts,
            BackordersForPreorderStatuses = true,
            MaxCombinationsPerProduct = 500,
            UseImageSquaresForImageOptions = true,
            CreateTaxCategories = true,
            DefaultTaxCategoryId = 0,
            SanitizeHtml = true,
            DownloadImages = true,
            ImageDownloadParallelism = 4,
            SkipImagesLargerThanMb = 20,
            RemoveMissingPictures = false,
            OverwriteExisting = true,
            UpdateOnlyChanged = true,
            OverwriteAdminEditableFields = false,
            CreateMissingCountries = false,
            CreateMissingStates = true,
            UnknownCurrencyMode = UnknownCurrencyMode.UsePrimaryRate1,
            CreateOtherCurrencies = false,
            MapDefaultCustomerGroupToRegistered = true,
            CustomerGroupRolePrefix = OpenCartMigrationDefaults.CustomerGroupRolePrefixDefault,
            ImportCustomers = true,
            PasswordMode = PasswordMode.LegacyLogin,
            FixedPassword = string.Empty,
            SendPasswordRecoveryOnlyToCustomersWithOrders = true,
            ImportInactiveCustomers = true,
            ImportAddresses = true,
            ImportWishlists = true,
            ImportRewardPoints = false,
            ImportNewsletterSubscriptions = true,
            AllowInvalidEmails = false,
            DefaultCustomerRoleSystemName = NopCustomerDefaults.RegisteredRoleName,
            ExtraCustomerRoleSystemName = string.Empty,
            ImportOrders = true,
            OrdersFromDateUtc = null,
            OrdersToDateUtc = null,
            ImportMissingOrders = false,
            OrderNumberMode = OrderNumberMode.OpenCartOrderId,
            OrderNumberPrefix = string.Empty,
            PaymentMethodFromCode = true,
            CreateShipmentsForShippedStatuses = true,
            ImportOrderHistoryAsNotes = true,
            ImportOrderNotes = true,
            PlaceholderProductsForDeletedProducts = true,
            AdjustStockOnOrderImport = false,
            RecordCouponUsage = true,
            RecordVoucherUsage = true,
            ImportCoupons = true,
            ImportVouchers = true,
            ImportReturns = true,
            ImportReviews = true,
            ImportUnapprovedReviews = true,
            ImportInformation = true,
            TopicTemplateId = 0,
            ImportSeoUrls = true,
            LocalizedSlugs = true,
            MaterializeRedirectRows = true,
            RedirectsEnabled = true,
            RedirectStatusCode = 301,
            RedirectPreserveQueryString = true,
            FailOnErrorThresholdPercent = 25,
            LogMode = MigrationLogMode.All,
            StaleAfterMinutes = 3,
            AutoResumeAfterRestart = true,
            StagingRetentionDays = 7,
            PasswordRecoveryBatchSize = 200,
            LegacyPasswordRetentionDays = 180,
            LogRetentionDays = 30,
            showDebugInfo = false,
            Version = 100
        });
        await InstallScheduleTasksAsync();
        await OpenCartMigrationToolkit.Logger.InstallLocaleResources.InstallAsync();
        await base.InstallAsync();
    }

    public override async Task UninstallAsync()
    {
        // refuse while a migration run is active
        if (await _jobRunner.IsRunningAsync())
            throw new Nop.Core.NopException("A migration is running. Stop it before uninstalling this plugin.");

        // wipe the plugin's state
        // 1. generic attributes holding migration state
        await _genericAttributeRepository.DeleteAsync(g => g.Key.StartsWith(OpenCartMigrationDefaults.StateKeyPrefix));
        //2. settings
        await _settingService.DeleteSettingAsync<OpenCartMigrationSettings>();
        //3. schedule tasks
        if (await _scheduleTaskService.GetTaskByTypeAsync(OpenCartMigrationDefaults.WatchdogTask.Item2) is ScheduleTask watchdogTask)
            await _scheduleTaskService.DeleteTaskAsync(watchdogTask);
        //4. locale resources
        await OpenCartMigrationToolkit.Logger.InstallLocaleResources.UnInstallAsync();
        await base.UninstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        var settings = await _settingService.LoadSettingAsync<OpenCartMigrationSettings>();
        if (settings.Version < 100)
        {
            settings.Version = 100;
            await _settingService.SaveSettingAsync(settings, x => x.Version);
            await _settingService.ClearCacheAsync();
        }

        await InstallScheduleTasksAsync();
        await OpenCartMigrationToolkit.Logger.InstallLocaleResources.UpdateAsync();

        await base.UpdateAsync(currentVersion, targetVersion);
    }
}

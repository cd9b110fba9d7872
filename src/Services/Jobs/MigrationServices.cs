using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Domain.Media;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs
{
    /// <summary>
    /// The nopCommerce and migration-toolkit services the engine and every load step depend on.
    /// </summary>
    public class MigrationServices
    {
        public MigrationServices(
            AddressHelper addressHelper,
            DimensionHelper dimensionHelper,
            ICurrencyService currencyService,
            IGenericAttributeService genericAttributeService,
            ILocalizationService localizationService,
            ILocalizedEntityService localizedEntityService,
            MediaSettings mediaSettings,
            IPictureService pictureService,
            IStoreMappingService storeMappingService,
            IUrlRecordService urlRecordService,
            MigrationLogService logService,
            MigrationMapService mapService,
            MigrationOrderStatusService orderStatusService,
            MigrationRunService runService,
            MigrationSettingsService settingsService,
            MigrationStagingService stagingService,
            OpenCartFileDownloader fileDownloader,
            OpenCartSourceFactory sourceFactory,
            SlugHelper slugHelper,
            WeightHelper weightHelper)
        {
            AddressHelper = addressHelper;
            DimensionHelper = dimensionHelper;
            CurrencyService = currencyService;
            GenericAttributeService = genericAttributeService;
            LocalizationService = localizationService;
            LocalizedEntityService = localizedEntityService;
            MediaSettings = mediaSettings;
            PictureService = pictureService;
            StoreMappingService = storeMappingService;
            UrlRecordService = urlRecordService;
            LogService = logService;
            MapService = mapService;
            OrderStatusService = orderStatusService;
            RunService = runService;
            SettingsService = settingsService;
            StagingService = stagingService;
            FileDownloader = fileDownloader;
            SourceFactory = sourceFactory;
            SlugHelper = slugHelper;
            WeightHelper = weightHelper;
        }
        public AddressHelper AddressHelper { get; }
        public DimensionHelper DimensionHelper { get; }
        public ICurrencyService CurrencyService { get; }
        public IGenericAttributeService GenericAttributeService { get; }
        public ILocalizationService LocalizationService { get; }
        public ILocalizedEntityService LocalizedEntityService { get; }
        public MediaSettings MediaSettings { get; }
        public IPictureService PictureService { get; }
        public IStoreMappingService StoreMappingService { get; }
        public IUrlRecordService UrlRecordService { get; }
        public MigrationLogService LogService { get; }
        public MigrationMapService MapService { get; }
        public MigrationOrderStatusService OrderStatusService { get; }
        public MigrationRunService RunService { get; }
        public MigrationSettingsService SettingsService { get; }
        public MigrationStagingService StagingService { get; }
        public OpenCartFileDownloader FileDownloader { get; }
        public OpenCartSourceFactory SourceFactory { get; }
        /// <summary>
        /// The migration toolkit's slug helper.
        /// </summary>
        public SlugHelper SlugHelper { get; }
        /// <summary>
        /// The migration toolkit's weight helper.
        /// </summary>
        public WeightHelper WeightHelper { get; }
    }
}

using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Validators;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using static Nop.Services.Extensions;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Tax;
using Nop.Services.Topics;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers
{
    /// <summary>
    /// The configuration controller of the "OpenCart Migration Toolkit" plugin.
    /// </summary>
    public partial class OpenCartMigrationSettingsController : BaseAdminController
    {
        #region Fields

        protected readonly ZENDATRALogger _zendatraLogger;
        protected readonly ICustomerService _customerService;
        protected readonly IDateTimeHelper _dateTimeHelper;
        protected readonly IGenericAttributeService _genericAttributeService;
        protected readonly ILocalizationService _localizationService;
        protected readonly INopFileProvider _fileProvider;
        protected readonly INotificationService _notificationService;
        protected readonly ISettingService _settingService;
        protected readonly IStaticCacheManager _staticCacheManager;
        protected readonly IStoreContext _storeContext;
        protected readonly ITaxCategoryService _taxCategoryService;
        protected readonly ITopicTemplateService _topicTemplateService;
        protected readonly IWorkContext _workContext;

        protected readonly MigrationSettingsService _migrationSettingsService;

        protected ConnectionInfoModel? _checkedConnection;

        #endregion Fields

        #region Ctor

        public OpenCartMigrationSettingsController(ZENDATRALogger zendatraLogger,
            ICustomerService customerService,
            IDateTimeHelper dateTimeHelper,
            IGenericAttributeService genericAttributeService,
            ILocalizationService localizationService,
            INopFileProvider fileProvider,
            INotificationService notificationService,
            ISettingService settingService,
            IStaticCacheManager staticCacheManager,
            IStoreContext storeContext,
            ITaxCategoryService taxCategoryService,
            ITopicTemplateService topicTemplateService,
            IWorkContext workContext,
            MigrationSettingsService migrationSettingsService)
        {
            _zendatraLogger = zendatraLogger;
            _customerService = customerService;
            _dateTimeHelper = dateTimeHelper;
            _genericAttributeService = genericAttributeService;
            _localizationService = localizationService;
            _fileProvider = fileProvider;
            _notificationService = notificationService;
            _settingService = settingService;
            _staticCacheManager = staticCacheManager;
            _storeContext = storeContext;
            _taxCategoryService = taxCategoryService;
            _topicTemplateService = topicTemplateService;
            _workContext = workContext;
            _migrationSettingsService = migrationSettingsService;
        }

        #endregion Ctor

        #region Methods

        protected async Task LogMessageAsync(string message)
        {
            var migrationSettings = await _migrationSettingsService.LoadAsync();
            if (!migrationSettings.showDebugInfo)
                return;

            await _zendatraLogger.LogMessageAsync(message);
        }

        protected async Task<string> GetResourceAsync(string name)
        {
            return await _localizationService.GetResourceAsync(OpenCartMigrationDefaults.ResourcePrefix + name);
        }

        protected async Task ClearSettingsCacheAsync()
        {
            await _settingService.ClearCacheAsync();
            await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
            await _migrationSettingsService.ClearConnectionCacheAsync(true);
        }

        protected static async Task<IList<SelectListItem>> ToListAsync<TEnum>(TEnum value) where TEnum : struct
        {
            return (await value.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        }

        protected string GetBridgeTemplatePath()
        {
            return _fileProvider.MapPath(PluginLog.Folder + "/" + OpenCartMigrationDefaults.BridgeFileName);
        }

        protected async Task PrepareListsAsync(ConfigurationModel model, int storeScope)
        {
            await PrepareConfigurationModelAsync(model, storeScope);
        }

        protected partial Task SaveDebugSettingsAsync(ConfigurationModel model);

        #endregion Methods

        #region Methods (common)

        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public partial Task<IActionResult> Configure();

        [HttpPost, ActionName("Configure")]
        [FormValueRequired("save")]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            await SaveDebugSettingsAsync(model);

            if (!ModelState.IsValid)
                return await Configure();

            await SaveSettingsAsync(model);
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync(OpenCartMigrationDefaults.ResourcePrefix + "Notification.Success"));

            return await Configure();
        }

        [HttpPost, ActionName("Configure")]
        [FormValueRequired("check-connection")]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> CheckConnection(ConfigurationModel model)
        {
            await SaveDebugSettingsAsync(model);

            if (!ModelState.IsValid)
                return await Configure();

            await SaveSettingsAsync(model);

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _migrationSettingsService.LoadAsync(storeScope);
            var targetStoreId = await _migrationSettingsService.GetTargetStoreIdAsync(storeScope);

            _checkedConnection = await _migrationSettingsService.CheckConnectionAsync(settings, targetStoreId, HttpContext.RequestAborted);
            await _migrationSettingsService.ClearConnectionCacheAsync(false);

            if (_checkedConnection.Success)
            {
                var version = string.IsNullOrEmpty(_checkedConnection.OpenCartVersion)
                    ? _checkedConnection.SchemaFamilyName
                    : _checkedConnection.OpenCartVersion;

                _notificationService.SuccessNotification(string.Format(
                    await GetResourceAsync("Notification.ConnectionSuccess"),
                    string.IsNullOrEmpty(_checkedConnection.StoreName) ? _checkedConnection.Database : _checkedConnection.StoreName,
                    version,
                    _checkedConnection.TransportName));
            }
            else
            {
                _notificationService.ErrorNotification(string.Format(await GetResourceAsync("Notification.ConnectionFailed"), _checkedConnection.Error));
            }

            return await Configure();
        }

        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public partial Task<IActionResult> GenerateBridgeToken(ConfigurationModel model);

        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> DownloadBridge()
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _migrationSettingsService.LoadAsync(storeScope);

            if (!ConfigurationValidator.IsValidBridgeToken(settings.BridgeToken))
            {
                _notificationService.ErrorNotification(await GetResourceAsync("Notification.BridgeDownloadInvalidToken"));

                return RedirectToAction("Configure", "OpenCartMigrationSettings", new { area = AreaNames.ADMIN });
            }

            var path = GetBridgeTemplatePath();
            var template = _fileProvider.FileExists(path) ? await _fileProvider.ReadAllTextAsync(path, Encoding.UTF8) : null;
            var placeholderString = OpenCartMigrationDefaults.BridgeTokenPlaceholder;
            var placeholderIndex = template?.IndexOf(placeholderString, StringComparison.Ordinal) ?? -1;
            if (placeholderIndex < 0)
            {
                _notificationService.ErrorNotification(string.Format(await GetResourceAsync("Notification.BridgeDownloadTemplateMissing"), path));

                return RedirectToAction("Configure", "OpenCartMigrationSettings", new { area = AreaNames.ADMIN });
            }

            var content = template![..placeholderIndex] + settings.BridgeToken + template[(placeholderIndex + placeholderString.Length)..];

            await LogMessageAsync($"Downloaded the generated bridge file for store scope {storeScope}");

            return File(new UTF8Encoding(false).GetBytes(content), "text/x-php", OpenCartMigrationDefaults.BridgeFileName);
        }

        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> ClearLogFile()
        {
            var error = await _zendatraLogger.ClearLogFileAsync();
            if (string.IsNullOrEmpty(error))
            {
                _notificationService.SuccessNotification(await GetResourceAsync("Notification.LogCleared"));
            }
            else
            {
                _notificationService.ErrorNotification(string.Format(await GetResourceAsync("Notification.LogClearFailed"), error));
            }

            return RedirectToAction("Configure", "OpenCartMigrationSettings", new { area = AreaNames.ADMIN });
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
        public async Task<IActionResult> GetLogFile()
        {
            var (content, error) = await _zendatraLogger.ReadAllBytesAsync();
            if (content is not null)
                return File(content, MimeTypes.TextPlain, _zendatraLogger.GetFileName());

            if (string.IsNullOrEmpty(error))
            {
                _notificationService.WarningNotification(await GetResourceAsync("Notification.LogFileNotFound"));
            }
            else
            {
                _notificationService.ErrorNotification(string.Format(await GetResourceAsync("Notification.LogFileFailed"), error));
            }

            return RedirectToAction("Configure", "OpenCartMigrationSettings", new { area = AreaNames.ADMIN });
        }

        #endregion
    }
}

using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;


namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers
{
    public partial class OpenCartMigrationSettingsController : BaseAdminController
    {
        protected async partial Task SaveDebugSettingsAsync(ConfigurationModel model)
        {
            // Logic to save settings

            // Save settings
            var configSettings = await _migrationSettingsService.LoadAsync();
            configSettings.showDebugInfo = model.showDebugInfo;

            await _settingService.SaveSettingAsync(configSettings, settings => settings.showDebugInfo, clearCache: false);

            // Clear the cached settings
            await ClearSettingsCacheAsync();
        }
    }
}

using System.Security.Cryptography;
using System.Text.Encodings.Web;
using FluentValidation;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Validators;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public partial class OpenCartMigrationSettingsController : BaseAdminController
{
    public async partial Task<IActionResult> GenerateBridgeToken(ConfigurationModel model)
    {
        await SaveDebugSettingsAsync(model);

        ModelState.Remove(OpenCartMigrationLocalizationKeys.TestUrlRequired);

        if (!ModelState.IsValid)
            return await Configure();

        await SaveSettingsAsync(model);

        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _migrationSettingsService.LoadAsync(storeScope);

        settings.BridgeToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(OpenCartMigrationDefaults.BridgeTokenLength / 2));
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.BridgeToken, true, storeScope, false);

        await ClearSettingsCacheAsync();
        await LogMessageAsync($"OpenCart migration settings regenerated bridge token in store scope {storeScope}.");

        ModelState.Clear();
        _notificationService.SuccessNotification(await GetResourceAsync(OpenCartMigrationLocalizationKeys.RegenerateBridgeTokenSuccess));

        return await Configure();
    }
}

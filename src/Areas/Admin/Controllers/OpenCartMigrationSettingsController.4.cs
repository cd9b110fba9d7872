using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure.Configuration;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.SeoMigration;
using Microsoft.AspNetCore.Mvc.Rendering;
using MySqlConnector;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Services.Topics;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models.Extensions;
using System.Globalization;
using static MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.MigrationSettingsService;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers;

public partial class OpenCartMigrationSettingsController : BaseAdminController
{
    public virtual async Task PrepareConfigurationModelAsync(ConfigurationModel model, int storeScope)
    {
        model.AvailableTransports = await ToListAsync(SourceTransport.MySql);
        model.AvailableSslModes = await ToListAsync(DbSslMode.Preferred);
        model.AvailableImageSources = await ToListAsync(ImageSource.StoreUrl);
        model.AvailableSchemaFamilies = await ToListAsync(SchemaFamily.Auto);
        model.AvailableProductPublishModes = await ToListAsync(ProductPublishMode.AsInOpenCart);
        model.AvailableSkuSources = await ToListAsync(SkuSource.SkuThenModel);
        model.AvailableMatchExistingProductsBy = await ToListAsync(MatchExistingProductsBy.None);
        model.AvailableSpecialsModes = await ToListAsync(SpecialsMode.Auto);
        model.AvailableVariantModes = await ToListAsync(VariantMode.SeparateProducts);
        model.AvailablePasswordModes = await ToListAsync(PasswordMode.LegacyLogin);
        model.AvailableOrderNumberModes = await ToListAsync(OrderNumberMode.OpenCartOrderId);
        model.AvailableUnknownCurrencyModes = await ToListAsync(UnknownCurrencyMode.UsePrimaryRate1);
        model.AvailableLogModes = await ToListAsync(MigrationLogMode.All);

        var migrationSettingsService = _migrationSettingsService;
        var connectionInfo = await migrationSettingsService.GetLastConnectionAsync(await _migrationSettingsService.GetTargetStoreIdAsync(storeScope));

        var storeUnknownResource = await _localizationService.GetResourceAsync("Admin.Common.Unknown");
        var storesResource = await _localizationService.GetResourceAsync("Admin.OpenCart.Migration.Source.ReadingStores");
        model.AvailableSourceStores.Add(new SelectListItem(storesResource, string.Empty));

        var defaultStore = connectionInfo?.Stores?.FirstOrDefault(store => store.StoreId == 0);
        model.AvailableSourceStores.Add(new SelectListItem(string.IsNullOrEmpty(defaultStore?.Name)
            ? storeUnknownResource : $"{storeUnknownResource} - {defaultStore.Name}",
            ConfigurationDefaults.DefaultStorePlaceholder));

        foreach (var store in connectionInfo?.Stores ?? new List<ConnectionStoreModel>())
        {
            if (store.StoreId <= 0)
                continue;

            var storeDisplayName = !string.IsNullOrEmpty(store.Url)
                ? $"{store.StoreId} - {store.Name} <{store.Url}>"
                : $"{store.StoreId} - {store.Name}";

            model.AvailableSourceStores.Add(new SelectListItem(storeDisplayName, store.StoreId.ToString()));
        }

        if (!model.AvailableSourceStores.Any(item =>
                int.TryParse(item.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var storeId)
                && storeId == model.SourceStoreId))
        {
            model.AvailableSourceStores.Add(new SelectListItem(
                $"OpenCart store #{model.SourceStoreId}",
                model.SourceStoreId.ToString()));
        }

        var languagesResource = await _localizationService.GetResourceAsync("Admin.OpenCart.Migration.Source.ReadingLanguages");
        model.AvailableSourceLanguages.Add(new SelectListItem(languagesResource, string.Empty));

        var mappedToFormat = await _localizationService.GetResourceAsync("Admin.OpenCart.Migration.Source.MappedTo");
        var autoOption = await _localizationService.GetResourceAsync("Admin.Common.Auto");

        foreach (var language in connectionInfo?.Languages ?? new List<ConnectionLanguageModel>())
        {
            if (string.IsNullOrEmpty(language.Code))
                continue;

            var mapping = string.IsNullOrEmpty(language.NopLanguage)
                ? autoOption
                : string.Format(mappedToFormat, language.NopLanguage);

            model.AvailableSourceLanguages.Add(new SelectListItem(
                $"{language.Name} <{language.Code}>{(language.IsDefault ? " *" : string.Empty)} - {mapping}",
                language.Code));
        }

        if (!string.IsNullOrEmpty(model.SourceLanguageCode)
            && !model.AvailableSourceLanguages.Any(item => item.Value == model.SourceLanguageCode))
        {
            model.AvailableSourceLanguages.Add(new SelectListItem(model.SourceLanguageCode, model.SourceLanguageCode));
        }

        foreach (var timeZone in TimeZoneInfo.GetSystemTimeZones())
            model.AvailableTimeZones.Add(new SelectListItem(timeZone.DisplayName, timeZone.Id));

        var taxCategoriesResource = await _localizationService.GetResourceAsync("Admin.OpenCart.Migration.Source.ReadingTaxCategories");
        model.AvailableTaxCategories.Add(new SelectListItem(taxCategoriesResource, ConfigurationDefaults.DefaultStorePlaceholder));

        foreach (var taxCategory in await _taxCategoryService.GetAllTaxCategoriesAsync())
            model.AvailableTaxCategories.Add(new SelectListItem(taxCategory.Name, taxCategory.Id.ToString()));

        var topicTemplatesResource = await _localizationService.GetResourceAsync("Admin.OpenCart.Migration.Source.ReadingTopicTemplates");
        model.AvailableTopicTemplates.Add(new SelectListItem(topicTemplatesResource, ConfigurationDefaults.DefaultStorePlaceholder));

        foreach (var topicTemplate in await _topicTemplateService.GetAllTopicTemplatesAsync())
            model.AvailableTopicTemplates.Add(new SelectListItem(topicTemplate.Name, topicTemplate.Id.ToString()));

        foreach (var role in (await _customerService.GetAllCustomerRolesAsync(true))
            .Where(role => !string.IsNullOrEmpty(role.SystemName)
                && role.SystemName != NopCustomerDefaults.GuestsRoleName
                && role.SystemName != NopCustomerDefaults.AdministratorsRoleName))
        {
            model.AvailableCustomerRoles.Add(new SelectListItem(role.Name, role.SystemName));
        }

        if (!string.IsNullOrEmpty(model.DefaultCustomerRoleSystemName)
            && !model.AvailableCustomerRoles.Any(item => item.Value == model.DefaultCustomerRoleSystemName))
        {
            model.AvailableCustomerRoles.Add(new SelectListItem(model.DefaultCustomerRoleSystemName, model.DefaultCustomerRoleSystemName));
        }

        var noRedirectStatusCodeResource = await _localizationService.GetResourceAsync("Admin.OpenCart.Migration.Seo.StatusCode.None");
        model.AvailableRedirectStatusCodes.Add(new SelectListItem(noRedirectStatusCodeResource, ((int)SeoRedirectStatusCode.NoRedirect).ToString()));
        var permantenctRedirectStatusCodeResource = await _localizationService.GetResourceAsync("Admin.OpenCart.Migration.Seo.StatusCode.301");
        model.AvailableRedirectStatusCodes.Add(new SelectListItem(permantenctRedirectStatusCodeResource, ((int)SeoRedirectStatusCode.Permanenct).ToString()));
    }
}

using System.Linq.Expressions;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers;

/// <summary>
/// Controller of the Admin settings page.
/// </summary>
public partial class OpenCartMigrationSettingsController : BaseAdminController
{
    [AuthorizeAdmin]
    [AutoValidateAntiforgeryToken]
    public async partial Task<IActionResult> Configure()
    {
        //install locale resources if necessary
        await InstallLocaleResources.UpdateAsync();

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var migrationSettings = await _migrationSettingsService.LoadAsync(storeId);

        var sharedSettings = storeId > 0 ? await _migrationSettingsService.LoadAsync(0) : migrationSettings;

        var customer = await _workContext.GetCurrentCustomerAsync();

        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeId,

            //General
            Enabled = migrationSettings.Enabled,

            //Connection
            TransportId = (int)migrationSettings.Transport,
            DbHost = migrationSettings.DbHost,
            DbPort = migrationSettings.DbPort,
            DbName = migrationSettings.DbName,
            DbUser = migrationSettings.DbUser,
            DbPassword = migrationSettings.DbPassword,
            DbSslModeId = (int)migrationSettings.DbSslMode,
            DbCharset = migrationSettings.DbCharset,
            DbConnectionTimeoutSeconds = migrationSettings.DbConnectionTimeoutSeconds,
            DbCommandTimeoutSeconds = migrationSettings.DbCommandTimeoutSeconds,
            TablePrefix = migrationSettings.TablePrefix,
            BridgeUrl = migrationSettings.BridgeUrl,
            BridgeToken = migrationSettings.BridgeToken,
            StoreUrl = migrationSettings.StoreUrl,

            //Images
            ImageSourceId = (int)migrationSettings.ImageSource,
            ImagesLocalPath = migrationSettings.ImagesLocalPath,
            DownloadsLocalPath = migrationSettings.DownloadsLocalPath,

            //General settings
            SourceStoreId = migrationSettings.SourceStoreId,
            SourceLanguageCode = migrationSettings.SourceLanguageCode,
            SourceTimeZoneId = migrationSettings.SourceTimeZoneId,
            SchemaFamilyOverrideId = (int)migrationSettings.SchemaFamilyOverride,
            LimitToTargetStore = migrationSettings.LimitToTargetStore,

            //Catalog
            ImportCategories = migrationSettings.ImportCategories,
            MatchExistingCategoriesBySlug = migrationSettings.MatchExistingCategoriesBySlug,
            CategoriesParentCategoryId = migrationSettings.CategoriesParentCategoryId,
            TopCategoriesToMainMenu = migrationSettings.TopCategoriesToMainMenu,

            ImportManufacturers = migrationSettings.ImportManufacturers,
            ImportOptions = migrationSettings.ImportOptions,

            CreatePredefinedAttributeValues = migrationSettings.CreatePredefinedAttributeValues,

            TranslateAttributes = migrationSettings.TranslateAttributes,
            ImportAttributes = migrationSettings.ImportAttributes,
            ImportFilters = migrationSettings.ImportFilters,

            ImportProducts = migrationSettings.ImportProducts,
            ProductPublishModeId = (int)migrationSettings.ProductPublishMode,
            SkuSourceId = (int)migrationSettings.SkuSource,
            MatchExistingProductsById = (int)migrationSettings.MatchExistingProductsBy,
            ImportTags = migrationSettings.ImportTags,
            GenerateShortDescription = migrationSettings.GenerateShortDescription,
            ImportRelatedProducts = migrationSettings.ImportRelatedProducts,
            SpecialsModeId = (int)migrationSettings.SpecialsMode,
            ImportQuantityDiscounts = migrationSettings.ImportQuantityDiscounts,
            ImportDownloads = migrationSettings.ImportDownloads,
            SkipDownloadsLargerThanMb = migrationSettings.SkipDownloadsLargerThanMb,
            SkipRecurringProducts = migrationSettings.SkipRecurringProducts,

            VariantModeId = (int)migrationSettings.VariantMode,
            BackordersForPreorderStatuses = migrationSettings.BackordersForPreorderStatuses,
            MaxCombinationsPerProduct = migrationSettings.MaxCombinationsPerProduct,
            UseImageSquaresForImageOptions = migrationSettings.UseImageSquaresForImageOptions,

            CreateTaxCategories = migrationSettings.CreateTaxCategories,
            DefaultTaxCategoryId = migrationSettings.DefaultTaxCategoryId,

            SanitizeHtml = migrationSettings.SanitizeHtml,

            DownloadImages = migrationSettings.DownloadImages,
            ImageDownloadParallelism = migrationSettings.ImageDownloadParallelism,
            SkipImagesLargerThanMb = migrationSettings.SkipImagesLargerThanMb,
            RemoveMissingPictures = migrationSettings.RemoveMissingPictures,

            OverwriteExisting = migrationSettings.OverwriteExisting,
            UpdateOnlyChanged = migrationSettings.UpdateOnlyChanged,
            OverwriteAdminEditableFields = migrationSettings.OverwriteAdminEditableFields,

            //Customers
            ImportCustomers = migrationSettings.ImportCustomers,
            PasswordModeId = (int)migrationSettings.PasswordMode,
            FixedPassword = migrationSettings.FixedPassword,
            SendPasswordRecoveryOnlyToCustomersWithOrders = migrationSettings.SendPasswordRecoveryOnlyToCustomersWithOrders,
            ImportInactiveCustomers = migrationSettings.ImportInactiveCustomers,
            ImportAddresses = migrationSettings.ImportAddresses,
            ImportWishlists = migrationSettings.ImportWishlists,
            ImportRewardPoints = migrationSettings.ImportRewardPoints,
            ImportNewsletterSubscriptions = migrationSettings.ImportNewsletterSubscriptions,
            AllowInvalidEmails = migrationSettings.AllowInvalidEmails,
            MapDefaultCustomerGroupToRegistered = migrationSettings.MapDefaultCustomerGroupToRegistered,
            CustomerGroupRolePrefix = migrationSettings.CustomerGroupRolePrefix,
            DefaultCustomerRoleSystemName = migrationSettings.DefaultCustomerRoleSystemName,
            ExtraCustomerRoleSystemName = migrationSettings.ExtraCustomerRoleSystemName,
            CreateMissingCountries = migrationSettings.CreateMissingCountries,
            CreateMissingStates = migrationSettings.CreateMissingStates,

            //Orders
            ImportOrders = migrationSettings.ImportOrders,
            ImportMissingOrders = migrationSettings.ImportMissingOrders,
            OrderNumberModeId = (int)migrationSettings.OrderNumberMode,
            OrderNumberPrefix = migrationSettings.OrderNumberPrefix,
            PaymentMethodFromCode = migrationSettings.PaymentMethodFromCode,
            CreateShipmentsForShippedStatuses = migrationSettings.CreateShipmentsForShippedStatuses,
            ImportOrderHistoryAsNotes = migrationSettings.ImportOrderHistoryAsNotes,
            ImportOrderNotes = migrationSettings.ImportOrderNotes,
            PlaceholderProductsForDeletedProducts = migrationSettings.PlaceholderProductsForDeletedProducts,
            AdjustStockOnOrderImport = migrationSettings.AdjustStockOnOrderImport,
            RecordCouponUsage = migrationSettings.RecordCouponUsage,
            RecordVoucherUsage = migrationSettings.RecordVoucherUsage,
            UnknownCurrencyModeId = (int)migrationSettings.UnknownCurrencyMode,
            CreateOtherCurrencies = migrationSettings.CreateOtherCurrencies,
            ImportCoupons = migrationSettings.ImportCoupons,
            ImportVouchers = migrationSettings.ImportVouchers,
            ImportReturns = migrationSettings.ImportReturns,

            //Other entities
            ImportReviews = migrationSettings.ImportReviews,
            ImportUnapprovedReviews = migrationSettings.ImportUnapprovedReviews,
            ImportInformation = migrationSettings.ImportInformation,
            TopicTemplateId = migrationSettings.TopicTemplateId,
            ImportSeoUrls = migrationSettings.ImportSeoUrls,
            LocalizedSlugs = migrationSettings.LocalizedSlugs,
            MaterializeRedirectRows = migrationSettings.MaterializeRedirectRows,
            RedirectsEnabled = migrationSettings.RedirectsEnabled,
            RedirectStatusCode = migrationSettings.RedirectStatusCode,
            RedirectPreserveQueryString = migrationSettings.RedirectPreserveQueryString,

            //System
            PageSize = migrationSettings.PageSize,
            FailOnErrorThresholdPercent = migrationSettings.FailOnErrorThresholdPercent,
            LogModeId = (int)migrationSettings.LogMode,
            StaleAfterMinutes = sharedSettings.StaleAfterMinutes,
            AutoResumeAfterRestart = sharedSettings.AutoResumeAfterRestart,
            StagingRetentionDays = sharedSettings.StagingRetentionDays,
            PasswordRecoveryBatchSize = sharedSettings.PasswordRecoveryBatchSize,
            LegacyPasswordRetentionDays = sharedSettings.LegacyPasswordRetentionDays,
            LogRetentionDays = sharedSettings.LogRetentionDays,
            showDebugInfo = sharedSettings.showDebugInfo,

            IsConfigured = MigrationSettingsService.HasCredentials(migrationSettings),

            Connection = _checkedConnection,
        };

        model.OrdersFromDate = migrationSettings.OrdersFromDateUtc == null ? null : await _dateTimeHelper.ConvertToUserTimeAsync(migrationSettings.OrdersFromDateUtc.Value, DateTimeKind.Utc);
        model.OrdersToDate = migrationSettings.OrdersToDateUtc == null ? null : await _dateTimeHelper.ConvertToUserTimeAsync(migrationSettings.OrdersToDateUtc.Value, DateTimeKind.Utc);

        // If it's a store-specific scope, fetch the per-store override flag for each field.
        if (storeId > 0)
        {
            Task<bool> exists<TProperty>(Expression<Func<OpenCartMigrationSettings, TProperty>> expr) => _settingService.SettingExistsAsync(migrationSettings, expr, storeId);
            var hasCredentials = await exists(s => s.DbHost)
                || await exists(s => s.DbPort)
                || await exists(s => s.DbName)
                || await exists(s => s.DbUser)
                || await exists(s => s.DbPassword);
            model.DbHost_OverrideForStore = hasCredentials;
            model.DbPort_OverrideForStore = hasCredentials;
            model.DbName_OverrideForStore = hasCredentials;
            model.DbUser_OverrideForStore = hasCredentials;
            model.DbPassword_OverrideForStore = hasCredentials;

            model.Enabled_OverrideForStore = await exists(s => s.Enabled);
            model.TransportId_OverrideForStore = await exists(s => s.Transport);
            model.DbSslModeId_OverrideForStore = await exists(s => s.DbSslMode);
            model.DbCharset_OverrideForStore = await exists(s => s.DbCharset);
            model.DbConnectionTimeoutSeconds_OverrideForStore = await exists(s => s.DbConnectionTimeoutSeconds);
            model.DbCommandTimeoutSeconds_OverrideForStore = await exists(s => s.DbCommandTimeoutSeconds);
            model.TablePrefix_OverrideForStore = await exists(s => s.TablePrefix);
            model.BridgeUrl_OverrideForStore = await exists(s => s.BridgeUrl);
            model.BridgeToken_OverrideForStore = await exists(s => s.BridgeToken);
            model.StoreUrl_OverrideForStore = await exists(s => s.StoreUrl);
            model.ImageSourceId_OverrideForStore = await exists(s => s.ImageSource);
            model.ImagesLocalPath_OverrideForStore = await exists(s => s.ImagesLocalPath);
            model.DownloadsLocalPath_OverrideForStore = await exists(s => s.DownloadsLocalPath);
            model.SourceStoreId_OverrideForStore = await exists(s => s.SourceStoreId);
            model.SourceLanguageCode_OverrideForStore = await exists(s => s.SourceLanguageCode);
            model.SourceTimeZoneId_OverrideForStore = await exists(s => s.SourceTimeZoneId);
            model.SchemaFamilyOverrideId_OverrideForStore = await exists(s => s.SchemaFamilyOverride);
            model.LimitToTargetStore_OverrideForStore = await exists(s => s.LimitToTargetStore);

            model.ImportCategories_OverrideForStore = await exists(s => s.ImportCategories);
            model.MatchExistingCategoriesBySlug_OverrideForStore = await exists(s => s.MatchExistingCategoriesBySlug);
            model.CategoriesParentCategoryId_OverrideForStore = await exists(s => s.CategoriesParentCategoryId);
            model.TopCategoriesToMainMenu_OverrideForStore = await exists(s => s.TopCategoriesToMainMenu);

            model.ImportManufacturers_OverrideForStore = await exists(s => s.ImportManufacturers);
            model.ImportOptions_OverrideForStore = await exists(s => s.ImportOptions);
            model.CreatePredefinedAttributeValues_OverrideForStore = await exists(s => s.CreatePredefinedAttributeValues);
            model.TranslateAttributes_OverrideForStore = await exists(s => s.TranslateAttributes);
            model.ImportAttributes_OverrideForStore = await exists(s => s.ImportAttributes);
            model.ImportFilters_OverrideForStore = await exists(s => s.ImportFilters);

            model.ImportProducts_OverrideForStore = await exists(s => s.ImportProducts);
            model.ProductPublishModeId_OverrideForStore = await exists(s => s.ProductPublishMode);
            model.SkuSourceId_OverrideForStore = await exists(s => s.SkuSource);
            model.MatchExistingProductsById_OverrideForStore = await exists(s => s.MatchExistingProductsBy);
            model.ImportTags_OverrideForStore = await exists(s => s.ImportTags);
            model.GenerateShortDescription_OverrideForStore = await exists(s => s.GenerateShortDescription);
            model.ImportRelatedProducts_OverrideForStore = await exists(s => s.ImportRelatedProducts);
            model.SpecialsModeId_OverrideForStore = await exists(s => s.SpecialsMode);
            model.ImportQuantityDiscounts_OverrideForStore = await exists(s => s.ImportQuantityDiscounts);
            model.ImportDownloads_OverrideForStore = await exists(s => s.ImportDownloads);
            model.SkipDownloadsLargerThanMb_OverrideForStore = await exists(s => s.SkipDownloadsLargerThanMb);
            model.SkipRecurringProducts_OverrideForStore = await exists(s => s.SkipRecurringProducts);
            model.VariantModeId_OverrideForStore = await exists(s => s.VariantMode);
            model.BackordersForPreorderStatuses_OverrideForStore = await exists(s => s.BackordersForPreorderStatuses);
            model.MaxCombinationsPerProduct_OverrideForStore = await exists(s => s.MaxCombinationsPerProduct);
            model.UseImageSquaresForImageOptions_OverrideForStore = await exists(s => s.UseImageSquaresForImageOptions);
            model.CreateTaxCategories_OverrideForStore = await exists(s => s.CreateTaxCategories);
            model.DefaultTaxCategoryId_OverrideForStore = await exists(s => s.DefaultTaxCategoryId);
            model.SanitizeHtml_OverrideForStore = await exists(s => s.SanitizeHtml);
            model.DownloadImages_OverrideForStore = await exists(s => s.DownloadImages);
            model.ImageDownloadParallelism_OverrideForStore = await exists(s => s.ImageDownloadParallelism);
            model.SkipImagesLargerThanMb_OverrideForStore = await exists(s => s.SkipImagesLargerThanMb);
            model.RemoveMissingPictures_OverrideForStore = await exists(s => s.RemoveMissingPictures);
            model.OverwriteExisting_OverrideForStore = await exists(s => s.OverwriteExisting);
            model.UpdateOnlyChanged_OverrideForStore = await exists(s => s.UpdateOnlyChanged);
            model.OverwriteAdminEditableFields_OverrideForStore = await exists(s => s.OverwriteAdminEditableFields);

            model.ImportCustomers_OverrideForStore = await exists(s => s.ImportCustomers);
            model.PasswordModeId_OverrideForStore = await exists(s => s.PasswordMode);
            model.FixedPassword_OverrideForStore = await exists(s => s.FixedPassword);
            model.SendPasswordRecoveryOnlyToCustomersWithOrders_OverrideForStore = await exists(s => s.SendPasswordRecoveryOnlyToCustomersWithOrders);
            model.ImportInactiveCustomers_OverrideForStore = await exists(s => s.ImportInactiveCustomers);
            model.ImportAddresses_OverrideForStore = await exists(s => s.ImportAddresses);
            model.ImportWishlists_OverrideForStore = await exists(s => s.ImportWishlists);
            model.ImportRewardPoints_OverrideForStore = await exists(s => s.ImportRewardPoints);
            model.ImportNewsletterSubscriptions_OverrideForStore = await exists(s => s.ImportNewsletterSubscriptions);
            model.AllowInvalidEmails_OverrideForStore = await exists(s => s.AllowInvalidEmails);
            model.MapDefaultCustomerGroupToRegistered_OverrideForStore = await exists(s => s.MapDefaultCustomerGroupToRegistered);
            model.CustomerGroupRolePrefix_OverrideForStore = await exists(s => s.CustomerGroupRolePrefix);
            model.DefaultCustomerRoleSystemName_OverrideForStore = await exists(s => s.DefaultCustomerRoleSystemName);
            model.ExtraCustomerRoleSystemName_OverrideForStore = await exists(s => s.ExtraCustomerRoleSystemName);
            model.CreateMissingCountries_OverrideForStore = await exists(s => s.CreateMissingCountries);
            model.CreateMissingStates_OverrideForStore = await exists(s => s.CreateMissingStates);

            model.ImportOrders_OverrideForStore = await exists(s => s.ImportOrders);
            model.OrdersFromDate_OverrideForStore = await exists(s => s.OrdersFromDateUtc);
            model.OrdersToDate_OverrideForStore = await exists(s => s.OrdersToDateUtc);
            model.ImportMissingOrders_OverrideForStore = await exists(s => s.ImportMissingOrders);
            model.OrderNumberModeId_OverrideForStore = await exists(s => s.OrderNumberMode);
            model.OrderNumberPrefix_OverrideForStore = await exists(s => s.OrderNumberPrefix);
            model.PaymentMethodFromCode_OverrideForStore = await exists(s => s.PaymentMethodFromCode);
            model.CreateShipmentsForShippedStatuses_OverrideForStore = await exists(s => s.CreateShipmentsForShippedStatuses);
            model.ImportOrderHistoryAsNotes_OverrideForStore = await exists(s => s.ImportOrderHistoryAsNotes);
            model.ImportOrderNotes_OverrideForStore = await exists(s => s.ImportOrderNotes);
            model.PlaceholderProductsForDeletedProducts_OverrideForStore = await exists(s => s.PlaceholderProductsForDeletedProducts);
            model.AdjustStockOnOrderImport_OverrideForStore = await exists(s => s.AdjustStockOnOrderImport);
            model.RecordCouponUsage_OverrideForStore = await exists(s => s.RecordCouponUsage);
            model.RecordVoucherUsage_OverrideForStore = await exists(s => s.RecordVoucherUsage);
            model.UnknownCurrencyModeId_OverrideForStore = await exists(s => s.UnknownCurrencyMode);
            model.CreateOtherCurrencies_OverrideForStore = await exists(s => s.CreateOtherCurrencies);
            model.ImportCoupons_OverrideForStore = await exists(s => s.ImportCoupons);
            model.ImportVouchers_OverrideForStore = await exists(s => s.ImportVouchers);
            model.ImportReturns_OverrideForStore = await exists(s => s.ImportReturns);
            model.ImportReviews_OverrideForStore = await exists(s => s.ImportReviews);
            model.ImportUnapprovedReviews_OverrideForStore = await exists(s => s.ImportUnapprovedReviews);
            model.ImportInformation_OverrideForStore = await exists(s => s.ImportInformation);
            model.TopicTemplateId_OverrideForStore = await exists(s => s.TopicTemplateId);
            model.ImportSeoUrls_OverrideForStore = await exists(s => s.ImportSeoUrls);
            model.LocalizedSlugs_OverrideForStore = await exists(s => s.LocalizedSlugs);
            model.MaterializeRedirectRows_OverrideForStore = await exists(s => s.MaterializeRedirectRows);
            model.RedirectsEnabled_OverrideForStore = await exists(s => s.RedirectsEnabled);
            model.RedirectStatusCode_OverrideForStore = await exists(s => s.RedirectStatusCode);
            model.RedirectPreserveQueryString_OverrideForStore = await exists(s => s.RedirectPreserveQueryString);

            model.PageSize_OverrideForStore = await exists(s => s.PageSize);
            model.FailOnErrorThresholdPercent_OverrideForStore = await exists(s => s.FailOnErrorThresholdPercent);
            model.LogModeId_OverrideForStore = await exists(s => s.LogMode);
        }

        await PrepareListsAsync(model, storeId);

        // The block states are not settings, they are generic attributes attached to the current customer.
        model.HideConnectionBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OpenCartMigrationDefaults.HideConnectionBlock);
        model.HideCatalogBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OpenCartMigrationDefaults.HideCatalogBlock);
        model.HideCustomersBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OpenCartMigrationDefaults.HideCustomersBlock);
        model.HideOrdersBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OpenCartMigrationDefaults.HideOrdersBlock);
        model.HideContentBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OpenCartMigrationDefaults.HideContentBlock);
        model.HideJobBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OpenCartMigrationDefaults.HideJobBlock);
        model.HideDebugBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OpenCartMigrationDefaults.HideDebugBlock);

        return View($"{OpenCartMigrationDefaults.AreaAdminViewsPath}Configure.cshtml", model);
    }
}

using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure.Configuration;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers
{
    public partial class OpenCartMigrationSettingsController : BaseAdminController
    {
        private async Task SaveSettingsAsync(ConfigurationModel model)
        {
            var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var migrationSettings = await _migrationSettingsService.LoadAsync(storeId);
            var globalSettings    = storeId > 0 ? await _migrationSettingsService.LoadAsync(0) : migrationSettings;

            // When any connection field is overridden for the store, the whole connection is saved per store;
            // fields that are not overridden take the global value.
            var overrideDbConnection = storeId > 0
                                      && (model.DbHost_OverrideForStore || model.DbPort_OverrideForStore || model.DbName_OverrideForStore || model.DbUser_OverrideForStore
                                          || model.DbPassword_OverrideForStore);

            migrationSettings.DbHost     = !overrideDbConnection || model.DbHost_OverrideForStore ? (model.DbHost?.Trim() ?? string.Empty) : globalSettings.DbHost;
            migrationSettings.DbPort     = !overrideDbConnection || model.DbPort_OverrideForStore ? model.DbPort : globalSettings.DbPort;
            migrationSettings.DbName     = !overrideDbConnection || model.DbName_OverrideForStore ? (model.DbName?.Trim() ?? string.Empty) : globalSettings.DbName;
            migrationSettings.DbUser     = !overrideDbConnection || model.DbUser_OverrideForStore ? (model.DbUser?.Trim() ?? string.Empty) : globalSettings.DbUser;

            if (overrideDbConnection && !model.DbPassword_OverrideForStore)
            {
                migrationSettings.DbPassword = globalSettings.DbPassword;
            }
            else if (!string.IsNullOrEmpty(model.DbPassword))
            {
                migrationSettings.DbPassword = model.DbPassword;
            }
            migrationSettings.DbPassword ??= string.Empty;
            if (!string.IsNullOrEmpty(model.BridgeToken))
                migrationSettings.BridgeToken = model.BridgeToken.Trim();
            migrationSettings.BridgeToken ??= string.Empty;

            var storeUrl = model.StoreUrl?.Trim() ?? string.Empty;
            migrationSettings.StoreUrl = storeUrl.Length > 0 && !storeUrl.EndsWith('/') ? storeUrl + "/" : storeUrl;

            migrationSettings.OrdersFromDateUtc = model.OrdersFromDate.HasValue ? _dateTimeHelper.ConvertToUtcTime(model.OrdersFromDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()) : null;
            migrationSettings.OrdersToDateUtc   = model.OrdersToDate.HasValue ? _dateTimeHelper.ConvertToUtcTime(model.OrdersToDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()) : null;

            migrationSettings.Enabled                      = model.Enabled;
            migrationSettings.Transport                    = (SourceTransport)model.TransportId;
            migrationSettings.DbSslMode                    = (DbSslMode)model.DbSslModeId;
            migrationSettings.DbCharset                    = model.DbCharset?.Trim() ?? string.Empty;
            migrationSettings.DbConnectionTimeoutSeconds   = model.DbConnectionTimeoutSeconds;
            migrationSettings.DbCommandTimeoutSeconds      = model.DbCommandTimeoutSeconds;
            migrationSettings.TablePrefix                  = model.TablePrefix?.Trim() ?? string.Empty;
            migrationSettings.BridgeUrl                    = model.BridgeUrl?.Trim() ?? string.Empty;
            migrationSettings.ImageSource                  = (ImageSource)model.ImageSourceId;
            migrationSettings.ImagesLocalPath              = model.ImagesLocalPath?.Trim() ?? string.Empty;
            migrationSettings.DownloadsLocalPath           = model.DownloadsLocalPath?.Trim() ?? string.Empty;
            migrationSettings.SourceStoreId                = model.SourceStoreId;
            migrationSettings.SourceLanguageCode           = model.SourceLanguageCode?.Trim() ?? string.Empty;
            migrationSettings.SourceTimeZoneId             = model.SourceTimeZoneId?.Trim() ?? string.Empty;
            migrationSettings.SchemaFamilyOverride         = (SchemaFamily)model.SchemaFamilyOverrideId;
            migrationSettings.LimitToTargetStore           = model.LimitToTargetStore;
            migrationSettings.ImportCategories             = model.ImportCategories;
            migrationSettings.MatchExistingCategoriesBySlug = model.MatchExistingCategoriesBySlug;
            migrationSettings.CategoriesParentCategoryId   = model.CategoriesParentCategoryId;
            migrationSettings.TopCategoriesToMainMenu      = model.TopCategoriesToMainMenu;
            migrationSettings.ImportManufacturers          = model.ImportManufacturers;
            migrationSettings.ImportOptions                = model.ImportOptions;
            migrationSettings.CreatePredefinedAttributeValues = model.CreatePredefinedAttributeValues;
            migrationSettings.TranslateAttributes          = model.TranslateAttributes;
            migrationSettings.ImportAttributes             = model.ImportAttributes;
            migrationSettings.ImportFilters                = model.ImportFilters;
            migrationSettings.ImportProducts               = model.ImportProducts;
            migrationSettings.ProductPublishMode           = (ProductPublishMode)model.ProductPublishModeId;
            migrationSettings.SkuSource                    = (SkuSource)model.SkuSourceId;
            migrationSettings.MatchExistingProductsBy      = (MatchExistingProductsBy)model.MatchExistingProductsById;
            migrationSettings.ImportTags                   = model.ImportTags;
            migrationSettings.GenerateShortDescription     = model.GenerateShortDescription;
            migrationSettings.ImportRelatedProducts        = model.ImportRelatedProducts;
            migrationSettings.SpecialsMode                 = (SpecialsMode)model.SpecialsModeId;
            migrationSettings.ImportQuantityDiscounts      = model.ImportQuantityDiscounts;
            migrationSettings.ImportDownloads              = model.ImportDownloads;
            migrationSettings.SkipDownloadsLargerThanMb    = model.SkipDownloadsLargerThanMb;
            migrationSettings.SkipRecurringProducts        = model.SkipRecurringProducts;
            migrationSettings.VariantMode                  = (VariantMode)model.VariantModeId;
            migrationSettings.BackordersForPreorderStatuses = model.BackordersForPreorderStatuses;
            migrationSettings.MaxCombinationsPerProduct    = model.MaxCombinationsPerProduct;
            migrationSettings.UseImageSquaresForImageOptions = model.UseImageSquaresForImageOptions;
            migrationSettings.CreateTaxCategories          = model.CreateTaxCategories;
            migrationSettings.DefaultTaxCategoryId         = model.DefaultTaxCategoryId;
            migrationSettings.SanitizeHtml                 = model.SanitizeHtml;
            migrationSettings.DownloadImages               = model.DownloadImages;
            migrationSettings.ImageDownloadParallelism     = model.ImageDownloadParallelism;
            migrationSettings.SkipImagesLargerThanMb       = model.SkipImagesLargerThanMb;
            migrationSettings.RemoveMissingPictures        = model.RemoveMissingPictures;
            migrationSettings.OverwriteExisting            = model.OverwriteExisting;
            migrationSettings.UpdateOnlyChanged            = model.UpdateOnlyChanged;
            migrationSettings.OverwriteAdminEditableFields = model.OverwriteAdminEditableFields;
            migrationSettings.ImportCustomers              = model.ImportCustomers;
            migrationSettings.PasswordMode                 = (PasswordMode)model.PasswordModeId;
            migrationSettings.FixedPassword                = model.FixedPassword ?? string.Empty;
            migrationSettings.SendPasswordRecoveryOnlyToCustomersWithOrders = model.SendPasswordRecoveryOnlyToCustomersWithOrders;
            migrationSettings.ImportInactiveCustomers      = model.ImportInactiveCustomers;
            migrationSettings.ImportAddresses              = model.ImportAddresses;
            migrationSettings.ImportWishlists              = model.ImportWishlists;
            migrationSettings.ImportRewardPoints           = model.ImportRewardPoints;
            migrationSettings.ImportNewsletterSubscriptions = model.ImportNewsletterSubscriptions;
            migrationSettings.AllowInvalidEmails           = model.AllowInvalidEmails;
            migrationSettings.MapDefaultCustomerGroupToRegistered = model.MapDefaultCustomerGroupToRegistered;
            migrationSettings.CustomerGroupRolePrefix      = model.CustomerGroupRolePrefix ?? string.Empty;
            migrationSettings.DefaultCustomerRoleSystemName = model.DefaultCustomerRoleSystemName?.Trim() ?? string.Empty;
            migrationSettings.ExtraCustomerRoleSystemName   = model.ExtraCustomerRoleSystemName?.Trim() ?? string.Empty;
            migrationSettings.CreateMissingCountries       = model.CreateMissingCountries;
            migrationSettings.CreateMissingStates          = model.CreateMissingStates;
            migrationSettings.ImportOrders                 = model.ImportOrders;
            migrationSettings.ImportMissingOrders          = model.ImportMissingOrders;
            migrationSettings.OrderNumberMode              = (OrderNumberMode)model.OrderNumberModeId;
            migrationSettings.OrderNumberPrefix            = model.OrderNumberPrefix?.Trim() ?? string.Empty;
            migrationSettings.PaymentMethodFromCode        = model.PaymentMethodFromCode;
            migrationSettings.CreateShipmentsForShippedStatuses = model.CreateShipmentsForShippedStatuses;
            migrationSettings.ImportOrderHistoryAsNotes    = model.ImportOrderHistoryAsNotes;
            migrationSettings.ImportOrderNotes             = model.ImportOrderNotes;
            migrationSettings.PlaceholderProductsForDeletedProducts = model.PlaceholderProductsForDeletedProducts;
            migrationSettings.AdjustStockOnOrderImport     = model.AdjustStockOnOrderImport;
            migrationSettings.RecordCouponUsage            = model.RecordCouponUsage;
            migrationSettings.RecordVoucherUsage           = model.RecordVoucherUsage;
            migrationSettings.UnknownCurrencyMode          = (UnknownCurrencyMode)model.UnknownCurrencyModeId;
            migrationSettings.CreateOtherCurrencies        = model.CreateOtherCurrencies;
            migrationSettings.ImportCoupons                = model.ImportCoupons;
            migrationSettings.ImportVouchers               = model.ImportVouchers;
            migrationSettings.ImportReturns                = model.ImportReturns;
            migrationSettings.ImportReviews                = model.ImportReviews;
            migrationSettings.ImportUnapprovedReviews      = model.ImportUnapprovedReviews;
            migrationSettings.ImportInformation            = model.ImportInformation;
            migrationSettings.TopicTemplateId              = model.TopicTemplateId;
            migrationSettings.ImportSeoUrls                = model.ImportSeoUrls;
            migrationSettings.LocalizedSlugs               = model.LocalizedSlugs;
            migrationSettings.MaterializeRedirectRows      = model.MaterializeRedirectRows;
            migrationSettings.RedirectsEnabled             = model.RedirectsEnabled;
            migrationSettings.RedirectStatusCode           = model.RedirectStatusCode;
            migrationSettings.RedirectPreserveQueryString  = model.RedirectPreserveQueryString;
            migrationSettings.PageSize                     = model.PageSize;
            migrationSettings.FailOnErrorThresholdPercent  = model.FailOnErrorThresholdPercent;
            migrationSettings.LogMode                      = (MigrationLogMode)model.LogModeId;
            migrationSettings.StaleAfterMinutes            = model.StaleAfterMinutes;
            migrationSettings.AutoResumeAfterRestart       = model.AutoResumeAfterRestart;
            migrationSettings.StagingRetentionDays         = model.StagingRetentionDays;
            migrationSettings.PasswordRecoveryBatchSize    = model.PasswordRecoveryBatchSize;
            migrationSettings.LegacyPasswordRetentionDays  = model.LegacyPasswordRetentionDays;
            migrationSettings.LogRetentionDays             = model.LogRetentionDays;

            // Per-store values, each honouring its override toggle; the cache is cleared once at the end.
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.Transport, model.TransportId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DbHost, overrideDbConnection, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DbPort, overrideDbConnection, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DbName, overrideDbConnection, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DbUser, overrideDbConnection, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DbPassword, overrideDbConnection, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DbSslMode, model.DbSslModeId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DbCharset, model.DbCharset_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DbConnectionTimeoutSeconds, model.DbConnectionTimeoutSeconds_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DbCommandTimeoutSeconds, model.DbCommandTimeoutSeconds_OverrideForStore, storeId, false);

            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.TablePrefix, model.TablePrefix_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.BridgeUrl, model.BridgeUrl_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.BridgeToken, model.BridgeToken_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.StoreUrl, model.StoreUrl_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImageSource, model.ImageSourceId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImagesLocalPath, model.ImagesLocalPath_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DownloadsLocalPath, model.DownloadsLocalPath_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SourceStoreId, model.SourceStoreId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SourceLanguageCode, model.SourceLanguageCode_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SourceTimeZoneId, model.SourceTimeZoneId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SchemaFamilyOverride, model.SchemaFamilyOverrideId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.LimitToTargetStore, model.LimitToTargetStore_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportCategories, model.ImportCategories_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.MatchExistingCategoriesBySlug, model.MatchExistingCategoriesBySlug_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.CategoriesParentCategoryId, model.CategoriesParentCategoryId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.TopCategoriesToMainMenu, model.TopCategoriesToMainMenu_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportManufacturers, model.ImportManufacturers_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportOptions, model.ImportOptions_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.CreatePredefinedAttributeValues, model.CreatePredefinedAttributeValues_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.TranslateAttributes, model.TranslateAttributes_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportAttributes, model.ImportAttributes_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportFilters, model.ImportFilters_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportProducts, model.ImportProducts_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ProductPublishMode, model.ProductPublishModeId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SkuSource, model.SkuSourceId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.MatchExistingProductsBy, model.MatchExistingProductsById_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportTags, model.ImportTags_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.GenerateShortDescription, model.GenerateShortDescription_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportRelatedProducts, model.ImportRelatedProducts_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SpecialsMode, model.SpecialsModeId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportQuantityDiscounts, model.ImportQuantityDiscounts_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportDownloads, model.ImportDownloads_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SkipDownloadsLargerThanMb, model.SkipDownloadsLargerThanMb_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SkipRecurringProducts, model.SkipRecurringProducts_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.VariantMode, model.VariantModeId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.BackordersForPreorderStatuses, model.BackordersForPreorderStatuses_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.MaxCombinationsPerProduct, model.MaxCombinationsPerProduct_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.UseImageSquaresForImageOptions, model.UseImageSquaresForImageOptions_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.CreateTaxCategories, model.CreateTaxCategories_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DefaultTaxCategoryId, model.DefaultTaxCategoryId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SanitizeHtml, model.SanitizeHtml_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DownloadImages, model.DownloadImages_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImageDownloadParallelism, model.ImageDownloadParallelism_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SkipImagesLargerThanMb, model.SkipImagesLargerThanMb_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.RemoveMissingPictures, model.RemoveMissingPictures_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.OverwriteExisting, model.OverwriteExisting_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.UpdateOnlyChanged, model.UpdateOnlyChanged_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.OverwriteAdminEditableFields, model.OverwriteAdminEditableFields_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportCustomers, model.ImportCustomers_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.PasswordMode, model.PasswordModeId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.FixedPassword, model.FixedPassword_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.SendPasswordRecoveryOnlyToCustomersWithOrders, model.SendPasswordRecoveryOnlyToCustomersWithOrders_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportInactiveCustomers, model.ImportInactiveCustomers_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportAddresses, model.ImportAddresses_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportWishlists, model.ImportWishlists_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportRewardPoints, model.ImportRewardPoints_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportNewsletterSubscriptions, model.ImportNewsletterSubscriptions_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.AllowInvalidEmails, model.AllowInvalidEmails_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.MapDefaultCustomerGroupToRegistered, model.MapDefaultCustomerGroupToRegistered_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.CustomerGroupRolePrefix, model.CustomerGroupRolePrefix_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.DefaultCustomerRoleSystemName, model.DefaultCustomerRoleSystemName_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ExtraCustomerRoleSystemName, model.ExtraCustomerRoleSystemName_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.CreateMissingCountries, model.CreateMissingCountries_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.CreateMissingStates, model.CreateMissingStates_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportOrders, model.ImportOrders_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.OrdersFromDateUtc, model.OrdersFromDate_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.OrdersToDateUtc, model.OrdersToDate_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportMissingOrders, model.ImportMissingOrders_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.OrderNumberMode, model.OrderNumberModeId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.OrderNumberPrefix, model.OrderNumberPrefix_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.PaymentMethodFromCode, model.PaymentMethodFromCode_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.CreateShipmentsForShippedStatuses, model.CreateShipmentsForShippedStatuses_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportOrderHistoryAsNotes, model.ImportOrderHistoryAsNotes_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportOrderNotes, model.ImportOrderNotes_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.PlaceholderProductsForDeletedProducts, model.PlaceholderProductsForDeletedProducts_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.AdjustStockOnOrderImport, model.AdjustStockOnOrderImport_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.RecordCouponUsage, model.RecordCouponUsage_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.RecordVoucherUsage, model.RecordVoucherUsage_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.UnknownCurrencyMode, model.UnknownCurrencyModeId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.CreateOtherCurrencies, model.CreateOtherCurrencies_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportCoupons, model.ImportCoupons_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportVouchers, model.ImportVouchers_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportReturns, model.ImportReturns_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportReviews, model.ImportReviews_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportUnapprovedReviews, model.ImportUnapprovedReviews_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportInformation, model.ImportInformation_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.TopicTemplateId, model.TopicTemplateId_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.ImportSeoUrls, model.ImportSeoUrls_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.LocalizedSlugs, model.LocalizedSlugs_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.MaterializeRedirectRows, model.MaterializeRedirectRows_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.RedirectsEnabled, model.RedirectsEnabled_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.RedirectStatusCode, model.RedirectStatusCode_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.RedirectPreserveQueryString, model.RedirectPreserveQueryString_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.PageSize, model.PageSize_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.FailOnErrorThresholdPercent, model.FailOnErrorThresholdPercent_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(migrationSettings, x => x.LogMode, model.LogModeId_OverrideForStore, storeId, false);

            // Operational tuning is always saved as global values.
            await _settingService.SaveSettingAsync(migrationSettings, x => x.StaleAfterMinutes, 0, false);
            await _settingService.SaveSettingAsync(migrationSettings, x => x.AutoResumeAfterRestart, 0, false);
            await _settingService.SaveSettingAsync(migrationSettings, x => x.StagingRetentionDays, 0, false);
            await _settingService.SaveSettingAsync(migrationSettings, x => x.PasswordRecoveryBatchSize, 0, false);
            await _settingService.SaveSettingAsync(migrationSettings, x => x.LegacyPasswordRetentionDays, 0, false);
            await _settingService.SaveSettingAsync(migrationSettings, x => x.LogRetentionDays, 0, false);

            await ClearSettingsCacheAsync();

            var latest = await _migrationSettingsService.LoadAsync(storeId);
            if (latest.Enabled && !MigrationSettingsService.HasCredentials(latest))
            {
                _notificationService.WarningNotification(
                    await _migrationSettingsService.GetNotConfiguredMessageAsync(latest), true);
            }

            if (latest.PasswordMode == PasswordMode.FixedPasswordFromSetting && (latest.FixedPassword?.Length ?? 0) < 6)
            {
                _notificationService.WarningNotification(
                    await _localizationService.GetResourceAsync("Fox.OpenCartMigration.Configuration.FixedPassword.TooShort"), true);
            }
        }
    }
}

using System;
using System.Linq;
using System.Text.RegularExpressions;
using FluentValidation;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Validators;


/// <summary>
/// Validates <see cref="Models.ConfigurationModel"/> for NopCommerce.
/// </summary>
public class ConfigurationValidator : BaseNopValidator<Models.ConfigurationModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationValidator"/> class.
    /// </summary>
    /// <param name="localizationService">The localization service.</param>
    public ConfigurationValidator(ILocalizationService localizationService)
    {
        RuleFor(x => x.DbHost)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_HOST_PREFIX + "Required"))
            .When(model => IsMySqlEnabled(model) && IsPosted(model, model.DbHost_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.DbName)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_NAME_PREFIX + "Required"))
            .When(model => IsMySqlEnabled(model) && IsPosted(model, model.DbName_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.DbUser)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_USER_PREFIX + "Required"))
            .When(model => IsMySqlEnabled(model) && IsPosted(model, model.DbUser_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.DbPort)
            .InclusiveBetween(1, 65535)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_PORT_PREFIX + "OutOfRange"))
            .When(model => IsPosted(model, model.DbPort_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.DbConnectionTimeoutSeconds)
            .InclusiveBetween(5, 120)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_CONNECTION_TIMEOUT_PREFIX + "OutOfRange"))
            .When(model => IsPosted(model, model.DbConnectionTimeoutSeconds_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.DbCommandTimeoutSeconds)
            .InclusiveBetween(10, 3600)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_COMMAND_TIMEOUT_PREFIX + "OutOfRange"))
            .When(model => IsPosted(model, model.DbCommandTimeoutSeconds_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.TablePrefix)
            .Must(tablePrefix => Regex.IsMatch(tablePrefix.Trim(), OpenCartMigrationDefaults.TablePrefixPattern))
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_TABLE_PREFIX_PREFIX + "Invalid"))
            .When(model => !string.IsNullOrEmpty(model.TablePrefix) && IsPosted(model, model.TablePrefix_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.BridgeUrl)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_BRIDGE_URL_PREFIX + "Required"))
            .When(model => IsBridgeEnabled(model) && IsPosted(model, model.BridgeUrl_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.BridgeUrl)
            .Must(IsAbsoluteHttpUrl)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_BRIDGE_URL_PREFIX + "Invalid"))
            .When(model => IsBridge(model) && !string.IsNullOrWhiteSpace(model.BridgeUrl) && IsPosted(model, model.BridgeUrl_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.BridgeToken)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_BRIDGE_TOKEN_PREFIX + "Required"))
            .When(model => IsBridgeEnabled(model) && IsPosted(model, model.BridgeToken_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.BridgeToken)
            .Must(IsValidBridgeToken)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_BRIDGE_TOKEN_PREFIX + "Invalid"))
            .When(model => IsBridge(model) && !string.IsNullOrEmpty(model.BridgeToken) && IsPosted(model, model.BridgeToken_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.StoreUrl)
            .Must(IsAbsoluteHttpUrl)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_STORE_URL_PREFIX + "Invalid"))
            .When(model => !string.IsNullOrWhiteSpace(model.StoreUrl) && IsPosted(model, model.StoreUrl_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.ImagesLocalPath)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.LOCALE_RESOURCE_IMAGES_LOCAL_PATH_PREFIX + "Required"))
            .When(model => model.ImageSourceId == 10 &&
                IsPosted(model, model.ImageSourceId_OverrideForStore) &&
                IsPosted(model, model.ImagesLocalPath_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.SourceTimeZoneId)
            .Must(timeZoneId => SourceInfo.TryResolveTimeZone(timeZoneId, out _))
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_SOURCE_TIME_ZONE + "Invalid"))
            .When(model => !string.IsNullOrWhiteSpace(model.SourceTimeZoneId) && IsPosted(model, model.SourceTimeZoneId_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.PageSize)
            .InclusiveBetween(OpenCartMigrationDefaults.PageSizeRange.Min, OpenCartMigrationDefaults.PageSizeRange.Max)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_PAGE_SIZE + "Invalid"))
            .When(model => IsPosted(model, model.PageSize_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.CategoriesParentCategoryId)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_PARENT_CATEGORY_ID + "Invalid"))
            .When(model => IsPosted(model, model.CategoriesParentCategoryId_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.SkipDownloadsLargerThanMb)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_SKIP_DOWNLOADS + "Invalid"))
            .When(model => IsPosted(model, model.SkipDownloadsLargerThanMb_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.MaxCombinationsPerProduct)
            .InclusiveBetween(1, 5000)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_MAX_COMBINATIONS + "Invalid"))
            .When(model => IsPosted(model, model.MaxCombinationsPerProduct_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.ImageDownloadParallelism)
            .InclusiveBetween(1, 16)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_IMAGE_PARALLELISM + "Invalid"))
            .When(model => IsPosted(model, model.ImageDownloadParallelism_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.SkipImagesLargerThanMb)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_SKIP_IMAGES + "Invalid"))
            .When(model => IsPosted(model, model.SkipImagesLargerThanMb_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.FixedPassword)
            .NotEmpty()
            .MinimumLength(6)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_FIXED_PASSWORD + "Required"))
            .When(model => model.PasswordModeId == 30 &&
                IsPosted(model, model.FixedPassword_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.DefaultCustomerRoleSystemName)
            .Must(IsAllowedCustomerRole)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_DEFAULT_CUSTOMER_ROLE + "NotAllowed"))
            .When(model => IsPosted(model, model.DefaultCustomerRoleSystemName_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.ExtraCustomerRoleSystemName)
            .Must(IsAllowedCustomerRole)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_EXTRA_CUSTOMER_ROLE + "NotAllowed"))
            .When(model => IsPosted(model, model.ExtraCustomerRoleSystemName_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.OrdersToDate)
            .GreaterThanOrEqualTo(x => x.OrdersFromDate)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_ORDERS_DATE + "Range"))
            .When(model => model.OrdersFromDate.HasValue && model.OrdersToDate.HasValue &&
                IsPosted(model, model.OrdersToDate_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.FailOnErrorThresholdPercent)
            .InclusiveBetween(0, 100)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_FAIL_ON_ERROR + "Invalid"))
            .When(model => IsPosted(model, model.FailOnErrorThresholdPercent_OverrideForStore),
                ApplyConditionTo.AllValidators);

        RuleFor(x => x.StaleAfterMinutes)
            .InclusiveBetween(1, 60)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_STALE_AFTER + "Invalid"));

        RuleFor(x => x.StagingRetentionDays)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_STAGING_RETENTION + "Invalid"));

        RuleFor(x => x.PasswordRecoveryBatchSize)
            .InclusiveBetween(1, 10000)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_PASSWORD_RECOVERY_BATCH_SIZE + "Invalid"));

        RuleFor(x => x.LegacyPasswordRetentionDays)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_LEGACY_PASSWORD_RETENTION + "Invalid"));

        RuleFor(x => x.LogRetentionDays)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationResources.SECTION_LOG_RETENTION + "Invalid"));
    }

    protected static bool IsPosted(Models.ConfigurationModel model, bool overrideForStore)
    {
        return model.ActiveStoreScopeConfiguration == 0 | overrideForStore;
    }

    protected static bool IsBridge(Models.ConfigurationModel model)
    {
        return IsPosted(model, model.TransportId_OverrideForStore)
            && model.TransportId == 10;
    }

    protected static bool IsEnabled(Models.ConfigurationModel model)
    {
        return IsPosted(model, model.Enabled_OverrideForStore) && model.Enabled;
    }

    protected static bool IsMySqlEnabled(Models.ConfigurationModel model)
    {
        return IsEnabled(model) && IsPosted(model, model.TransportId_OverrideForStore)
            && model.TransportId == 0;
    }

    protected static bool IsBridgeEnabled(Models.ConfigurationModel model)
    {
        return IsEnabled(model) && IsBridge(model);
    }

    protected static bool IsAbsoluteHttpUrl(string value)
    {
        return Uri.TryCreate((value ?? string.Empty).Trim(), UriKind.Absolute, out Uri? uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            && !string.IsNullOrEmpty(uri.Host);
    }

    protected static bool IsAllowedCustomerRole(string systemName)
    {
        return string.IsNullOrWhiteSpace(systemName)
            || !OpenCartMigrationDefaults.NotAllowedCustomerRoleSystemNames.Contains(systemName.Trim(), StringComparer.OrdinalIgnoreCase);
    }

    public static bool IsValidBridgeToken(string token)
    {
        return !string.IsNullOrEmpty(token)
            && token.Length >= OpenCartMigrationDefaults.BridgeTokenMinLength
            && token.All(c => char.IsAsciiLetterOrDigit(c));
    }
}

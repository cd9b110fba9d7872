/*
 * Gives the key prefixes of the settings messages. Each is built on every read from
 * OpenCartMigrationDefaults.ResourcePrefix, "Fields.", a setting name and a closing dot. The dot
 * lets a suffix be added directly: SECTION_PAGE_SIZE + "Invalid" gives the prefix plus
 * "Fields.PageSize.Invalid", the key InstallLocaleResources stores its text under. A message is
 * found only when the validator and the installer add the same suffix to the same property.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit;

/// <summary>
/// Prefixes of the settings validator messages (the validator appends Invalid/Required/NotAllowed/Range)
/// </summary>
public static class OpenCartMigrationResources
{
    public static string SECTION_SOURCE_TIME_ZONE => OpenCartMigrationDefaults.ResourcePrefix + "Fields.SourceTimeZoneId.";
    public static string SECTION_PAGE_SIZE => OpenCartMigrationDefaults.ResourcePrefix + "Fields.PageSize.";
    public static string SECTION_PARENT_CATEGORY_ID => OpenCartMigrationDefaults.ResourcePrefix + "Fields.CategoriesParentCategoryId.";
    public static string SECTION_SKIP_DOWNLOADS => OpenCartMigrationDefaults.ResourcePrefix + "Fields.SkipDownloadsLargerThanMb.";
    public static string SECTION_MAX_COMBINATIONS => OpenCartMigrationDefaults.ResourcePrefix + "Fields.MaxCombinationsPerProduct.";
    public static string SECTION_IMAGE_PARALLELISM => OpenCartMigrationDefaults.ResourcePrefix + "Fields.ImageDownloadParallelism.";
    public static string SECTION_SKIP_IMAGES => OpenCartMigrationDefaults.ResourcePrefix + "Fields.SkipImagesLargerThanMb.";
    public static string SECTION_FIXED_PASSWORD => OpenCartMigrationDefaults.ResourcePrefix + "Fields.FixedPassword.";
    /// <summary>
    /// The two customer role prefixes differ only in the setting name, and InstallLocaleResources
    /// gives both the same "NotAllowed" text.
    /// </summary>
    public static string SECTION_DEFAULT_CUSTOMER_ROLE => OpenCartMigrationDefaults.ResourcePrefix + "Fields.DefaultCustomerRoleSystemName.";
    public static string SECTION_EXTRA_CUSTOMER_ROLE => OpenCartMigrationDefaults.ResourcePrefix + "Fields.ExtraCustomerRoleSystemName.";
    /// <summary>
    /// The orders date range message hangs on the to-date field, so its "Range" text sits under
    /// OrdersToDateUtc and not under the from-date.
    /// </summary>
    public static string SECTION_ORDERS_DATE => OpenCartMigrationDefaults.ResourcePrefix + "Fields.OrdersToDateUtc.";
    public static string SECTION_FAIL_ON_ERROR => OpenCartMigrationDefaults.ResourcePrefix + "Fields.FailOnErrorThresholdPercent.";
    public static string SECTION_STALE_AFTER => OpenCartMigrationDefaults.ResourcePrefix + "Fields.StaleAfterMinutes.";
    public static string SECTION_STAGING_RETENTION => OpenCartMigrationDefaults.ResourcePrefix + "Fields.StagingRetentionDays.";
    public static string SECTION_PASSWORD_RECOVERY_BATCH_SIZE => OpenCartMigrationDefaults.ResourcePrefix + "Fields.PasswordRecoveryBatchSize.";
    public static string SECTION_LEGACY_PASSWORD_RETENTION => OpenCartMigrationDefaults.ResourcePrefix + "Fields.LegacyPasswordRetentionDays.";
    public static string SECTION_LOG_RETENTION => OpenCartMigrationDefaults.ResourcePrefix + "Fields.LogRetentionDays.";
}

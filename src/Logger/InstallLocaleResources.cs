/*
 * Writes, refreshes and removes the plugin's locale strings through nopCommerce's localization
 * service, which is resolved from the engine on each call. GetResources rebuilds one key/text
 * dictionary every time, from three sources in order: the fixed table, one line per
 * MigrationStepType value, and a label for each display-name attribute found on properties of the
 * plugin assembly. Install and update send the whole dictionary to AddOrUpdateLocaleResourceAsync,
 * and uninstall deletes its keys. What GetResources yields at uninstall time therefore decides
 * what is removed.
 */
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;

/// <summary>
/// Installs, updates and removes the locale resources the plugin reads
/// </summary>
public static class InstallLocaleResources
{
    /// <summary>
    /// Every entry of the dictionary is written, so running install again sets these keys back to
    /// the texts listed in GetResources. The service comes from EngineContext, so the nopCommerce
    /// engine must be running when this is called.
    /// </summary>
    public static async Task InstallAsync() =>
        await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(GetResources());

    /// <summary>
    /// Update does the same as install, so a text changed or a key added in GetResources reaches an
    /// installed plugin through an update.
    /// </summary>
    public static async Task UpdateAsync() => await InstallAsync();

    /// <summary>
    /// The keys are taken from a freshly built dictionary, so only keys GetResources yields now are
    /// deleted. A key it no longer produces stays in the database after uninstall.
    /// </summary>
    public static async Task UnInstallAsync() =>
        await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocaleResourcesAsync(GetResources().Keys.ToList());

    /// <summary>
    /// The field labels (the keys of the models' display-name attributes, worded from the property name) and the messages
    /// </summary>
    private static Dictionary<string, string> GetResources()
    {
        // Only the keys built from p follow a change of ResourcePrefix. The navigation keys, the
        // step keys and several others below are written in full and keep their names.
        var p = OpenCartMigrationDefaults.ResourcePrefix;
        // Indexer initializers assign rather than add, so a key listed twice keeps its last text
        // instead of throwing. Texts with {0} or {1} are composite format strings, and callers
        // pass one argument per placeholder. "Message.UndoStarted" uses {1} before {0}, so
        // arguments 7 and 9 give "Run #9 undoes run #7.". Validator keys join a prefix and a
        // suffix: SECTION_PAGE_SIZE + "Invalid" is p + "Fields.PageSize.Invalid".
        var resources = new Dictionary<string, string>
        {
            [p + "Menu.Label"] = "OpenCart migration",
            ["_OC_Migration_Nav_Settings"] = "Settings",
            ["_OC_Migration_Nav_Map"] = "ID map",
            ["_OC_Migration_Nav_Log"] = "Log",
            ["_OC_Migration_Nav_Redirect"] = "Redirects",
            ["_OC_Migration_Nav_Other"] = "Other",
            ["_OC_Migration_Nav_Readme"] = "Readme",
            [p + "Readme.Title"] = "OpenCart migration: readme",
            [p + "Other.Title"] = "OpenCart migration: other pages",

            [p + "Notification.Success"] = "The settings have been saved.",
            [p + "Notification.ConnectionSuccess"] = "Connected to {0} (OpenCart {1}) over {2}.",
            [p + "Notification.ConnectionFailed"] = "The connection failed: {0}",
            [p + OpenCartMigrationLocalizationKeys.RegenerateBridgeTokenSuccess] = "A new bridge token has been generated.",
            [p + "Notification.BridgeDownloadInvalidToken"] = "Save a valid bridge token before downloading the bridge.",
            [p + "Notification.BridgeDownloadTemplateMissing"] = "The bridge template {0} is missing.",
            [p + "Notification.LogCleared"] = "The debug log has been cleared.",
            [p + "Notification.LogClearFailed"] = "The debug log could not be cleared: {0}",
            [p + "Notification.LogFileNotFound"] = "There is no debug log.",
            [p + "Notification.LogFileFailed"] = "The debug log could not be read: {0}",
            ["Admin.OpenCart.Migration.Source.ReadingStores"] = "(check the connection to list the shop's stores)",
            ["Admin.OpenCart.Migration.Source.ReadingLanguages"] = "Default language of the shop",
            ["Admin.OpenCart.Migration.Source.MappedTo"] = "mapped to {0}",
            ["Admin.OpenCart.Migration.Source.ReadingTaxCategories"] = "None",
            ["Admin.OpenCart.Migration.Source.ReadingTopicTemplates"] = "Default template",
            ["Admin.OpenCart.Migration.Seo.StatusCode.None"] = "No redirect",
            ["Admin.OpenCart.Migration.Seo.StatusCode.301"] = "301 Moved Permanently",
            ["Fox.OpenCartMigration.Configuration.FixedPassword.TooShort"] = "The fixed password is shorter than 6 characters.",

            [OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_HOST_PREFIX + "Required"] = "Enter the database host.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_NAME_PREFIX + "Required"] = "Enter the database name.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_USER_PREFIX + "Required"] = "Enter the database user.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_PORT_PREFIX + "OutOfRange"] = "The port must be between 1 and 65535.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_CONNECTION_TIMEOUT_PREFIX + "OutOfRange"] = "The connection timeout must be between 5 and 120 seconds.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_COMMAND_TIMEOUT_PREFIX + "OutOfRange"] = "The command timeout must be between 10 and 3600 seconds.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_TABLE_PREFIX_PREFIX + "Invalid"] = "The table prefix starts with a letter and holds letters, digits and underscores.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_BRIDGE_URL_PREFIX + "Required"] = "Enter the bridge URL.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_BRIDGE_URL_PREFIX + "Invalid"] = "The bridge URL must be an absolute http(s) URL.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_BRIDGE_TOKEN_PREFIX + "Required"] = "Enter or generate the bridge token.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_BRIDGE_TOKEN_PREFIX + "Invalid"] = "The bridge token must hold at least 32 letters or digits.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_STORE_URL_PREFIX + "Invalid"] = "The store URL must be an absolute http(s) URL.",
            [OpenCartMigrationDefaults.LOCALE_RESOURCE_IMAGES_LOCAL_PATH_PREFIX + "Required"] = "Enter the local image folder.",
            [OpenCartMigrationResources.SECTION_SOURCE_TIME_ZONE + "Invalid"] = "Unknown time zone.",
            [OpenCartMigrationResources.SECTION_PAGE_SIZE + "Invalid"] = "The page size must be between 50 and 5000.",
            [OpenCartMigrationResources.SECTION_PARENT_CATEGORY_ID + "Invalid"] = "The parent category id cannot be negative.",
            [OpenCartMigrationResources.SECTION_SKIP_DOWNLOADS + "Invalid"] = "The size cannot be negative.",
            [OpenCartMigrationResources.SECTION_MAX_COMBINATIONS + "Invalid"] = "The number must be between 1 and 5000.",
            [OpenCartMigrationResources.SECTION_IMAGE_PARALLELISM + "Invalid"] = "The number must be between 1 and 16.",
            [OpenCartMigrationResources.SECTION_SKIP_IMAGES + "Invalid"] = "The size cannot be negative.",
            [OpenCartMigrationResources.SECTION_FIXED_PASSWORD + "Required"] = "Enter a fixed password of at least 6 characters.",
            [OpenCartMigrationResources.SECTION_DEFAULT_CUSTOMER_ROLE + "NotAllowed"] = "This customer role cannot be given to migrated customers.",
            [OpenCartMigrationResources.SECTION_EXTRA_CUSTOMER_ROLE + "NotAllowed"] = "This customer role cannot be given to migrated customers.",
            [OpenCartMigrationResources.SECTION_ORDERS_DATE + "Range"] = "The end date is before the start date.",
            [OpenCartMigrationResources.SECTION_FAIL_ON_ERROR + "Invalid"] = "The percentage must be between 0 and 100.",
            [OpenCartMigrationResources.SECTION_STALE_AFTER + "Invalid"] = "The number of minutes must be between 1 and 60.",
            [OpenCartMigrationResources.SECTION_STAGING_RETENTION + "Invalid"] = "The number of days cannot be negative.",
            [OpenCartMigrationResources.SECTION_PASSWORD_RECOVERY_BATCH_SIZE + "Invalid"] = "The batch size must be between 1 and 10000.",
            [OpenCartMigrationResources.SECTION_LEGACY_PASSWORD_RETENTION + "Invalid"] = "The number of days cannot be negative.",
            [OpenCartMigrationResources.SECTION_LOG_RETENTION + "Invalid"] = "The number of days cannot be negative.",
            [p + "Redirects.Fields.SourcePath.Required"] = "Enter the old path.",

            [p + "Admin.Configuration.NotConfigured.Missing"] = "The connection to the OpenCart shop is not configured.",
            [p + "Admin.Configuration.NotConfigured.Bridge"] = "Enter the database or the bridge settings on the settings page.",
            [p + "Admin.Configuration.Bridge.NotHttps"] = "The bridge is not reached over HTTPS.",
            [p + "Admin.Configuration.Connection.Incomplete"] = "Tables with the prefix '{0}' are missing: {1}.",
            [p + "Admin.Configuration.Connection.Warning.Prefix"] = "The tables seem to use the prefix '{0}'.",
            [p + "Admin.Configuration.Connection.Warning.DefaultNop"] = "this language does not exist in nopCommerce.",
            [p + "Admin.Configuration.Connection.Warning.DefaultCurrency"] = "The shop's default currency {0} differs from the primary currency {1}.",
            [p + "Admin.Configuration.Connection.UnitUnknown"] = "unknown",
            [p + "Admin.Configuration.Connection.UnknownTimeZone"] = "unknown time zone",
            [p + "Admin.Configuration.Connection.Warning.Subscriptions"] = "{0} products are subscriptions.",
            [p + "Admin.Configuration.Connection.Warning.Variants"] = "{0} products are variants.",
            [p + "Admin.Configuration.Connection.Warning.MissingOrders"] = "{0} orders are missing (order status 0).",
            [p + "Admin.Configuration.Connection.Warning.MissingCountries"] = "Countries missing in nopCommerce: {0}.",
            [p + "Admin.Configuration.Connection.Warning.Images"] = "The image {0} could not be read: {1}",
            [p + "Admin.Configuration.Connection.Warning.SeoUrl"] = "The shop does not use SEO URLs.",
            [p + "Admin.Configuration.Connection.Warning.PricesIncludeTax"] = "nopCommerce prices include tax.",

            [p + "Field.DisabledMissingTables.Note"] = "Missing tables: {0}",
            [p + "Message.AlreadyRunning"] = "A migration run is already running.",
            [p + "Message.AlreadyRunningClear"] = "A migration run is running: the store cannot be cleared now.",
            [p + "Message.CannotCancel"] = "This run cannot be cancelled.",
            [p + "Message.CannotCleanStaging"] = "Only a finished run's staging rows can be removed.",
            [p + "Message.CannotDeleteRunning"] = "A running run cannot be deleted.",
            [p + "Message.CannotPause"] = "Only a running run can be paused.",
            [p + "Message.CannotResume"] = "This run cannot be resumed.",
            [p + "Message.CannotUndo"] = "Only a stopped import run can be undone.",
            [p + "Message.ChooseStore"] = "Choose a store as the store scope first.",
            [p + "Message.ChooseStoreClear"] = "Choose the store to clear as the store scope first.",
            [p + "Message.ChooseStoreUndo"] = "Choose the store to undo as the store scope first.",
            [p + "Message.ClearStarted"] = "Run #{0} clears the store.",
            [p + "Message.Disabled"] = "The migration is disabled in the settings.",
            [p + "Message.EmptyOrderNumberPrefix"] = "The order number prefix is empty.",
            [p + "Message.NoStepSelected"] = "Select at least one step.",
            [p + "Message.NotFound"] = "The run was not found.",
            [p + "Message.PauseRequested"] = "The run pauses at its next check.",
            [p + "Message.RunDeleted"] = "The run has been deleted.",
            [p + "Message.StagingRemoved"] = "{0} staging rows removed.",
            [p + "Message.UndoAllStarted"] = "Run #{0} undoes every import.",
            [p + "Message.UndoStarted"] = "Run #{1} undoes run #{0}.",
            [p + "Notification.Disabled"] = "The migration is disabled: enable it in the settings.",
            [p + "Notification.RunCancelled"] = "The run has been cancelled.",
            [p + "Notification.RunResumed"] = "Run #{0} resumed.",
            [p + "Notification.RunStarted"] = "Run #{0} started.",
            [p + "OpenCartMigration.OrderStatuses.Saved"] = "The order status mapping has been saved.",
            [p + "OpenCartMigration.OrderStatuses.Reset"] = "The order status mapping has been reset to the defaults.",

            ["MelveVo.Misc.OpenCartRedirect.StatusCode.Permanent"] = "Permanent (301)",
            ["MelveVo.Misc.OpenCartRedirect.StatusCode.Temporary"] = "Temporary (302)",
            ["MelveVo.Misc.OpenCartRedirect.StatusCode.NotFound"] = "Not found",
            ["MelveVo.Misc.OpenCartRedirect.CacheCleared"] = "The redirect cache has been cleared.",
            ["MelveVo.Misc.OpenCartMigration.Redirect.Refreshed"] = "{0} redirect targets refreshed.",
            ["MelveVo.Misc.OpenCartRedirect.Test.PathRequired"] = "Enter a path to test.",
            ["MelveVo.Misc.OpenCartRedirect.Test.NoMatch"] = "No redirect for {0}.",
            ["MelveVo.Misc.OpenCartRedirect.Test.Matched"] = "{0} is sent to {1} ({2}, {3}).",
            ["MelveVo.Misc.OpenCartRedirect.Test.CustomRule"] = "redirect #{0}",
            ["MelveVo.Misc.OpenCartRedirect.Test.QueryString"] = "found by its query string",
            ["MelveVo.Misc.OpenCartRedirect.Test.ExactPath"] = "found by its path",
            ["MelveVo.Misc.OpenCartRedirect.Test.MiddlewareOff"] = "Redirects are turned off in the settings.",
        };

        // Each step value gets a key made from its enum name. The key is set by indexer, so it
        // replaces the same key in the table above. Words splits the name and ToLowerInvariant
        // lowers it, so a value named OrderStatuses would read "Moves the shop's order statuses.".
        // Renaming a step value changes its key, and text stored under the old key is left in
        // place.
        foreach (var step in Enum.GetValues<MigrationStepType>())
            resources[$"Plugin.Misc.OpenCartMigration.Steps.{step}"] = $"Moves the shop's {Words(step.ToString()).ToLowerInvariant()}.";

        // GetProperties without flags returns the public instance and static properties of every
        // type in the assembly. Attributes are matched by type name alone, in any namespace. The
        // first constructor argument is the resource key, and its label is the part after the last
        // dot split into words, so "…Fields.StaleAfterMinutes" gives "Stale After Minutes". A key
        // with no dot is used whole, because LastIndexOf returns -1. TryAdd keeps any text already
        // present, so table and step entries win and a key shared by several properties is added
        // once.
        foreach (var key in typeof(InstallLocaleResources).Assembly.GetTypes()
                     .SelectMany(type => type.GetProperties())
                     .SelectMany(property => property.CustomAttributes)
                     .Where(attribute => attribute.AttributeType.Name == "NopResourceDisplayNameAttribute")
                     .Select(attribute => (string)attribute.ConstructorArguments[0].Value))
            resources.TryAdd(key, Words(key[(key.LastIndexOf('.') + 1)..]));

        return resources;
    }

    /// <summary>
    /// A space goes at each point between a lowercase letter or digit and an uppercase letter, so
    /// "PageSize" gives "Page Size" and "Step2Name" gives "Step2 Name". Capitals in a row stay
    /// together: "BridgeURL" gives "Bridge URL", and "URLPath" stays unchanged.
    /// </summary>
    private static string Words(string name) => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
}

using System;
using System.Collections.Generic;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit;

/// <summary>
/// Represents plugin constants
/// </summary>
public class OpenCartMigrationDefaults
{
    /// <summary>
    /// Maximum key length
    /// </summary>
    public const int KeyMaxLength = 255;

    /// <summary>
    /// System name of the plugin
    /// </summary>
    public static string SystemName => "ZENDATRA.OpenCartMigrationToolkit";

    /// <summary>
    /// Name of route used by the plugin configuration page
    /// </summary>
    public static string ConfigurationRouteName => $"Plugin.{SystemName}.Configure";

    /// <summary>
    /// Name of route used by the plugin dashboard
    /// </summary>
    public static string DashboardRouteName => $"Plugin.{SystemName}.Dashboard";

    /// <summary>
    /// Name of route used by order-status pages
    /// </summary>
    public static string OrderStatusRouteName => $"Plugin.{SystemName}.OrderStatus";

    /// <summary>
    /// Prefix for localized resource keys
    /// </summary>
    public static string ResourcePrefix => $"Plugin.ZENDATRA.OpenCartMigrationToolkit";

    /// <summary>
    /// Task used to reschedule stale running runs
    /// </summary>
    public static (string name, string type, int seconds) WatchdogTask => ($"{SystemName} watchdog", $"{typeof(OpenCartMigrationWatchdogTask).Namespace}.{nameof(OpenCartMigrationWatchdogTask)}", 300);

    /// <summary>
    /// Default OpenCart table prefix
    /// </summary>
    public static string DefaultTablePrefix => "oc_";

    /// <summary>
    /// Default MySQL port
    /// </summary>
    public static int DefaultPort => 3306;

    /// <summary>
    /// Pattern used to validate OpenCart table prefixes
    /// </summary>
    public static string TablePrefixPattern => @"^[A-Za-z][A-Za-z0-9_]{0,31}$";

    /// <summary>
    /// Length of a generated bridge token
    /// </summary>
    public static int BridgeTokenLength => 48;

    /// <summary>
    /// Minimum accepted length of a saved bridge token
    /// </summary>
    public static int BridgeTokenMinLength => 32;

    /// <summary>
    /// Default deployed bridge file name
    /// </summary>
    public static string BridgeFileName => "wa-phase1.php";

    /// <summary>
    /// Placeholder replaced by the generated bridge token
    /// </summary>
    public static string BridgeTokenPlaceholder => "__WA_MIGRATION_TOKEN__";

    /// <summary>
    /// Header used to authenticate bridge requests
    /// </summary>
    public static string BridgeTokenHeader => "X-ZENDATRA-Migration-Token";

    /// <summary>
    /// User agent used by bridge requests
    /// </summary>
    public static string BridgeUserAgent => $"Nop.Migration.{SystemName}/100.0.0";

    /// <summary>
    /// Maximum rows accepted by one bridge request
    /// </summary>
    public static int BridgeMaxRowsPerRequest => 2000;

    /// <summary>
    /// Attempts for retryable SQL operations
    /// </summary>
    public static int SqlRetryAttempts => 3;

    /// <summary>
    /// Delay between SQL operation retries
    /// </summary>
    public static int[] SqlRetryDelaysSeconds { get; } = [2, 4, 8];

    /// <summary>
    /// Transient MySQL/MariaDB error numbers
    /// </summary>
    public static int[] TransientMySqlErrors { get; } = [
        1040, // too many connections
        1053, // server shutdown
        1205, // lock wait timeout
        1213, // deadlock
        2002, // cannot connect
        2003, // cannot connect
        2006, // server gone away
        2013  // lost connection
    ];

    /// <summary>
    /// Timeout for bridge image downloads
    /// </summary>
    public static int ImageRequestTimeoutSeconds => 60;

    /// <summary>
    /// Timeout for central bridge file uploads
    /// </summary>
    public static int BridgeFileTimeoutSeconds => 120;

    /// <summary>
    /// Accepted page-size range
    /// </summary>
    public static (int min, int max) PageSizeRange => (50, 5000);

    /// <summary>
    /// Cache/distributed-lock key for the single active migration run
    /// </summary>
    public static string RunLockKey => $"{SystemName}.run.lock";

    /// <summary>
    /// Heartbeat lock expiration
    /// </summary>
    public static TimeSpan RunLockExpiration => TimeSpan.FromMinutes(10);

    /// <summary>
    /// Heartbeat interval while a run is active
    /// </summary>
    public static TimeSpan HeartbeatInterval => TimeSpan.FromSeconds(30);

    /// <summary>
    /// Maximum wait-for-start polling interval
    /// </summary>
    public static TimeSpan StartWait => TimeSpan.FromSeconds(10);

    /// <summary>
    /// Staging insert chunk size
    /// </summary>
    public static int StagingInsertBatch => 500;

    /// <summary>
    /// Source IDs loaded/read per product batch
    /// </summary>
    public static int LoadBatchProducts => 100;

    /// <summary>
    /// Source IDs loaded/read per customer batch
    /// </summary>
    public static int LoadBatchCustomers => 200;

    /// <summary>
    /// Source IDs loaded/read per order batch
    /// </summary>
    public static int LoadBatchOrders => 50;

    /// <summary>
    /// Source IDs loaded/read per review batch
    /// </summary>
    public static int LoadBatchReviews => 200;

    /// <summary>
    /// Source IDs loaded/read per other staging entity batch
    /// </summary>
    public static int LoadBatchDefault => 200;

    /// <summary>
    /// Maximum IDs/keywords placed in an IN/JOIN SQL predicate
    /// </summary>
    public static int SqlInChunk => 500;

    /// <summary>
    /// Source keys per export page
    /// </summary>
    public static int ExportPageSize => 5000;

    /// <summary>
    /// Order size limit for reading order products with one batched query
    /// </summary>
    public static int OrderProductsInlineLimit => 50;

    /// <summary>
    /// Minimum processed records before driver failure-rate stop applies
    /// </summary>
    public static int ErrorThresholdMinimumProcessed => 20;

    /// <summary>
    /// Sample rows read during dry run
    /// </summary>
    public static int DryRunSamples => 20;

    /// <summary>
    /// Maximum request/response body characters retained in migration logs
    /// </summary>
    public static int MaxLoggedBodyLength => 100000;

    /// <summary>
    /// Placeholder email domain for orders without a source e-mail
    /// </summary>
    public static string PlaceholderEmailDomain => $"orders.donotreply.example";

    /// <summary>
    /// SKU prefix for auto-created stubs for missing variant option values
    /// </summary>
    public static string PlaceholderSkuPrefix => "OC-MISSING";

    /// <summary>
    /// SystemKeyword for payment methods that map back to one OpenCart code
    /// </summary>
    public static string PaymentMethodSystemName => SystemName;

    /// <summary>
    /// Prefix for the per-OpenCart-payment-code nopCommerce payment method SystemKeyword
    /// </summary>
    public static string PaymentMethodCodePrefix => "ZENDATRA.OpenCartPayment.";

    /// <summary>
    /// SystemKeyword for shipping rate providers that map back to one OpenCart shipping code
    /// </summary>
    public static string ShippingRateComputationMethodSystemName => SystemName;

    /// <summary>
    /// SystemName prefix for topics created from OpenCart information pages
    /// </summary>
    public static string InformationTopicSystemNamePrefix => $"{SystemName}.Information.";

    /// <summary>
    /// OpenCart fixed routes mapped to nopCommerce paths
    /// </summary>
    public static IReadOnlyDictionary<string, string> OpenCartFixedPaths { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["manufacturer"] = "/manufacturer",
        ["special"] = "/specials",
        ["specials"] = "/specials",
        ["compare"] = "/compareproducts",
        ["wishlist"] = "/wishlist",
        ["cart"] = "/cart",
        ["register"] = "/register",
        ["login"] = "/login",
        ["logout"] = "/logout",
        ["forgotten"] = "/passwordrecovery",
        ["account"] = "/customer/info",
        ["order"] = "/customer/orders",
        ["returns"] = "/returns/",
        ["transaction"] = "/customer/balance",
        ["voucher"] = "/giftcard",
        ["affiliate"] = "/affiliate",
        ["contact"] = "/contactus",
        ["sitemap"] = "/sitemap",
        ["search"] = "/search"
    };

    /// <summary>
    /// OpenCart query keys dropped when mapping URLs
    /// </summary>
    public static string[] DroppedQueryKeys { get; } = ["route", "tracking", "filter_path", "filter_url", "filter_filter", "filter_tag", "filter_search", "filter_description", "compare", "wishlist", "limit", "sort", "order", "_route_", "redirect", "path", "manufacturer_id"];

    /// <summary>
    /// Prefix for auto-created customer-group roles that do not already exist by name
    /// </summary>
    public static string CustomerGroupRolePrefixDefault => $"ZENDATRA OC - ";

    /// <summary>
    /// SystemName prefix shared by auto-created customer-group roles
    /// </summary>
    public static string CustomerGroupRoleSystemNamePrefix => $"{SystemName}.";

    /// <summary>
    /// System names of customer roles that may not be assigned to migrated customers
    /// </summary>
    public static string[] NotAllowedCustomerRoleSystemNames { get; } =
    [
        NopCustomerDefaults.AdministratorsRoleName,
        NopCustomerDefaults.ForumModeratorsRoleName,
        NopCustomerDefaults.VendorsRoleName,
        NopCustomerDefaults.GuestsRoleName
    ];

    /// <summary>
    /// Validation length of a product review title
    /// </summary>
    public static int ReviewTitleLength => 100;

    /// <summary>
    /// OpenCart image folder to keep in mapped image paths
    /// </summary>
    public static string OpenCartImageFolder => "image";

    /// <summary>
    /// No-image marker values for OpenCart image columns
    /// </summary>
    public static string[] NoImageFileNames { get; } = ["no_image.png", "no_image.jpg", "no_image.jpeg"];

    /// <summary>
    /// Supported weight units and their ratio to kilograms
    /// </summary>
    public static IReadOnlyDictionary<string, decimal> SupportedWeightUnits { get; } = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
    {
        ["kg"] = 1m,
        ["kilogram"] = 1m,
        ["kilograms"] = 1m,
        ["g"] = 0.001m,
        ["gram"] = 0.001m,
        ["grams"] = 0.001m,
        ["lb"] = 0.45359237m,
        ["lbs"] = 0.45359237m,
        ["pound"] = 0.45359237m,
        ["pounds"] = 0.45359237m,
        ["oz"] = 0.028349523125m,
        ["ounce"] = 0.028349523125m,
        ["ounces"] = 0.028349523125m
    };

    /// <summary>
    /// Supported length units and their ratio to meters
    /// </summary>
    public static IReadOnlyDictionary<string, decimal> SupportedLengthUnits { get; } = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
    {
        ["cm"] = 0.01m,
        ["centimeter"] = 0.01m,
        ["centimeters"] = 0.01m,
        ["mm"] = 0.001m,
        ["millimeter"] = 0.001m,
        ["millimeters"] = 0.001m,
        ["m"] = 1m,
        ["meter"] = 1m,
        ["meters"] = 1m,
        ["in"] = 0.0254m,
        ["inch"] = 0.0254m,
        ["inches"] = 0.0254m,
        ["ft"] = 0.3048m,
        ["foot"] = 0.3048m,
        ["feet"] = 0.3048m
    };

    /// <summary>
    /// Reserved slug suffix format
    /// </summary>
    public static string ReservedSlugSuffixFormat => "{0}-oc-{1}";

    /// <summary>
    /// Maximum generated SEO slug length
    /// </summary>
    public static int NewSlugMaxLength => 200;

    /// <summary>
    /// Customer attribute carrying OpenCart password hash
    /// </summary>
    public static string PasswordHashAttribute => $"{SystemName}.PasswordHash";

    /// <summary>
    /// Customer attribute carrying OpenCart password salt
    /// </summary>
    public static string PasswordSaltAttribute => $"{SystemName}.PasswordSalt";

    /// <summary>
    /// Customer attribute carrying OpenCart password scheme
    /// </summary>
    public static string PasswordSchemeAttribute => $"{SystemName}.PasswordScheme";

    /// <summary>
    /// Customer attribute carrying OpenCart import timestamp
    /// </summary>
    public static string PasswordImportedUtcAttribute => $"{SystemName}.PasswordImportedUtc";

    /// <summary>
    /// Customer attribute marking that the set-password e-mail was sent
    /// </summary>
    public static string PasswordRecoverySentAttribute => $"{SystemName}.PasswordRecoverySent";

    /// <summary>
    /// Customer attribute marking a pending password recovery
    /// </summary>
    public static string PasswordRecoveryPendingAttribute => $"{SystemName}.PasswordRecoveryPending";

    /// <summary>
    /// Prefix for customer attributes carrying legacy OpenCart password data
    /// </summary>
    public static string LegacyPasswordAttributePrefix => $"{SystemName}.Legacy.";

    /// <summary>
    /// Customer attribute marking an undone migrated customer
    /// </summary>
    public static string UndoneCustomerAttribute => $"{SystemName}.Undone";

    /// <summary>
    /// Attribute marking a published menu
    /// </summary>
    public static string PublishedMenuAttribute => $"{SystemName}.PublishedMenu";

    /// <summary>
    /// Redirect resolution cache key
    /// </summary>
    public static CacheKey RedirectCacheKey => new($"Nop.urlrecord.oc.{{0}}");

    /// <summary>
    /// Keyword redirect resolution cache key
    /// </summary>
    public static CacheKey RedirectKeywordCacheKey => new($"Nop.urlrecord.oc.keyword.{{0}}");

    /// <summary>
    /// ID redirect resolution cache key
    /// </summary>
    public static CacheKey RedirectIdCacheKey => new($"Nop.urlrecord.oc.id.{{0}}");

    /// <summary>
    /// Maximum miss-cache entries retained by one loaded redirect map
    /// </summary>
    public static int RedirectMissCacheSize => 10000;

    /// <summary>
    /// Redirect cache prefix
    /// </summary>
    public static string RedirectCachePrefix => "Nop.urlrecord.oc.";

    /// <summary>
    /// Target connection cache key
    /// </summary>
    public static CacheKey ConnectionCacheKey => new($"{SystemName}.connection.{{0}}");

    /// <summary>
    /// Prefix for cached run-connection information
    /// </summary>
    public static string ConnectionCachePrefix => $"{SystemName}.connection.";

    /// <summary>
    /// Maximum generated attribute combinations
    /// </summary>
    public static double MaxGeneratedCombinations => 20000;

    /// <summary>
    /// Last target connection cache prefix
    /// </summary>
    public static string LastConnectionCachePrefix => $"{SystemName}.lastconnection.{{0}}";

    /// <summary>
    /// Prefix of fixed route paths
    /// </summary>
    public static string FixedRoutePathPrefix => "/";

    /// <summary>
    /// Connection block identifier
    /// </summary>
    public static string HideConnectionBlock => "HideConnectionBlock";

    /// <summary>
    /// Catalog block identifier
    /// </summary>
    public static string HideCatalogBlock => "HideCatalogBlock";

    /// <summary>
    /// Customers block identifier
    /// </summary>
    public static string HideCustomersBlock => "HideCustomersBlock";

    /// <summary>
    /// Orders block identifier
    /// </summary>
    public static string HideOrdersBlock => "HideOrdersBlock";

    /// <summary>
    /// Content block identifier
    /// </summary>
    public static string HideContentBlock => "HideContentBlock";

    /// <summary>
    /// Job block identifier
    /// </summary>
    public static string HideJobBlock => "HideJobBlock";

    /// <summary>
    /// Debug block identifier
    /// </summary>
    public static string HideDebugBlock => "HideDebugBlock";

    /// <summary>
    /// Map-search block identifier
    /// </summary>
    public static string HideMapSearchBlock => "HideMapSearchBlock";

    /// <summary>
    /// Redirect-search block identifier
    /// </summary>
    public static string HideRedirectSearchBlock => "HideRedirectSearchBlock";

    /// <summary>
    /// Log-search block identifier
    /// </summary>
    public static string HideLogSearchBlock => "HideLogSearchBlock";
}

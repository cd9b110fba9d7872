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
    /// Name of route used by the readme page
    /// </summary>
    public static string ReadmeRouteName => $"Plugin.{SystemName}.Readme";

    /// <summary>
    /// Name of route used by the page of the other plugin pages
    /// </summary>
    public static string OtherRouteName => $"Plugin.{SystemName}.Other";

    /// <summary>
    /// Route pattern of the plugin configuration page
    /// </summary>
    public static string ConfigurationRoute => "Admin/OpenCartMigrationToolkit/Configure";

    /// <summary>
    /// Route pattern of the plugin dashboard
    /// </summary>
    public static string DashboardRoute => "Admin/OpenCartMigrationToolkit/Dashboard";

    /// <summary>
    /// Route pattern of the order-status page
    /// </summary>
    public static string OrderStatusRoute => "Admin/OpenCartMigrationToolkit/OrderStatus";

    /// <summary>
    /// Route pattern of the readme page
    /// </summary>
    public static string ReadmeRoute => "Admin/OpenCartMigrationToolkit/Readme";

    /// <summary>
    /// Route pattern of the page of the other plugin pages
    /// </summary>
    public static string OtherRoute => "Admin/OpenCartMigrationToolkit/Other";

    /// <summary>
    /// Virtual folder of the plugin (its output folder, served by the host)
    /// </summary>
    public static string PluginFolder => "~/Plugins/Misc.OpenCartMigrationToolkit/";

    /// <summary>
    /// Assembly-name part that the plugin folder name leaves out
    /// </summary>
    public static string PluginSystemName => "MelveVo.Plugin";

    /// <summary>
    /// Folder of the admin views
    /// </summary>
    public static string AreaAdminViewsPath => $"{PluginFolder}Areas/Admin/Views/";

    /// <summary>
    /// Admin view paths
    /// </summary>
    public static class Area
    {
        public static string RedirectList => $"{AreaAdminViewsPath}OpenCartMigrationRedirect/List.cshtml";
        public static string RedirectCreate => $"{AreaAdminViewsPath}OpenCartMigrationRedirect/Create.cshtml";
        public static string RedirectEdit => $"{AreaAdminViewsPath}OpenCartMigrationRedirect/Edit.cshtml";
    }

    /// <summary>
    /// NopEntityName of map rows resolved by a redirect, and the admin page that lists them
    /// </summary>
    public static string ResolverEntityName => "MigrationRedirect";
    public static string ResolverRoute => "~/Admin/OpenCartMigrationRedirect/List";

    /// <summary>
    /// Prefix of the generic attributes holding the plugin state
    /// </summary>
    public static string StateKeyPrefix => $"{SystemName}.";

    /// <summary>
    /// Default MySQL connection character set
    /// </summary>
    public static string DefaultCharset => "utf8mb4";

    /// <summary>
    /// Prefix for localized resource keys
    /// </summary>
    public static string ResourcePrefix => "Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.";

    /// <summary>
    /// Prefixes of the settings validator messages (the validator appends Required/Invalid/OutOfRange)
    /// </summary>
    public static string LOCALE_RESOURCE_DB_HOST_PREFIX => ResourcePrefix + "Fields.DbHost.";
    public static string LOCALE_RESOURCE_DB_NAME_PREFIX => ResourcePrefix + "Fields.DbName.";
    public static string LOCALE_RESOURCE_DB_USER_PREFIX => ResourcePrefix + "Fields.DbUser.";
    public static string LOCALE_RESOURCE_DB_PORT_PREFIX => ResourcePrefix + "Fields.DbPort.";
    public static string LOCALE_RESOURCE_DB_CONNECTION_TIMEOUT_PREFIX => ResourcePrefix + "Fields.DbConnectionTimeoutSeconds.";
    public static string LOCALE_RESOURCE_DB_COMMAND_TIMEOUT_PREFIX => ResourcePrefix + "Fields.DbCommandTimeoutSeconds.";
    public static string LOCALE_RESOURCE_TABLE_PREFIX_PREFIX => ResourcePrefix + "Fields.TablePrefix.";
    public static string LOCALE_RESOURCE_BRIDGE_URL_PREFIX => ResourcePrefix + "Fields.BridgeUrl.";
    public static string LOCALE_RESOURCE_BRIDGE_TOKEN_PREFIX => ResourcePrefix + "Fields.BridgeToken.";
    public static string LOCALE_RESOURCE_STORE_URL_PREFIX => ResourcePrefix + "Fields.StoreUrl.";
    public static string LOCALE_RESOURCE_IMAGES_LOCAL_PATH_PREFIX => ResourcePrefix + "Fields.ImagesLocalPath.";

    /// <summary>
    /// Task used to reschedule stale running runs
    /// </summary>
    public static (string name, string type, int seconds) WatchdogTask => ($"{SystemName} watchdog", $"{typeof(OpenCartMigrationDefaults).Namespace}.Services.Jobs.MigrationWatchdogTask", 300);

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
    /// Media type of bridge requests and answers
    /// </summary>
    public static string BridgeProtocolMediaType => "application/json";

    /// <summary>
    /// Bridge actions: run a query, identify the shop, send a file
    /// </summary>
    public static string BridgeActionQuery => "query";
    public static string BridgeActionPing => "ping";
    public static string BridgeActionFile => "file";

    /// <summary>
    /// The bridge's own folder (the store root), relative to the bridge address
    /// </summary>
    public static string BridgeWebsiteRoot => "./";

    /// <summary>
    /// Prefixes of a local path given relative to the nopCommerce root
    /// </summary>
    public static string LocalPathRoot => "~/";
    public static string LocalPathRootAlt => "~\\";

    /// <summary>
    /// Host prefix ignored when a file URL is compared with the store URL
    /// </summary>
    public static string WwwPrefix => "www.";

    /// <summary>
    /// Attempts of a storefront file request
    /// </summary>
    public static int RequestRetryCount => 3;

    /// <summary>
    /// Text by which a page served instead of an image is recognized
    /// </summary>
    public static string StoreUrlMarker => "<html";

    /// <summary>
    /// MIME types of the files read from the store
    /// </summary>
    public const string MimePrefix = "image/";
    public const string MimeOctetStream = "application/octet-stream";
    public const string MimeTextPlain = "text/plain";
    public const string MimeJpeg = "image/jpeg";
    public const string MimePng = "image/png";
    public const string MimeGif = "image/gif";
    public const string MimeWebp = "image/webp";
    public const string MimeAvif = "image/avif";
    public const string MimeHeic = "image/heic";
    public const string MimeBmp = "image/bmp";
    public const string MimeTiff = "image/tiff";
    public const string MimeIcon = "image/x-icon";
    public const string MimeHtml = "text/html";
    public const string MimeSvg = "image/svg+xml";
    public const string MimeAvi = "video/x-msvideo";
    public const string MimeMov = "video/quicktime";
    public const string MimeWmv = "video/x-ms-wmv";
    public const string MimeAsf = "video/x-ms-asf";
    public const string MimeMpeg = "video/mpeg";
    public const string MimeFlv = "video/x-flv";
    public const string MimePdf = "application/pdf";
    public const string MimePpt = "application/vnd.ms-powerpoint";
    public const string MimeFlash = "application/x-shockwave-flash";
    public const string MimeLink = "application/postscript";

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
    public static (int Min, int Max) PageSizeRange => (50, 5000);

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
    /// Order step: status names, warning keys, guest and placeholder texts, map names
    /// </summary>
    public static string NoStatusKey => "Missing Orders";
    public static string UnknownStatusFallbackPrefix => "Order status #";
    public static string WarnCodeOrderCustomerNotMigratedPrefix => "order-customer-not-migrated";
    public static string WarnCodeOrderInvalidEmailPlaceholder => "order-invalid-email";
    public static string PlaceholderEmailPrefix => "order-";
    public static string IdentityEmailIdPrefix => "order:";
    public static string GuestCustomerCommentPrefix => "Guest customer created from OpenCart orders";
    public static string GuestCustomerCommentEmailFragment => " placed with ";
    public static string GuestCustomerCommentEmailSuffix => ".";
    public static string OrderCompatibilityTimestampKeyPrefix => "Customer";
    public static string DeletedProductPlaceholderFallbackName => "Deleted product";
    public static string MissingProductNameFallback => "Deleted product";
    public static string ContextProductTemplateId => "OrderPlaceholderProductTemplateId";
    public static string DeletedProductCommentPrefix => "Placeholder for a product deleted in OpenCart:";
    public static string DeletedProductPlaceholderTimestampKey => "Product";

    /// <summary>
    /// SEO URL step: nopCommerce entity names kept in the ID map
    /// </summary>
    public const string EntityProduct = "Product";
    public const string EntityCategory = "Category";
    public const string EntityManufacturer = "Manufacturer";
    public const string EntityTopic = "Topic";
    public const string EntityAppliedOptions = "SeoRoute";
    public const string EntityMigration = "MigrationRedirect";
    public const string KeywordType = "Language";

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
    public static CacheKey RedirectKeywordCacheKey => new($"Nop.urlrecord.oc.keyword.{{0}}-{{1}}-{{2}}-{{3}}");

    /// <summary>
    /// ID redirect resolution cache key
    /// </summary>
    public static CacheKey RedirectIdCacheKey => new($"Nop.urlrecord.oc.id.{{0}}-{{1}}-{{2}}");

    /// <summary>
    /// Maximum miss-cache entries retained by one loaded redirect map
    /// </summary>
    public static int RedirectMissCacheSize => 10000;

    /// <summary>
    /// Redirect cache prefix
    /// </summary>
    public static string RedirectCachePrefix => "Nop.urlrecord.oc.";

    /// <summary>
    /// Path of OpenCart's front controller, whose query string carries the route
    /// </summary>
    public const string RedirectFallbackPath = "/index.php";

    /// <summary>
    /// Fixed target standing for the manufacturer list, and the nopCommerce page it is sent to
    /// </summary>
    public static string ManufacturerRoutePlaceholder => "/manufacturer";
    public static string ManufacturerFallbackPath => "/manufacturer/all";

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
    public static string LastConnectionCachePrefix => $"{SystemName}.lastconnection.";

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

    /// <summary>
    /// nopCommerce entity names kept in the ID map
    /// </summary>
    public const string EntityCustomerRole = "CustomerRole";
    public const string EntityTaxCategory = "TaxCategory";
    public const string EntityCurrency = "Currency";
    public const string EntityLanguage = "Language";
    public const string EntityCountry = "Country";
    public const string EntityStateProvince = "StateProvince";
}

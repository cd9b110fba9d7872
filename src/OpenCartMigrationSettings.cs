using System;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit;

/// <summary>
/// Represents settings of the OpenCart Migration Toolkit plugin.
/// </summary>
public class OpenCartMigrationSettings : ISettings
{
    /// <summary>
    /// Gets or sets a value indicating whether toolkit is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating how the toolkit reaches the source OpenCart database.
    /// </summary>
    public SourceTransport Transport { get; set; }

    /// <summary>
    /// Gets or sets a source database host.
    /// </summary>
    public string DbHost { get; set; }

    /// <summary>
    /// Gets or sets a source database port.
    /// </summary>
    public int DbPort { get; set; }

    /// <summary>
    /// Gets or sets a source database name.
    /// </summary>
    public string DbName { get; set; }

    /// <summary>
    /// Gets or sets a source database user.
    /// </summary>
    public string DbUser { get; set; }

    /// <summary>
    /// Gets or sets a source database password.
    /// </summary>
    public string DbPassword { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the source database SSL mode.
    /// </summary>
    public DbSslMode DbSslMode { get; set; }

    /// <summary>
    /// Gets or sets a source database character set.
    /// </summary>
    public string DbCharset { get; set; }

    /// <summary>
    /// Gets or sets a source database connection timeout in seconds.
    /// </summary>
    public int DbConnectionTimeoutSeconds { get; set; }

    /// <summary>
    /// Gets or sets a source database command timeout in seconds.
    /// </summary>
    public int DbCommandTimeoutSeconds { get; set; }

    /// <summary>
    /// Gets or sets a source database table prefix.
    /// </summary>
    public string TablePrefix { get; set; }

    /// <summary>
    /// Gets or sets a bridge URL.
    /// </summary>
    public string BridgeUrl { get; set; }

    /// <summary>
    /// Gets or sets a bridge token.
    /// </summary>
    public string BridgeToken { get; set; }

    /// <summary>
    /// Gets or sets a store URL.
    /// </summary>
    public string StoreUrl { get; set; }

    /// <summary>
    /// Gets or sets a value indicating where images placed in the staging register download from.
    /// </summary>
    public ImageSource ImageSource { get; set; }

    /// <summary>
    /// Gets or sets an OpenCart images folder available locally or on a mounted file system.
    /// </summary>
    public string ImagesLocalPath { get; set; }

    /// <summary>
    /// Gets or sets an OpenCart download folder available locally or on a mounted file system.
    /// </summary>
    public string DownloadsLocalPath { get; set; }

    /// <summary>
    /// Gets or sets a source store identifier selected for this run.
    /// </summary>
    public int SourceStoreId { get; set; }

    /// <summary>
    /// Gets or sets a source language code selected for this run.
    /// </summary>
    public string SourceLanguageCode { get; set; }

    /// <summary>
    /// Gets or sets a source timezone identifier used for date interpretation.
    /// </summary>
    public string SourceTimeZoneId { get; set; }

    /// <summary>
    /// Gets or sets a schema family override; <see cref="SchemaFamily.Unknown"/> means detected.
    /// </summary>
    public SchemaFamily SchemaFamilyOverride { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether imported SEO routes and store mappings are limited to
    /// the target store while its URLs are unique across stores.
    /// </summary>
    public bool LimitToTargetStore { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import categories.
    /// </summary>
    public bool ImportCategories { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to match categories that already exist by SLUG.
    /// </summary>
    public bool MatchExistingCategoriesBySlug { get; set; }

    /// <summary>
    /// Gets or sets a parent category identifier for top-level categories only; 0 leaves them top level.
    /// </summary>
    public int CategoriesParentCategoryId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to show top-level categories in the main menu.
    /// </summary>
    public bool TopCategoriesToMainMenu { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import manufacturers.
    /// </summary>
    public bool ImportManufacturers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import product options.
    /// </summary>
    public bool ImportOptions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to create one predefined attribute value per option value.
    /// </summary>
    public bool CreatePredefinedAttributeValues { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to translate option and value names through the
    /// OpenCart 4.1 language tables; otherwise names are used in the selected language only.
    /// </summary>
    public bool TranslateAttributes { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import custom product attributes.
    /// </summary>
    public bool ImportAttributes { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import OpenCart category filters as custom attributes.
    /// </summary>
    public bool ImportFilters { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import products.
    /// </summary>
    public bool ImportProducts { get; set; }

    /// <summary>
    /// Gets or sets a value indicating how imported products are published.
    /// </summary>
    public ProductPublishMode ProductPublishMode { get; set; }

    /// <summary>
    /// Gets or sets a source SKU priority.
    /// </summary>
    public SkuSource SkuSource { get; set; }

    /// <summary>
    /// Gets or sets what existing product is considered the same product.
    /// </summary>
    public MatchExistingProductsBy MatchExistingProductsBy { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import tags.
    /// </summary>
    public bool ImportTags { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to generate a short description from the full description
    /// when none is provided in the source.
    /// </summary>
    public bool GenerateShortDescription { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import related products.
    /// </summary>
    public bool ImportRelatedProducts { get; set; }

    /// <summary>
    /// Gets or sets specials mode.
    /// </summary>
    public SpecialsMode SpecialsMode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import quantity discounts.
    /// </summary>
    public bool ImportQuantityDiscounts { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import downloads.
    /// </summary>
    public bool ImportDownloads { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the size limit in megabytes above which downloaded files are skipped.
    /// </summary>
    public int SkipDownloadsLargerThanMb { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to skip recurring products.
    /// </summary>
    public bool SkipRecurringProducts { get; set; }

    /// <summary>
    /// Gets or sets variant mode.
    /// </summary>
    public VariantMode VariantMode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to allow backorders and backorder notifications for combinations
    /// with a preorder or coming-soon stock status.
    /// </summary>
    public bool BackordersForPreorderStatuses { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the maximum number of attribute combinations a product may produce.
    /// </summary>
    public int MaxCombinationsPerProduct { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether image options render as visual swatches.
    /// </summary>
    public bool UseImageSquaresForImageOptions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to create tax categories.
    /// </summary>
    public bool CreateTaxCategories { get; set; }

    /// <summary>
    /// Gets or sets a default tax category identifier for non-taxable products.
    /// </summary>
    public int DefaultTaxCategoryId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to sanitize HTML.
    /// </summary>
    public bool SanitizeHtml { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to download images.
    /// </summary>
    public bool DownloadImages { get; set; }

    /// <summary>
    /// Gets or sets a value indicating how many images are downloaded at the same time.
    /// </summary>
    public int ImageDownloadParallelism { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the size limit in megabytes above which images are skipped.
    /// </summary>
    public int SkipImagesLargerThanMb { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to remove pictures missing from the source on recurring runs.
    /// </summary>
    public bool RemoveMissingPictures { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to overwrite existing.
    /// </summary>
    public bool OverwriteExisting { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to skip entities whose source data did not change
    /// since their last import, on recurring runs.
    /// </summary>
    public bool UpdateOnlyChanged { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether recurring runs overwrite fields edited in nopCommerce Admin.
    /// Leave off to keep merchant edits to the products and categories themselves.
    /// </summary>
    public bool OverwriteAdminEditableFields { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to create missing countries.
    /// </summary>
    public bool CreateMissingCountries { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to create missing states.
    /// </summary>
    public bool CreateMissingStates { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to map the default OpenCart customer group to Registered.
    /// </summary>
    public bool MapDefaultCustomerGroupToRegistered { get; set; }

    /// <summary>
    /// Gets or sets a prefix for customer roles created for other customer groups.
    /// </summary>
    public string CustomerGroupRolePrefix { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import customers.
    /// </summary>
    public bool ImportCustomers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating how imported customer passwords are protected.
    /// </summary>
    public PasswordMode PasswordMode { get; set; }

    /// <summary>
    /// Gets or sets a password assigned to every migrated customer in FixedPassword mode.
    /// </summary>
    public string FixedPassword { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether password recovery e-mails are sent only to customers who placed an order.
    /// </summary>
    public bool SendPasswordRecoveryOnlyToCustomersWithOrders { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import customers who are disabled in the source.
    /// </summary>
    public bool ImportInactiveCustomers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import addresses.
    /// </summary>
    public bool ImportAddresses { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import wishlists.
    /// </summary>
    public bool ImportWishlists { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import reward points.
    /// </summary>
    public bool ImportRewardPoints { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import newsletter subscriptions.
    /// </summary>
    public bool ImportNewsletterSubscriptions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to allow invalid emails.
    /// </summary>
    public bool AllowInvalidEmails { get; set; }

    /// <summary>
    /// Gets or sets a default customer role system name.
    /// </summary>
    public string DefaultCustomerRoleSystemName { get; set; }

    /// <summary>
    /// Gets or sets an extra customer role system name.
    /// </summary>
    public string ExtraCustomerRoleSystemName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating how unsupported source currencies are handled.
    /// </summary>
    public UnknownCurrencyMode UnknownCurrencyMode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether foreign-currency orders created online also get an
    /// additional nopCommerce other-currency amount.
    /// </summary>
    public bool CreateOtherCurrencies { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import orders.
    /// </summary>
    public bool ImportOrders { get; set; }

    /// <summary>
    /// Gets or sets an inclusive lower order-date bound in UTC.
    /// </summary>
    public DateTime? OrdersFromDateUtc { get; set; }

    /// <summary>
    /// Gets or sets an inclusive upper order-date bound in UTC.
    /// </summary>
    public DateTime? OrdersToDateUtc { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import missing orders.
    /// </summary>
    public bool ImportMissingOrders { get; set; }

    /// <summary>
    /// Gets or sets order number behavior.
    /// </summary>
    public OrderNumberMode OrderNumberMode { get; set; }

    /// <summary>
    /// Gets or sets an order number prefix stripped from source order numbers.
    /// </summary>
    public string OrderNumberPrefix { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether payment method is used from code.
    /// </summary>
    public bool PaymentMethodFromCode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether shipments for shipped statuses are created.
    /// </summary>
    public bool CreateShipmentsForShippedStatuses { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether order history is imported as notes.
    /// </summary>
    public bool ImportOrderHistoryAsNotes { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import order notes.
    /// </summary>
    public bool ImportOrderNotes { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to create placeholder products for deleted products.
    /// </summary>
    public bool PlaceholderProductsForDeletedProducts { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to adjust stock on order import.
    /// </summary>
    public bool AdjustStockOnOrderImport { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to record coupon usage.
    /// </summary>
    public bool RecordCouponUsage { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to record voucher usage.
    /// </summary>
    public bool RecordVoucherUsage { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import coupons.
    /// </summary>
    public bool ImportCoupons { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import vouchers.
    /// </summary>
    public bool ImportVouchers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import returns.
    /// </summary>
    public bool ImportReturns { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import approved reviews.
    /// </summary>
    public bool ImportReviews { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import unapproved reviews.
    /// </summary>
    public bool ImportUnapprovedReviews { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import information.
    /// </summary>
    public bool ImportInformation { get; set; }

    /// <summary>
    /// Gets or sets a topic template identifier.
    /// </summary>
    public int TopicTemplateId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to import SEO URLs.
    /// </summary>
    public bool ImportSeoUrls { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to localize slugs.
    /// </summary>
    public bool LocalizedSlugs { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to materialize redirect rows.
    /// </summary>
    public bool MaterializeRedirectRows { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether redirects are enabled.
    /// </summary>
    public bool RedirectsEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the redirect status code; 301 or 302.
    /// </summary>
    public int RedirectStatusCode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to preserve query string.
    /// </summary>
    public bool RedirectPreserveQueryString { get; set; }

    /// <summary>
    /// Gets or sets a page size.
    /// </summary>
    public int PageSize { get; set; }

    /// <summary>
    /// Gets or sets a fail on error threshold percent.
    /// </summary>
    public int FailOnErrorThresholdPercent { get; set; }

    /// <summary>
    /// Gets or sets a log mode.
    /// </summary>
    public MigrationLogMode LogMode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the age in minutes after which a running stage is treated as stuck.
    /// </summary>
    public int StaleAfterMinutes { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a scheduled run resumes a stage left Running by a restart.
    /// </summary>
    public bool AutoResumeAfterRestart { get; set; }

    /// <summary>
    /// Gets or sets a staging archive retention in days; 0 keeps archives forever.
    /// </summary>
    public int StagingRetentionDays { get; set; }

    /// <summary>
    /// Gets or sets a value indicating how many password recovery e-mails the background task sends per run.
    /// </summary>
    public int PasswordRecoveryBatchSize { get; set; }

    /// <summary>
    /// Gets or sets a number of days the archived legacy password hashes are kept after the recovery
    /// e-mails have been sent.
    /// </summary>
    public int LegacyPasswordRetentionDays { get; set; }

    /// <summary>
    /// Gets or sets a log retention in days; 0 keeps them forever.
    /// </summary>
    public int LogRetentionDays { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to show debug info.
    /// </summary>
    public bool showDebugInfo { get; set; }

    /// <summary>
    /// Gets or sets a version.
    /// </summary>
    public int Version { get; set; }
}

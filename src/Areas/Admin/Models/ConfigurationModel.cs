/*
 * Carries every option of the migration settings page between the admin controller and its view.
 * As an MVC view model, it is bound from the posted form by property name, so renaming a property
 * also means changing the matching form field. Nearly every setting is a pair: the value itself
 * and a companion _OverrideForStore flag. This follows the nopCommerce multi-store pattern, in
 * which ActiveStoreScopeConfiguration names the store being edited and each flag marks whether
 * that store keeps its own value. Settings picked from a drop-down also carry an Available... list
 * of SelectListItem, and the selected item's Value binds back into the setting.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

/// <summary>
/// Represents a plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Ctor

    /// <summary>
    /// Starts every choice list empty rather than null, so a view that enumerates an unfilled list
    /// draws an empty drop-down instead of throwing a NullReferenceException. A posted form carries
    /// only each selected value, never the list items, so after binding on a POST these lists stay
    /// empty until they are filled again.
    /// </summary>
    public ConfigurationModel()
    {
        AvailableTransports = new List<SelectListItem>();
        AvailableSslModes = new List<SelectListItem>();
        AvailableImageSources = new List<SelectListItem>();
        AvailableSourceStores = new List<SelectListItem>();
        AvailableSourceLanguages = new List<SelectListItem>();
        AvailableTimeZones = new List<SelectListItem>();
        AvailableSchemaFamilies = new List<SelectListItem>();
        AvailableProductPublishModes = new List<SelectListItem>();
        AvailableSkuSources = new List<SelectListItem>();
        AvailableMatchExistingProductsBy = new List<SelectListItem>();
        AvailableSpecialsModes = new List<SelectListItem>();
        AvailableVariantModes = new List<SelectListItem>();
        AvailableTaxCategories = new List<SelectListItem>();
        AvailablePasswordModes = new List<SelectListItem>();
        AvailableCustomerRoles = new List<SelectListItem>();
        AvailableOrderNumberModes = new List<SelectListItem>();
        AvailableUnknownCurrencyModes = new List<SelectListItem>();
        AvailableTopicTemplates = new List<SelectListItem>();
        AvailableRedirectStatusCodes = new List<SelectListItem>();
        AvailableLogModes = new List<SelectListItem>();
    }

    #endregion

    #region Store scope
    /// <summary>
    /// Id of the store whose settings the page is editing. In the nopCommerce settings pattern, 0
    /// stands for all stores, and the _OverrideForStore flags only carry meaning when this is
    /// non-zero.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    #endregion

    #region Configure - Connection

    /// <summary>
    /// Master switch of the plugin's settings. Like every flagged setting below, it is stored per
    /// store only when its companion flag is set while a store scope is chosen; otherwise the
    /// all-stores value applies.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.Enabled")]
    public bool Enabled { get; set; }
    /// <summary>
    /// Bound from the override checkbox next to Enabled; an unchecked box binds false, so the store
    /// falls back to the shared value.
    /// </summary>
    public bool Enabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.Transport")]
    public int TransportId { get; set; }
    public bool TransportId_OverrideForStore { get; set; }
    /// <summary>
    /// Choice list for TransportId; the constructor starts it empty, and it is not bound back from
    /// a POST.
    /// </summary>
    public IList<SelectListItem> AvailableTransports { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DbHost")]
    public string DbHost { get; set; }
    public bool DbHost_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DbPort")]
    public int DbPort { get; set; }
    public bool DbPort_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DbName")]
    public string DbName { get; set; }
    public bool DbName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DbUser")]
    public string DbUser { get; set; }
    public bool DbUser_OverrideForStore { get; set; }

    /// <summary>
    /// The password data type makes the editor render a masked input. [NoTrim] keeps the value
    /// exactly as typed, so a secret that begins or ends with a space is not cut during binding.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DbPassword")]
    [DataType(DataType.Password)]
    [NoTrim]
    public string DbPassword { get; set; }
    public bool DbPassword_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DbSslMode")]
    public int DbSslModeId { get; set; }
    public bool DbSslModeId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableSslModes { get; set; }

    /// <summary>
    /// Free-text string with no choice list in this model, so any text can be posted.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DbCharset")]
    public string DbCharset { get; set; }
    public bool DbCharset_OverrideForStore { get; set; }

    /// <summary>
    /// This timeout and the command timeout on the next pair are separate ints; the model sets no
    /// range on either, and each defaults to 0 when not bound.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DbConnectionTimeoutSeconds")]
    public int DbConnectionTimeoutSeconds { get; set; }
    public bool DbConnectionTimeoutSeconds_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DbCommandTimeoutSeconds")]
    public int DbCommandTimeoutSeconds { get; set; }
    public bool DbCommandTimeoutSeconds_OverrideForStore { get; set; }

    /// <summary>
    /// Unlike CustomerGroupRolePrefix, this has no [NoTrim], so spaces typed around a prefix are
    /// removed during binding. An empty field binds as an empty or null string rather than failing.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.TablePrefix")]
    public string TablePrefix { get; set; }
    public bool TablePrefix_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.BridgeUrl")]
    public string BridgeUrl { get; set; }
    public bool BridgeUrl_OverrideForStore { get; set; }

    /// <summary>
    /// Masked and untrimmed like DbPassword, so the token is kept character for character.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.BridgeToken")]
    [DataType(DataType.Password)]
    [NoTrim]
    public string BridgeToken { get; set; }
    public bool BridgeToken_OverrideForStore { get; set; }

    /// <summary>
    /// Plain string with no URL validation attribute, so the model accepts any text here.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.StoreUrl")]
    public string StoreUrl { get; set; }
    public bool StoreUrl_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImageSource")]
    public int ImageSourceId { get; set; }
    public bool ImageSourceId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableImageSources { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImagesLocalPath")]
    public string ImagesLocalPath { get; set; }
    public bool ImagesLocalPath_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DownloadsLocalPath")]
    public string DownloadsLocalPath { get; set; }
    public bool DownloadsLocalPath_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SourceStoreId")]
    public int SourceStoreId { get; set; }
    public bool SourceStoreId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableSourceStores { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SourceLanguageCode")]
    public string SourceLanguageCode { get; set; }
    public bool SourceLanguageCode_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableSourceLanguages { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SourceTimeZoneId")]
    public string SourceTimeZoneId { get; set; }
    public bool SourceTimeZoneId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableTimeZones { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SchemaFamilyOverride")]
    public int SchemaFamilyOverrideId { get; set; }
    public bool SchemaFamilyOverrideId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableSchemaFamilies { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.LimitToTargetStore")]
    public bool LimitToTargetStore { get; set; }
    public bool LimitToTargetStore_OverrideForStore { get; set; }

    #endregion

    #region Configure - Catalog

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportCategories")]
    public bool ImportCategories { get; set; }
    public bool ImportCategories_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.MatchExistingCategoriesBySlug")]
    public bool MatchExistingCategoriesBySlug { get; set; }
    public bool MatchExistingCategoriesBySlug_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.CategoriesParentCategoryId")]
    public int CategoriesParentCategoryId { get; set; }
    public bool CategoriesParentCategoryId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.TopCategoriesToMainMenu")]
    public bool TopCategoriesToMainMenu { get; set; }
    public bool TopCategoriesToMainMenu_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportManufacturers")]
    public bool ImportManufacturers { get; set; }
    public bool ImportManufacturers_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportOptions")]
    public bool ImportOptions { get; set; }
    public bool ImportOptions_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.CreatePredefinedAttributeValues")]
    public bool CreatePredefinedAttributeValues { get; set; }
    public bool CreatePredefinedAttributeValues_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.TranslateAttributes")]
    public bool TranslateAttributes { get; set; }
    public bool TranslateAttributes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportAttributes")]
    public bool ImportAttributes { get; set; }
    public bool ImportAttributes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportFilters")]
    public bool ImportFilters { get; set; }
    public bool ImportFilters_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportProducts")]
    public bool ImportProducts { get; set; }
    public bool ImportProducts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ProductPublishMode")]
    public int ProductPublishModeId { get; set; }
    public bool ProductPublishModeId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableProductPublishModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SkuSource")]
    public int SkuSourceId { get; set; }
    public bool SkuSourceId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableSkuSources { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.MatchExistingProductsBy")]
    public int MatchExistingProductsById { get; set; }
    public bool MatchExistingProductsById_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableMatchExistingProductsBy { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportTags")]
    public bool ImportTags { get; set; }
    public bool ImportTags_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.GenerateShortDescription")]
    public bool GenerateShortDescription { get; set; }
    public bool GenerateShortDescription_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportRelatedProducts")]
    public bool ImportRelatedProducts { get; set; }
    public bool ImportRelatedProducts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SpecialsMode")]
    public int SpecialsModeId { get; set; }
    public bool SpecialsModeId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableSpecialsModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportQuantityDiscounts")]
    public bool ImportQuantityDiscounts { get; set; }
    public bool ImportQuantityDiscounts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportDownloads")]
    public bool ImportDownloads { get; set; }
    public bool ImportDownloads_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SkipDownloadsLargerThanMb")]
    public int SkipDownloadsLargerThanMb { get; set; }
    public bool SkipDownloadsLargerThanMb_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SkipRecurringProducts")]
    public bool SkipRecurringProducts { get; set; }
    public bool SkipRecurringProducts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.VariantMode")]
    public int VariantModeId { get; set; }
    public bool VariantModeId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableVariantModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.BackordersForPreorderStatuses")]
    public bool BackordersForPreorderStatuses { get; set; }
    public bool BackordersForPreorderStatuses_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.MaxCombinationsPerProduct")]
    public int MaxCombinationsPerProduct { get; set; }
    public bool MaxCombinationsPerProduct_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.UseImageSquaresForImageOptions")]
    public bool UseImageSquaresForImageOptions { get; set; }
    public bool UseImageSquaresForImageOptions_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.CreateTaxCategories")]
    public bool CreateTaxCategories { get; set; }
    public bool CreateTaxCategories_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DefaultTaxCategoryId")]
    public int DefaultTaxCategoryId { get; set; }
    public bool DefaultTaxCategoryId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableTaxCategories { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SanitizeHtml")]
    public bool SanitizeHtml { get; set; }
    public bool SanitizeHtml_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DownloadImages")]
    public bool DownloadImages { get; set; }
    public bool DownloadImages_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImageDownloadParallelism")]
    public int ImageDownloadParallelism { get; set; }
    public bool ImageDownloadParallelism_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SkipImagesLargerThanMb")]
    public int SkipImagesLargerThanMb { get; set; }
    public bool SkipImagesLargerThanMb_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.RemoveMissingPictures")]
    public bool RemoveMissingPictures { get; set; }
    public bool RemoveMissingPictures_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.OverwriteExisting")]
    public bool OverwriteExisting { get; set; }
    public bool OverwriteExisting_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.UpdateOnlyChanged")]
    public bool UpdateOnlyChanged { get; set; }
    public bool UpdateOnlyChanged_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.OverwriteAdminEditableFields")]
    public bool OverwriteAdminEditableFields { get; set; }
    public bool OverwriteAdminEditableFields_OverrideForStore { get; set; }

    #endregion

    #region Configure - Customers

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportCustomers")]
    public bool ImportCustomers { get; set; }
    public bool ImportCustomers_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.PasswordMode")]
    public int PasswordModeId { get; set; }
    public bool PasswordModeId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailablePasswordModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.FixedPassword")]
    [DataType(DataType.Password)]
    [NoTrim]
    public string FixedPassword { get; set; }
    public bool FixedPassword_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.SendPasswordRecoveryOnlyToCustomersWithOrders")]
    public bool SendPasswordRecoveryOnlyToCustomersWithOrders { get; set; }
    public bool SendPasswordRecoveryOnlyToCustomersWithOrders_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportInactiveCustomers")]
    public bool ImportInactiveCustomers { get; set; }
    public bool ImportInactiveCustomers_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportAddresses")]
    public bool ImportAddresses { get; set; }
    public bool ImportAddresses_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportWishlists")]
    public bool ImportWishlists { get; set; }
    public bool ImportWishlists_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportRewardPoints")]
    public bool ImportRewardPoints { get; set; }
    public bool ImportRewardPoints_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportNewsletterSubscriptions")]
    public bool ImportNewsletterSubscriptions { get; set; }
    public bool ImportNewsletterSubscriptions_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.AllowInvalidEmails")]
    public bool AllowInvalidEmails { get; set; }
    public bool AllowInvalidEmails_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.MapDefaultCustomerGroupToRegistered")]
    public bool MapDefaultCustomerGroupToRegistered { get; set; }
    public bool MapDefaultCustomerGroupToRegistered_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.CustomerGroupRolePrefix")]
    [NoTrim]
    public string CustomerGroupRolePrefix { get; set; }
    public bool CustomerGroupRolePrefix_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.DefaultCustomerRoleSystemName")]
    public string DefaultCustomerRoleSystemName { get; set; }
    public bool DefaultCustomerRoleSystemName_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableCustomerRoles { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ExtraCustomerRoleSystemName")]
    public string ExtraCustomerRoleSystemName { get; set; }
    public bool ExtraCustomerRoleSystemName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.CreateMissingCountries")]
    public bool CreateMissingCountries { get; set; }
    public bool CreateMissingCountries_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.CreateMissingStates")]
    public bool CreateMissingStates { get; set; }
    public bool CreateMissingStates_OverrideForStore { get; set; }

    #endregion

    #region Configure - Orders

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportOrders")]
    public bool ImportOrders { get; set; }
    public bool ImportOrders_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.OrdersFromDateUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? OrdersFromDate { get; set; }
    public bool OrdersFromDate_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.OrdersToDateUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? OrdersToDate { get; set; }
    public bool OrdersToDate_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportMissingOrders")]
    public bool ImportMissingOrders { get; set; }
    public bool ImportMissingOrders_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.OrderNumberMode")]
    public int OrderNumberModeId { get; set; }
    public bool OrderNumberModeId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableOrderNumberModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.OrderNumberPrefix")]
    public string OrderNumberPrefix { get; set; }
    public bool OrderNumberPrefix_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.PaymentMethodFromCode")]
    public bool PaymentMethodFromCode { get; set; }
    public bool PaymentMethodFromCode_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.CreateShipmentsForShippedStatuses")]
    public bool CreateShipmentsForShippedStatuses { get; set; }
    public bool CreateShipmentsForShippedStatuses_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportOrderHistoryAsNotes")]
    public bool ImportOrderHistoryAsNotes { get; set; }
    public bool ImportOrderHistoryAsNotes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportOrderNotes")]
    public bool ImportOrderNotes { get; set; }
    public bool ImportOrderNotes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.PlaceholderProductsForDeletedProducts")]
    public bool PlaceholderProductsForDeletedProducts { get; set; }
    public bool PlaceholderProductsForDeletedProducts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.AdjustStockOnOrderImport")]
    public bool AdjustStockOnOrderImport { get; set; }
    public bool AdjustStockOnOrderImport_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.RecordCouponUsage")]
    public bool RecordCouponUsage { get; set; }
    public bool RecordCouponUsage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.RecordVoucherUsage")]
    public bool RecordVoucherUsage { get; set; }
    public bool RecordVoucherUsage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.UnknownCurrencyMode")]
    public int UnknownCurrencyModeId { get; set; }
    public bool UnknownCurrencyModeId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableUnknownCurrencyModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.CreateOtherCurrencies")]
    public bool CreateOtherCurrencies { get; set; }
    public bool CreateOtherCurrencies_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportCoupons")]
    public bool ImportCoupons { get; set; }
    public bool ImportCoupons_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportVouchers")]
    public bool ImportVouchers { get; set; }
    public bool ImportVouchers_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportReturns")]
    public bool ImportReturns { get; set; }
    public bool ImportReturns_OverrideForStore { get; set; }

    #endregion

    #region Configure - Content

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportReviews")]
    public bool ImportReviews { get; set; }
    public bool ImportReviews_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportUnapprovedReviews")]
    public bool ImportUnapprovedReviews { get; set; }
    public bool ImportUnapprovedReviews_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportInformation")]
    public bool ImportInformation { get; set; }
    public bool ImportInformation_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.TopicTemplateId")]
    public int TopicTemplateId { get; set; }
    public bool TopicTemplateId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableTopicTemplates { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.ImportSeoUrls")]
    public bool ImportSeoUrls { get; set; }
    public bool ImportSeoUrls_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.LocalizedSlugs")]
    public bool LocalizedSlugs { get; set; }
    public bool LocalizedSlugs_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.MaterializeRedirectRows")]
    public bool MaterializeRedirectRows { get; set; }
    public bool MaterializeRedirectRows_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.RedirectsEnabled")]
    public bool RedirectsEnabled { get; set; }
    public bool RedirectsEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.RedirectStatusCode")]
    public int RedirectStatusCode { get; set; }
    public bool RedirectStatusCode_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableRedirectStatusCodes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.RedirectPreserveQueryString")]
    public bool RedirectPreserveQueryString { get; set; }
    public bool RedirectPreserveQueryString_OverrideForStore { get; set; }

    #endregion

    #region Configure - Job

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.PageSize")]
    public int PageSize { get; set; }
    public bool PageSize_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.FailOnErrorThresholdPercent")]
    public int FailOnErrorThresholdPercent { get; set; }
    public bool FailOnErrorThresholdPercent_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.LogMode")]
    public int LogModeId { get; set; }
    public bool LogModeId_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableLogModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.StaleAfterMinutes")]
    public int StaleAfterMinutes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.AutoResumeAfterRestart")]
    public bool AutoResumeAfterRestart { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.StagingRetentionDays")]
    public int StagingRetentionDays { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.PasswordRecoveryBatchSize")]
    public int PasswordRecoveryBatchSize { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.LegacyPasswordRetentionDays")]
    public int LegacyPasswordRetentionDays { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Fields.LogRetentionDays")]
    public int LogRetentionDays { get; set; }

    #endregion

    #region Common

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    /// <summary>
    /// Not tied to a resource key or an override flag; its value comes from whatever fills the
    /// model, not from a form field with a display name.
    /// </summary>
    public bool IsConfigured { get; set; }
    /// <summary>
    /// Not assigned by the constructor, so it is null until set; a view reading its members needs
    /// it filled first.
    /// </summary>
    public ConnectionInfoModel Connection { get; set; }

    /// <summary>
    /// The Hide...Block flags default to false, so every block shows unless one is set explicitly;
    /// they have no store override.
    /// </summary>
    public bool HideConnectionBlock { get; set; }
    public bool HideCatalogBlock { get; set; }
    public bool HideCustomersBlock { get; set; }
    public bool HideOrdersBlock { get; set; }
    public bool HideContentBlock { get; set; }
    public bool HideJobBlock { get; set; }
    /// <summary>
    /// Like the other Hide flags, false by default, which leaves the debug block visible unless it
    /// is set.
    /// </summary>
    public bool HideDebugBlock { get; set; }

    #endregion

}

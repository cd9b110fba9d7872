// Stand-in for nopCommerce's Nop.Core.Domain.Catalog types used by the plug-in.
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
namespace Nop.Core.Domain.Catalog;

/// <summary>
/// The ids here differ from nopCommerce, which numbers DropdownList 1, RadioList 2, Checkboxes 3
/// and TextBox 4. A stored AttributeControlTypeId taken from a real nopCommerce database therefore
/// maps to other members in this stub.
/// </summary>
public enum AttributeControlType
{
    Checkboxes = 10,
    Datepicker = 20,
    DropdownList = 30,
    FileUpload = 40,
    ImageSquares = 50,
    MultilineTextbox = 60,
    RadioList = 70,
    ReadonlyCheckboxes = 80,
    TextBox = 90,
    ColorSquares = 100
}

public enum AttributeValueType
{
    Simple = 10
}

/// <summary>
/// nopCommerce numbers NoBackorders 0 and AllowQtyBelow0 1, and it also has a mode that notifies
/// the customer. This stub has only two modes, with ids 10 and 20.
/// </summary>
public enum BackorderMode
{
    AllowQtyBelow0 = 10,
    NoBackorders = 20
}

/// <summary>
/// In this stub the page sizes and size options start from property initializers. nopCommerce's
/// settings class has no initializers; its values come from stored settings rows.
/// </summary>
public class CatalogSettings : ISettings
{
    public int DefaultCategoryPageSize { get; set; } = 6;
    public int DefaultManufacturerPageSize { get; set; } = 6;
    public int ProductUrlStructureTypeId { get; set; }
    public string DefaultCategoryPageSizeOptions { get; set; } = "6, 3, 9";
    public string DefaultManufacturerPageSizeOptions { get; set; } = "6, 3, 9";
}

public class Category : BaseEntity, ILocalizedEntity, ISlugSupported, IStoreMappingSupported
{
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
    public bool AllowCustomersToSelectPageSize { get; set; }
    public bool Deleted { get; set; }
    public bool LimitedToStores { get; set; }
    public bool PriceRangeFiltering { get; set; }
    public bool Published { get; set; }
    public bool ShowOnHomepage { get; set; }
    public int CategoryTemplateId { get; set; }
    public int DisplayOrder { get; set; }
    public int PageSize { get; set; }
    public int ParentCategoryId { get; set; }
    public int PictureId { get; set; }
    public string Description { get; set; }
    public string MetaDescription { get; set; }
    public string MetaKeywords { get; set; }
    public string MetaTitle { get; set; }
    public string Name { get; set; }
    public string PageSizeOptions { get; set; }
}

public class CategoryTemplate : BaseEntity
{
    public string Name { get; set; }
    public string ViewPath { get; set; }
    public int DisplayOrder { get; set; }
}

public enum DownloadActivationType
{
    WhenOrderIsPaid = 10
}

public enum LowStockActivity
{
    Nothing = 10
}

/// <summary>
/// nopCommerce uses the ids 0, 1 and 2 for these three members, not 10, 20 and 30.
/// </summary>
public enum ManageInventoryMethod
{
    DontManageStock = 10,
    ManageStock = 20,
    ManageStockByAttributes = 30
}

public class Manufacturer : BaseEntity, ISlugSupported, IStoreMappingSupported
{
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
    public bool AllowCustomersToSelectPageSize { get; set; }
    public bool Deleted { get; set; }
    public bool LimitedToStores { get; set; }
    public bool PriceRangeFiltering { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
    public int ManufacturerTemplateId { get; set; }
    public int PageSize { get; set; }
    public int PictureId { get; set; }
    public string MetaTitle { get; set; }
    public string Name { get; set; }
    public string PageSizeOptions { get; set; }
}

public class ManufacturerTemplate : BaseEntity
{
    public string Name { get; set; }
    public string ViewPath { get; set; }
    public int DisplayOrder { get; set; }
}

public class PredefinedProductAttributeValue : BaseEntity, ILocalizedEntity
{
    public bool IsPreSelected { get; set; }
    public bool PriceAdjustmentUsePercentage { get; set; }
    public decimal Cost { get; set; }
    public decimal PriceAdjustment { get; set; }
    public decimal WeightAdjustment { get; set; }
    public int DisplayOrder { get; set; }
    public int ProductAttributeId { get; set; }
    public string Name { get; set; }
}

public class Product : BaseEntity, ILocalizedEntity, ISlugSupported, IStoreMappingSupported
{
    public int BackorderModeId { get; set; }
    public BackorderMode BackorderMode { get => (BackorderMode)BackorderModeId; set => BackorderModeId = (int)value; }
    public int DownloadActivationTypeId { get; set; }
    public DownloadActivationType DownloadActivationType { get => (DownloadActivationType)DownloadActivationTypeId; set => DownloadActivationTypeId = (int)value; }
    public int LowStockActivityId { get; set; }
    public LowStockActivity LowStockActivity { get => (LowStockActivity)LowStockActivityId; set => LowStockActivityId = (int)value; }
    public int ManageInventoryMethodId { get; set; }
    public ManageInventoryMethod ManageInventoryMethod { get => (ManageInventoryMethod)ManageInventoryMethodId; set => ManageInventoryMethodId = (int)value; }
    public int ProductTypeId { get; set; }
    public ProductType ProductType { get => (ProductType)ProductTypeId; set => ProductTypeId = (int)value; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
    public DateTime? AvailableStartDateTimeUtc { get; set; }
    public bool AllowAddingOnlyExistingAttributeCombinations { get; set; }
    public bool AllowBackInStockSubscriptions { get; set; }
    public bool AllowCustomerReviews { get; set; }
    public bool Deleted { get; set; }
    public bool DisplayStockAvailability { get; set; }
    public bool DisplayStockQuantity { get; set; }
    public bool HasSampleDownload { get; set; }
    public bool HasUserAgreement { get; set; }
    public bool IsDownload { get; set; }
    public bool IsShipEnabled { get; set; }
    public bool IsTaxExempt { get; set; }
    public bool LimitedToStores { get; set; }
    public bool MarkAsNew { get; set; }
    public bool Published { get; set; }
    public bool SubjectToAcl { get; set; }
    public bool UnlimitedDownloads { get; set; }
    public bool UseMultipleWarehouses { get; set; }
    public bool VisibleIndividually { get; set; }
    public decimal Height { get; set; }
    public decimal Length { get; set; }
    public decimal OldPrice { get; set; }
    public decimal Price { get; set; }
    public decimal Weight { get; set; }
    public decimal Width { get; set; }
    public int DisplayOrder { get; set; }
    public int DownloadId { get; set; }
    public int MaxNumberOfDownloads { get; set; }
    public int MinStockQuantity { get; set; }
    public int NotifyAdminForQuantityBelow { get; set; }
    public int OrderMaximumQuantity { get; set; }
    public int OrderMinimumQuantity { get; set; }
    public int ProductTemplateId { get; set; }
    public int SampleDownloadId { get; set; }
    public int StockQuantity { get; set; }
    public int TaxCategoryId { get; set; }
    public int WarehouseId { get; set; }
    public string AdminComment { get; set; }
    public string FullDescription { get; set; }
    public string Gtin { get; set; }
    public string ManufacturerPartNumber { get; set; }
    public string MetaDescription { get; set; }
    public string MetaKeywords { get; set; }
    public string MetaTitle { get; set; }
    public string Name { get; set; }
    public string ShortDescription { get; set; }
    public string Sku { get; set; }
    public decimal ProductCost { get; set; }
    public int ApprovedRatingSum { get; set; }
    public int NotApprovedRatingSum { get; set; }
    public int ApprovedTotalReviews { get; set; }
    public int NotApprovedTotalReviews { get; set; }
}

public class ProductAttribute : BaseEntity, ILocalizedEntity
{
    public string Description { get; set; }
    public string Name { get; set; }
}

public class ProductAttributeCombination : BaseEntity
{
    public bool AllowOutOfStockOrders { get; set; }
    public decimal? OverriddenPrice { get; set; }
    public int MinStockQuantity { get; set; }
    public int NotifyAdminForQuantityBelow { get; set; }
    public int ProductId { get; set; }
    public int StockQuantity { get; set; }
    public string AttributesXml { get; set; }
    public string Gtin { get; set; }
    public string ManufacturerPartNumber { get; set; }
    public string Sku { get; set; }
}

public class ProductAttributeMapping : BaseEntity, ILocalizedEntity
{
    public int AttributeControlTypeId { get; set; }
    public AttributeControlType AttributeControlType { get => (AttributeControlType)AttributeControlTypeId; set => AttributeControlTypeId = (int)value; }
    public bool IsRequired { get; set; }
    public int ProductAttributeId { get; set; }
    public int ProductId { get; set; }
    public int DisplayOrder { get; set; }
    public string TextPrompt { get; set; }
    public string DefaultValue { get; set; }
    public string ValidationFileAllowedExtensions { get; set; }

    /// <summary>
    /// In this stub ShouldHaveValues and IsNonCombinable are instance methods. nopCommerce provides
    /// them as extension methods on ProductAttributeMapping in its services layer.
    /// </summary>
    public bool ShouldHaveValues() => AttributeControlType is AttributeControlType.DropdownList or AttributeControlType.RadioList
        or AttributeControlType.Checkboxes or AttributeControlType.ReadonlyCheckboxes or AttributeControlType.ColorSquares
        or AttributeControlType.ImageSquares;

    public bool IsNonCombinable() => !ShouldHaveValues();
}

public class ProductAttributeValue : BaseEntity, ILocalizedEntity
{
    public int AttributeValueTypeId { get; set; }
    public AttributeValueType AttributeValueType { get => (AttributeValueType)AttributeValueTypeId; set => AttributeValueTypeId = (int)value; }
    public bool CustomerEntersQty { get; set; }
    public bool IsPreSelected { get; set; }
    public int ImageSquaresPictureId { get; set; }
    public int ProductAttributeMappingId { get; set; }
    public string Name { get; set; }
    public int DisplayOrder { get; set; }
    public decimal PriceAdjustment { get; set; }
    public bool PriceAdjustmentUsePercentage { get; set; }
    public decimal WeightAdjustment { get; set; }
    public decimal Cost { get; set; }
    public int Quantity { get; set; }
}

public class ProductCategory : BaseEntity
{
    public bool IsFeaturedProduct { get; set; }
    public int CategoryId { get; set; }
    public int DisplayOrder { get; set; }
    public int ProductId { get; set; }
}

public class ProductManufacturer : BaseEntity
{
    public bool IsFeaturedProduct { get; set; }
    public int DisplayOrder { get; set; }
    public int ManufacturerId { get; set; }
    public int ProductId { get; set; }
}

public class ProductPicture : BaseEntity
{
    public int DisplayOrder { get; set; }
    public int PictureId { get; set; }
    public int ProductId { get; set; }
}

public class ProductReview : BaseEntity
{
    public DateTime CreatedOnUtc { get; set; }
    public bool CustomerNotifiedOfReply { get; set; }
    public bool IsApproved { get; set; }
    public int CustomerId { get; set; }
    public int HelpfulNoTotal { get; set; }
    public int HelpfulYesTotal { get; set; }
    public int ProductId { get; set; }
    public int Rating { get; set; }
    public int StoreId { get; set; }
    public string ReplyText { get; set; }
    public string ReviewText { get; set; }
    public string Title { get; set; }
}

public class ProductSpecificationAttribute : BaseEntity, ILocalizedEntity
{
    public int AttributeTypeId { get; set; }
    public SpecificationAttributeType AttributeType { get => (SpecificationAttributeType)AttributeTypeId; set => AttributeTypeId = (int)value; }
    public bool AllowFiltering { get; set; }
    public bool ShowOnProductPage { get; set; }
    public int DisplayOrder { get; set; }
    public int ProductId { get; set; }
    public int SpecificationAttributeOptionId { get; set; }
    public string CustomValue { get; set; }
}

public class ProductTag : BaseEntity
{
    public string Name { get; set; }
}

public class ProductTemplate : BaseEntity
{
    public string Name { get; set; }
    public string ViewPath { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// nopCommerce numbers SimpleProduct 5 and also has GroupedProduct 10. So id 10 means a grouped
/// product there but a simple product in this stub.
/// </summary>
public enum ProductType
{
    SimpleProduct = 10
}

public class RelatedProduct : BaseEntity
{
    public int DisplayOrder { get; set; }
    public int ProductId1 { get; set; }
    public int ProductId2 { get; set; }
}

public class SpecificationAttribute : BaseEntity, ILocalizedEntity
{
    public int DisplayOrder { get; set; }
    public int? SpecificationAttributeGroupId { get; set; }
    public string Name { get; set; }
}

public class SpecificationAttributeGroup : BaseEntity, ILocalizedEntity
{
    public int DisplayOrder { get; set; }
    public string Name { get; set; }
}

public class SpecificationAttributeOption : BaseEntity, ILocalizedEntity
{
    public int DisplayOrder { get; set; }
    public int SpecificationAttributeId { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// nopCommerce uses Option 0 and CustomText 10, and it adds HTML-text and hyperlink types. Here
/// Option is 20, and there are no other types.
/// </summary>
public enum SpecificationAttributeType
{
    CustomText = 10,
    Option = 20
}

public class TierPrice : BaseEntity
{
    public DateTime? EndDateTimeUtc { get; set; }
    public DateTime? StartDateTimeUtc { get; set; }
    public decimal Price { get; set; }
    public int ProductId { get; set; }
    public int Quantity { get; set; }
    public int StoreId { get; set; }
    public int? CustomerRoleId { get; set; }
}

public class ProductProductTagMapping : BaseEntity
{
    public int ProductId { get; set; }
    public int ProductTagId { get; set; }
}

public class StockQuantityHistory : BaseEntity
{
    public int ProductId { get; set; }
    public int? CombinationId { get; set; }
    public int? WarehouseId { get; set; }
    public int QuantityAdjustment { get; set; }
    public int StockQuantity { get; set; }
    public string Message { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}

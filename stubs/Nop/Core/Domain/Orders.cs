// Stand-in for nopCommerce's Nop.Core.Domain.Orders types used by the plug-in.
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using System.Xml.Linq;
namespace Nop.Core.Domain.Orders;

public class CustomValue
{
    public CustomValue(string name, string value, CustomValueDisplayLocation displayLocation, bool displayToCustomer = false, string displayName = null)
    {
        Name = name;
        Value = value;
        DisplayLocation = displayLocation;
        DisplayToCustomer = displayToCustomer;
        DisplayName = displayName;
    }

    public string Name { get; set; }
    public string Value { get; set; }
    public CustomValueDisplayLocation DisplayLocation { get; set; }
    public bool DisplayToCustomer { get; set; }
    public string DisplayName { get; set; }
}

public enum CustomValueDisplayLocation
{
    ShippingMethod = 0,
    PaymentMethod = 1,
    Payment = 2
}

public class CustomValues : List<CustomValue>
{
    public string SerializeToXml() => new XElement("CustomValues", this.Select(v => new XElement("CustomValue",
        new XAttribute("Name", v.Name ?? ""), new XAttribute("DisplayLocation", (int)v.DisplayLocation),
        new XAttribute("DisplayToCustomer", v.DisplayToCustomer), new XAttribute("DisplayName", v.DisplayName ?? ""),
        new XElement("Value", v.Value ?? "")))).ToString(SaveOptions.DisableFormatting);
}

public class GiftCard : BaseEntity
{
    public int GiftCardTypeId { get; set; }
    public GiftCardType GiftCardType { get => (GiftCardType)GiftCardTypeId; set => GiftCardTypeId = (int)value; }
    public DateTime CreatedOnUtc { get; set; }
    public bool IsGiftCardActivated { get; set; }
    public bool IsRecipientNotified { get; set; }
    public decimal Amount { get; set; }
    public int? PurchasedWithOrderItemId { get; set; }
    public string GiftCardCouponCode { get; set; }
    public string Message { get; set; }
    public string RecipientEmail { get; set; }
    public string RecipientName { get; set; }
    public string SenderEmail { get; set; }
    public string SenderName { get; set; }
}

/// <summary>
/// nopCommerce numbers Virtual 0 and Physical 1. This stub has no physical type and numbers Virtual
/// 10.
/// </summary>
public enum GiftCardType
{
    Virtual = 10
}

public class GiftCardUsageHistory : BaseEntity
{
    public DateTime CreatedOnUtc { get; set; }
    public decimal UsedValue { get; set; }
    public int GiftCardId { get; set; }
    public int UsedWithOrderId { get; set; }
}

public class Order : BaseEntity
{
    public OrderStatus OrderStatus { get => (OrderStatus)OrderStatusId; set => OrderStatusId = (int)value; }
    public PaymentStatus PaymentStatus { get => (PaymentStatus)PaymentStatusId; set => PaymentStatusId = (int)value; }
    public ShippingStatus ShippingStatus { get => (ShippingStatus)ShippingStatusId; set => ShippingStatusId = (int)value; }
    public int CustomerTaxDisplayTypeId { get; set; }
    public TaxDisplayType CustomerTaxDisplayType { get => (TaxDisplayType)CustomerTaxDisplayTypeId; set => CustomerTaxDisplayTypeId = (int)value; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime? PaidDateUtc { get; set; }
    public Guid OrderGuid { get; set; }
    public bool AllowStoringCreditCardNumber { get; set; }
    public bool Deleted { get; set; }
    public bool PickupInStore { get; set; }
    public decimal CurrencyRate { get; set; }
    public decimal OrderDiscount { get; set; }
    public decimal OrderShippingExclTax { get; set; }
    public decimal OrderShippingInclTax { get; set; }
    public decimal OrderSubTotalDiscountExclTax { get; set; }
    public decimal OrderSubTotalDiscountInclTax { get; set; }
    public decimal OrderSubtotalExclTax { get; set; }
    public decimal OrderSubtotalInclTax { get; set; }
    public decimal OrderTax { get; set; }
    public decimal OrderTotal { get; set; }
    public decimal PaymentMethodAdditionalFeeExclTax { get; set; }
    public decimal PaymentMethodAdditionalFeeInclTax { get; set; }
    public decimal RefundedAmount { get; set; }
    public int AffiliateId { get; set; }
    public int BillingAddressId { get; set; }
    public int CustomerId { get; set; }
    public int CustomerLanguageId { get; set; }
    public int OrderStatusId { get; set; }
    public int PaymentStatusId { get; set; }
    public int ShippingStatusId { get; set; }
    public int StoreId { get; set; }
    public int? PickupAddressId { get; set; }
    public int? RedeemedRewardPointsEntryId { get; set; }
    public int? RewardPointsHistoryEntryId { get; set; }
    public int? ShippingAddressId { get; set; }
    public string CardCvv2 { get; set; }
    public string CardNumber { get; set; }
    public string CheckoutAttributeDescription { get; set; }
    public string CheckoutAttributesXml { get; set; }
    public string CustomOrderNumber { get; set; }
    public string CustomValuesXml { get; set; }
    public string CustomerCurrencyCode { get; set; }
    public string CustomerIp { get; set; }
    public string PaymentMethodSystemName { get; set; }
    public string ShippingMethod { get; set; }
    public string ShippingRateComputationMethodSystemName { get; set; }
    public string SubscriptionTransactionId { get; set; }
    public string TaxRates { get; set; }
    public string VatNumber { get; set; }
}

public class OrderItem : BaseEntity
{
    public DateTime? RentalEndDateUtc { get; set; }
    public DateTime? RentalStartDateUtc { get; set; }
    public Guid OrderItemGuid { get; set; }
    public bool IsDownloadActivated { get; set; }
    public decimal DiscountAmountExclTax { get; set; }
    public decimal DiscountAmountInclTax { get; set; }
    public decimal OriginalProductCost { get; set; }
    public decimal PriceExclTax { get; set; }
    public decimal PriceInclTax { get; set; }
    public decimal UnitPriceExclTax { get; set; }
    public decimal UnitPriceInclTax { get; set; }
    public decimal? ItemWeight { get; set; }
    public int DownloadCount { get; set; }
    public int ProductId { get; set; }
    public int Quantity { get; set; }
    public int? LicenseDownloadId { get; set; }
    public string AttributeDescription { get; set; }
    public string AttributesXml { get; set; }
    public int OrderId { get; set; }
}

public class OrderNote : BaseEntity
{
    public DateTime CreatedOnUtc { get; set; }
    public bool DisplayToCustomer { get; set; }
    public int OrderId { get; set; }
    public string Note { get; set; }
}

public enum OrderStatus
{
    Pending = 10,
    Processing = 20,
    Complete = 30,
    Cancelled = 40
}

public class ReturnRequest : BaseEntity
{
    public int ReturnRequestStatusId { get; set; }
    public ReturnRequestStatus ReturnRequestStatus { get => (ReturnRequestStatus)ReturnRequestStatusId; set => ReturnRequestStatusId = (int)value; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
    public int CustomerId { get; set; }
    public int OrderItemId { get; set; }
    public int Quantity { get; set; }
    public int ReturnedQuantity { get; set; }
    public int StoreId { get; set; }
    public int UploadedFileId { get; set; }
    public string CustomNumber { get; set; }
    public string CustomerComments { get; set; }
    public string ReasonForReturn { get; set; }
    public string RequestedAction { get; set; }
    public string StaffNotes { get; set; }
}

public class ReturnRequestAction : BaseEntity
{
    public int DisplayOrder { get; set; }
    public string Name { get; set; }
}

public class ReturnRequestReason : BaseEntity
{
    public int DisplayOrder { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// nopCommerce numbers these Pending 0, Received 10, ReturnAuthorized 20, ItemsRepaired 30,
/// ItemsRefunded 40, RequestRejected 50 and Cancelled 60. Of the members here, only ItemsRepaired
/// keeps the same id.
/// </summary>
public enum ReturnRequestStatus
{
    Cancelled = 10,
    ItemsRefunded = 20,
    ItemsRepaired = 30,
    Pending = 40,
    Received = 50,
    ReturnAuthorized = 70
}

public class RewardPointsHistory : BaseEntity
{
    public int CustomerId { get; set; }
    public int StoreId { get; set; }
    public int Points { get; set; }
    public int? PointsBalance { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public string Message { get; set; }
}

public class ShoppingCartItem : BaseEntity
{
    public ShoppingCartType ShoppingCartType { get => (ShoppingCartType)ShoppingCartTypeId; set => ShoppingCartTypeId = (int)value; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
    public decimal CustomerEnteredPrice { get; set; }
    public int CustomerId { get; set; }
    public int ProductId { get; set; }
    public int Quantity { get; set; }
    public int ShoppingCartTypeId { get; set; }
    public int StoreId { get; set; }
    public string AttributesXml { get; set; }
}

/// <summary>
/// nopCommerce has ShoppingCart 1 and Wishlist 2. This stub has no shopping-cart member and numbers
/// Wishlist 10.
/// </summary>
public enum ShoppingCartType
{
    Wishlist = 10
}

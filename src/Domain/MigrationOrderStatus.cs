using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

/// <summary>
/// A matching in which an OpenCart order status is mapped
/// to nopCommerce order status/statuses of payments/shipments
/// </summary>
public class MigrationOrderStatus : BaseEntity
{
    /// <summary>store ID; 0 for all stores</summary>
    public int StoreId { get; set; }

    /// <summary>OpenCart order_status_id</summary>
    public int OpenCartStatusId { get; set; }

    /// <summary>the name of the OpenCart status (displayed in the UI)</summary>
    public string OpenCartStatusName { get; set; }

    /// <summary>OrderStatus value (10 Pending, 20 Processing, 30 Complete, 40 Cancelled)</summary>
    public int OrderStatusId { get; set; }

    /// <summary>PaymentStatus value (10 Pending, 20 Authorized, 30 Paid, 35 PartiallyRefunded, 40 Refunded, 50 Voided)</summary>
    public int PaymentStatusId { get; set; }

    /// <summary>ShippingStatus value (10 ShippingNotRequired, 20 NotYetShipped, 25 PartiallyShipped, 30 Shipped, 40 Delivered)</summary>
    public int ShippingStatusId { get; set; }

    /// <summary>should the shipment record be created</summary>
    public bool CreateShipment { get; set; }

    /// <summary>skip flag for this status</summary>
    public bool Skip { get; set; }

    public DateTime UpdatedOnUtc { get; set; }

    public OrderStatus OrderStatus
    {
        get => (OrderStatus)OrderStatusId;
        set => OrderStatusId = (int)value;
    }

    public PaymentStatus PaymentStatus
    {
        get => (PaymentStatus)PaymentStatusId;
        set => PaymentStatusId = (int)value;
    }

    public ShippingStatus ShippingStatus
    {
        get => (ShippingStatus)ShippingStatusId;
        set => ShippingStatusId = (int)value;
    }
}

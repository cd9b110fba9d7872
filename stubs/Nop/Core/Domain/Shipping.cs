// Stand-in for nopCommerce's Nop.Core.Domain.Shipping types used by the plug-in.
namespace Nop.Core.Domain.Shipping;

public class Shipment : BaseEntity
{
    public DateTime CreatedOnUtc { get; set; }
    public DateTime? DeliveryDateUtc { get; set; }
    public DateTime? ReadyForPickupDateUtc { get; set; }
    public DateTime? ShippedDateUtc { get; set; }
    public decimal? TotalWeight { get; set; }
    public int OrderId { get; set; }
    public string AdminComment { get; set; }
    public string TrackingNumber { get; set; }
}

public class ShipmentItem : BaseEntity
{
    public int OrderItemId { get; set; }
    public int Quantity { get; set; }
    public int ShipmentId { get; set; }
    public int WarehouseId { get; set; }
}

/// <summary>
/// nopCommerce also defines PartiallyShipped as 25, which this stub lacks.
/// </summary>
public enum ShippingStatus
{
    ShippingNotRequired = 10,
    NotYetShipped = 20,
    Shipped = 30,
    Delivered = 40
}

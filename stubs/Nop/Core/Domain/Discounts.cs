// Stand-in for nopCommerce's Nop.Core.Domain.Discounts types used by the plug-in.
namespace Nop.Core.Domain.Discounts;

public class Discount : BaseEntity
{
    public int DiscountLimitationId { get; set; }
    public DiscountLimitationType DiscountLimitation { get => (DiscountLimitationType)DiscountLimitationId; set => DiscountLimitationId = (int)value; }
    public int DiscountTypeId { get; set; }
    public DiscountType DiscountType { get => (DiscountType)DiscountTypeId; set => DiscountTypeId = (int)value; }
    public DateTime? EndDateUtc { get; set; }
    public DateTime? StartDateUtc { get; set; }
    public bool AppliedToSubCategories { get; set; }
    public bool IsActive { get; set; }
    public bool IsCumulative { get; set; }
    public bool RequiresCouponCode { get; set; }
    public bool UsePercentage { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal DiscountPercentage { get; set; }
    public decimal? MaximumDiscountAmount { get; set; }
    public int LimitationTimes { get; set; }
    public int? MaximumDiscountedQuantity { get; set; }
    public int? VendorId { get; set; }
    public string AdminComment { get; set; }
    public string CouponCode { get; set; }
    public string Name { get; set; }
}

public class DiscountCategoryMapping : BaseEntity
{
    public int DiscountId { get; set; }
    public int EntityId { get; set; }
}

public enum DiscountLimitationType
{
    NTimesOnly = 10,
    NTimesPerCustomer = 20,
    Unlimited = 30
}

public class DiscountProductMapping : BaseEntity
{
    public int DiscountId { get; set; }
    public int EntityId { get; set; }
}

/// <summary>
/// nopCommerce also has order-total and manufacturer discount types and numbers AssignedToSkus 2
/// and AssignedToCategories 5, so the ids here do not match its stored values.
/// </summary>
public enum DiscountType
{
    AssignedToCategories = 10,
    AssignedToOrderSubTotal = 20,
    AssignedToShipping = 30,
    AssignedToSkus = 40
}

public class DiscountUsageHistory : BaseEntity
{
    public DateTime CreatedOnUtc { get; set; }
    public int DiscountId { get; set; }
    public int OrderId { get; set; }
}

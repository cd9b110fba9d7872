using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

/// <summary>Represents one editable row in the order status mapping grid.</summary>
public record OrderStatusRowModel : BaseNopEntityModel
{
    /// <summary>Gets or sets the OpenCart order status id.</summary>
    public int OpenCartStatusId { get; set; }

    /// <summary>Gets or sets the OpenCart order status name.</summary>
    public string OpenCartStatusName { get; set; }

    /// <summary>Gets or sets the selected nopCommerce order status id.</summary>
    public int OrderStatusId { get; set; }

    /// <summary>Gets or sets the selected nopCommerce payment status id.</summary>
    public int PaymentStatusId { get; set; }

    /// <summary>Gets or sets the selected nopCommerce shipping status id.</summary>
    public int ShippingStatusId { get; set; }

    /// <summary>Gets or sets whether a shipment should be created for matching orders.</summary>
    public bool CreateShipment { get; set; }

    /// <summary>Gets or sets whether this OpenCart status should be skipped during migration.</summary>
    public bool Skip { get; set; }
}

/*
 * Holds what the order, payment and shipping status mapping page needs: the store context, the
 * flags that decide whether to show a store-choice or not-connected notice instead of the mapping,
 * the mapping rows, and the option lists that fill each row's three dropdowns. The constructor
 * sets every list to empty.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

/// <summary>
/// The OrderStatus list / mapping page model. It carries the mapping rows and
/// the three dropdown option lists (<see cref="AvailableOrderStatuses"/>,
/// <see cref="AvailablePaymentStatuses"/>, <see cref="AvailableShippingStatuses"/>).
/// </summary>
public record OrderStatusListModel : BaseNopModel
{
    /// <summary>
    /// All four lists start empty, so a model with no rows or options can still be enumerated
    /// without a null check.
    /// </summary>
    public OrderStatusListModel()
    {
        Rows = [];
        AvailableOrderStatuses = [];
        AvailablePaymentStatuses = [];
        AvailableShippingStatuses = [];
    }

    public int ActiveStoreScopeConfiguration { get; set; }

    public int TargetStoreId { get; set; }

    public string TargetStoreName { get; set; }

    /// <summary>
    /// <c>true</c> when the page should prompt the admin to pick a specific store.
    /// </summary>
    public bool ChooseStoreWarning { get; set; }

    /// <summary>
    /// <c>true</c> when the active store is not an OpenCart connection.
    /// </summary>
    public bool NotConnected { get; set; }

    /// <summary>
    /// Each row is matched against the three option lists below when it is shown.
    /// </summary>
    public IList<OrderStatusRowModel> Rows { get; set; }

    public IList<SelectListItem> AvailableOrderStatuses { get; set; }

    public IList<SelectListItem> AvailablePaymentStatuses { get; set; }

    public IList<SelectListItem> AvailableShippingStatuses { get; set; }
}

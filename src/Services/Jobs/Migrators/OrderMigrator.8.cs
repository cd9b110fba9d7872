/*
 * Declares, inside the order migrator, a nested immutable record that carries one order's computed
 * money amounts as a single value between the migrator's steps.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using LinqToDB;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Services.Directory;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class OrderMigrator : EntityMigratorBase
{
    /// <summary>
    /// Positional record with init-only properties; TaxRates pairs each rate with its amount.
    /// Record equality compares that list by reference, not by its contents.
    /// </summary>
    protected record OrderTotals(
        decimal SubTotal,
        decimal ItemTax,
        decimal Shipping,
        decimal ShippingTax,
        decimal Tax,
        IList<(decimal Rate, decimal Amount)> TaxRates,
        decimal CouponDiscount,
        decimal OrderDiscount,
        decimal Fees,
        decimal Total);
}

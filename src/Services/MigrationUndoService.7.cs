using System.Linq.Expressions;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Seo;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Reverts (undo) migrated data.
/// </summary>
public partial class MigrationUndoService
{
    #region Manufacturers

    public async Task<UndoAction> UndoManufacturerAsync(MigrationMap map, bool hardDelete)
    {
        var manufacturer = map.CreatedByPlugin ? await _manufacturerService.GetManufacturerByIdAsync(map.NopEntityId) : null;
        if (manufacturer is null)
            return UndoAction.Unlinked;

        if (await IsUsedByOtherStoreAsync(map))
            return UndoAction.Unlinked;

        if (!manufacturer.Deleted)
            await _manufacturerService.DeleteManufacturerAsync(manufacturer);

        await DeleteTracesAsync(nameof(Manufacturer), manufacturer.Id, hardDelete);

        if (hardDelete)
            await _manufacturerRepository.DeleteAsync(m => m.Id == manufacturer.Id);

        return UndoAction.Deleted;
    }

    #endregion

    #region Orders

    public async Task<UndoAction> UndoOrderAsync(MigrationMap map, bool hardDelete)
    {
        var order = map.CreatedByPlugin ? await _orderService.GetOrderByIdAsync(map.NopEntityId) : null;
        if (order is null)
            return UndoAction.Unlinked;

        if (!order.Deleted && order.OrderStatus != OrderStatus.Cancelled && ReadExtraFlag(map, "stockAdjusted"))
            await RestoreStockAsync(order);

        if (!order.Deleted)
            await _orderService.DeleteOrderAsync(order);

        if (hardDelete)
        {
            var addressIds = new[] { order.BillingAddressId, order.ShippingAddressId ?? 0, order.PickupAddressId ?? 0 }
                .Where(id => id > 0)
                .Distinct()
                .ToArray();

            await _genericAttributeRepository.DeleteAsync(ga =>
                ga.KeyGroup == "Order" && ga.EntityId == order.Id);

            var shipments = await _shipmentService.GetShipmentsByOrderIdAsync(order.Id);
            var shipmentIds = shipments.Select(shipment => shipment.Id).ToArray();
            if (shipmentIds.Any())
            {
                await _genericAttributeRepository.DeleteAsync(ga =>
                    ga.KeyGroup == "Shipment" && shipmentIds.Contains(ga.EntityId));
            }

            await _orderRepository.DeleteAsync(o => o.Id == order.Id);

            if (addressIds.Any())
            {
                await _addressRepository.DeleteAsync(a => addressIds.Contains(a.Id));
            }
        }

        return UndoAction.Deleted;
    }

    #endregion
}

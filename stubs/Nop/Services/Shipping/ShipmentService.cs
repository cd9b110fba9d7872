// Stand-in for nopCommerce's IShipmentService (Nop.Services.Shipping): only what the plug-in calls.
using Nop.Core.Domain.Shipping;
using Nop.Data;
namespace Nop.Services.Shipping;

public interface IShipmentService
{
    Task DeleteShipmentAsync(Shipment shipment);
    Task InsertShipmentAsync(Shipment shipment);
    Task<Shipment> GetShipmentByIdAsync(int shipmentId);
    Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId);
    Task InsertShipmentItemAsync(ShipmentItem shipmentItem);
}

public class ShipmentService(IRepository<Shipment> shipmentRepository, IRepository<ShipmentItem> shipmentItemRepository) : IShipmentService
{
    // Its items go with the shipment.
    public async Task DeleteShipmentAsync(Shipment shipment)
    {
        await shipmentItemRepository.DeleteAsync(si => si.ShipmentId == shipment.Id);
        await shipmentRepository.DeleteAsync(shipment);
    }

    public Task InsertShipmentAsync(Shipment shipment) => shipmentRepository.InsertAsync(shipment);

    public Task<Shipment> GetShipmentByIdAsync(int shipmentId) => shipmentRepository.GetByIdAsync(shipmentId);

    /// <summary>
    /// Takes no shipped or delivered filters, unlike nopCommerce's, so every shipment of the order
    /// is returned, in Id order.
    /// </summary>
    public async Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId) =>
        await shipmentRepository.Table.Where(s => s.OrderId == orderId).OrderBy(s => s.Id).ToListAsync();

    public Task InsertShipmentItemAsync(ShipmentItem shipmentItem) => shipmentItemRepository.InsertAsync(shipmentItem);
}

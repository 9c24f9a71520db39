// Stand-in for nopCommerce (Nop.Services.Shipping): shipments and their items, really stored.
using Nop.Core.Domain.Shipping;
using Nop.Data;

namespace Nop.Services.Shipping;

public interface IShipmentService
{
    Task<Shipment> GetShipmentByIdAsync(int shipmentId);
    Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId);
    Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId);
    Task InsertShipmentAsync(Shipment shipment);
    Task UpdateShipmentAsync(Shipment shipment);
    Task InsertShipmentItemAsync(ShipmentItem shipmentItem);
}

public class ShipmentService(IRepository<Shipment> shipmentRepository, IRepository<ShipmentItem> shipmentItemRepository) : IShipmentService
{
    public Task<Shipment> GetShipmentByIdAsync(int shipmentId) => shipmentRepository.GetByIdAsync(shipmentId);

    /// <summary>
    /// nopCommerce also takes optional shipped, ready-for-pickup, delivered and vendor filters
    /// here; this stub lists every shipment of the order, ordered by id.
    /// </summary>
    public Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId) =>
        Task.FromResult<IList<Shipment>>(shipmentRepository.Table.Where(s => s.OrderId == orderId).OrderBy(s => s.Id).ToList());

    public Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId) =>
        Task.FromResult<IList<ShipmentItem>>(shipmentItemRepository.Table.Where(i => i.ShipmentId == shipmentId).OrderBy(i => i.Id).ToList());

    public Task InsertShipmentAsync(Shipment shipment) => shipmentRepository.InsertAsync(shipment);
    public Task UpdateShipmentAsync(Shipment shipment) => shipmentRepository.UpdateAsync(shipment);
    public Task InsertShipmentItemAsync(ShipmentItem shipmentItem) => shipmentItemRepository.InsertAsync(shipmentItem);
}

// Stand-in for nopCommerce's IOrderService and ICustomNumberFormatter (Nop.Services.Orders): only what the plug-in calls.
using System.Globalization;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Data;
namespace Nop.Services.Orders;

public interface IOrderService
{
    Task DeleteOrderAsync(Order order);
    Task InsertOrderAsync(Order order);
    Task UpdateOrderAsync(Order order);
    Task<Order> GetOrderByIdAsync(int orderId);
    Task<Order> GetOrderByCustomOrderNumberAsync(string customOrderNumber);
    Task InsertOrderItemAsync(OrderItem orderItem);
    Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isShipEnabled = null);
    Task InsertOrderNoteAsync(OrderNote orderNote);
    Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId);
}

public interface ICustomNumberFormatter
{
    string GenerateOrderCustomNumber(Order order);
    string GenerateReturnRequestCustomNumber(ReturnRequest returnRequest);
}

public class OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository,
    IRepository<OrderNote> orderNoteRepository, IRepository<Product> productRepository) : IOrderService
{
    public Task DeleteOrderAsync(Order order)
    {
        order.Deleted = true;
        return orderRepository.UpdateAsync(order);
    }

    public Task InsertOrderAsync(Order order) => orderRepository.InsertAsync(order);

    public Task UpdateOrderAsync(Order order) => orderRepository.UpdateAsync(order);

    public Task<Order> GetOrderByIdAsync(int orderId) => orderRepository.GetByIdAsync(orderId);

    public Task<Order> GetOrderByCustomOrderNumberAsync(string customOrderNumber) => string.IsNullOrEmpty(customOrderNumber)
        ? Task.FromResult<Order>(null)
        : orderRepository.Table.Where(o => o.CustomOrderNumber == customOrderNumber).OrderBy(o => o.Id).FirstOrDefaultAsync();

    public Task InsertOrderItemAsync(OrderItem orderItem) => orderItemRepository.InsertAsync(orderItem);

    // Items whose product exists; isShipEnabled filters on the product's flag.
    public async Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isShipEnabled = null) =>
        await (from oi in orderItemRepository.Table
               join p in productRepository.Table on oi.ProductId equals p.Id
               where oi.OrderId == orderId && (!isShipEnabled.HasValue || p.IsShipEnabled == isShipEnabled.Value)
               orderby oi.Id
               select oi).ToListAsync();

    public Task InsertOrderNoteAsync(OrderNote orderNote) => orderNoteRepository.InsertAsync(orderNote);

    public async Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId) =>
        await orderNoteRepository.Table.Where(n => n.OrderId == orderId).OrderBy(n => n.Id).ToListAsync();
}

// The default number masks: the entity's Id.
public class CustomNumberFormatter : ICustomNumberFormatter
{
    /// <summary>
    /// No mask setting is read, so the number is always the Id. That matches nopCommerce only under
    /// its default {ID} mask, and date or other tokens in a custom mask are never applied.
    /// </summary>
    public string GenerateOrderCustomNumber(Order order) => order.Id.ToString(CultureInfo.InvariantCulture);

    public string GenerateReturnRequestCustomNumber(ReturnRequest returnRequest) => returnRequest.Id.ToString(CultureInfo.InvariantCulture);
}

// Stand-in for nopCommerce (Nop.Services.Orders): orders, items, notes, cancellation, order numbers.
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Data;

namespace Nop.Services.Orders;

public interface IOrderService
{
    Task<Order> GetOrderByIdAsync(int orderId);
    Task<IPagedList<Order>> SearchOrdersAsync(int pageIndex = 0, int pageSize = int.MaxValue);
    Task InsertOrderAsync(Order order);
    Task UpdateOrderAsync(Order order);
    Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);
    Task InsertOrderItemAsync(OrderItem orderItem);
    Task InsertOrderNoteAsync(OrderNote orderNote);
    Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId);
}

public class OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository, IRepository<OrderNote> orderNoteRepository) : IOrderService
{
    public Task<Order> GetOrderByIdAsync(int orderId) => orderRepository.GetByIdAsync(orderId);

    public Task<IPagedList<Order>> SearchOrdersAsync(int pageIndex = 0, int pageSize = int.MaxValue) =>
        orderRepository.Table.Where(o => !o.Deleted).OrderByDescending(o => o.CreatedOnUtc).ThenByDescending(o => o.Id).ToPagedListAsync(pageIndex, pageSize);

    public Task InsertOrderAsync(Order order) => orderRepository.InsertAsync(order);
    public Task UpdateOrderAsync(Order order) => orderRepository.UpdateAsync(order);

    public Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) =>
        Task.FromResult<IList<OrderItem>>(orderItemRepository.Table.Where(i => i.OrderId == orderId).OrderBy(i => i.Id).ToList());

    public Task InsertOrderItemAsync(OrderItem orderItem) => orderItemRepository.InsertAsync(orderItem);
    public Task InsertOrderNoteAsync(OrderNote orderNote) => orderNoteRepository.InsertAsync(orderNote);

    public Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId) =>
        Task.FromResult<IList<OrderNote>>(orderNoteRepository.Table.Where(n => n.OrderId == orderId).OrderBy(n => n.CreatedOnUtc).ThenBy(n => n.Id).ToList());
}

public interface IOrderProcessingService
{
    Task CancelOrderAsync(Order order, bool notifyCustomer);
}

/// <summary>Cancelling sets the status, saves and publishes OrderStatusChangedEvent</summary>
public class OrderProcessingService(IOrderService orderService, IEventPublisher eventPublisher) : IOrderProcessingService
{
    /// <summary>
    /// notifyCustomer is ignored, and no note or stock return happens here. An order that is
    /// already cancelled returns silently. nopCommerce throws when the order cannot be cancelled
    /// and otherwise adds a note and returns stock.
    /// </summary>
    public async Task CancelOrderAsync(Order order, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(order);
        if (order.OrderStatus == OrderStatus.Cancelled)
            return;
        var previousStatus = order.OrderStatus;
        order.OrderStatus = OrderStatus.Cancelled;
        await orderService.UpdateOrderAsync(order);
        await eventPublisher.PublishAsync(new OrderStatusChangedEvent(order, previousStatus));
    }
}

public interface ICustomNumberFormatter
{
    string GenerateOrderCustomNumber(Order order);
}

public class CustomNumberFormatter : ICustomNumberFormatter
{
    /// <summary>
    /// This stub always returns the bare order id. nopCommerce fills a configurable order number
    /// mask.
    /// </summary>
    public string GenerateOrderCustomNumber(Order order) => order.Id.ToString();
}

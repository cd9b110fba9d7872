using System.Linq;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Migration Order Status service
/// </summary>
public class MigrationOrderStatusService
{
    #region Fields

    protected readonly IRepository<MigrationOrderStatus> _orderStatusRepository;
    protected readonly Dictionary<int, IList<MigrationOrderStatus>> _cache = new();

    #endregion

    #region Ctor

    public MigrationOrderStatusService(IRepository<MigrationOrderStatus> orderStatusRepository)
    {
        _orderStatusRepository = orderStatusRepository;
    }

    #endregion

    #region Default mappings

    private static MigrationOrderStatus Default(OrderStatus orderStatus, PaymentStatus paymentStatus, ShippingStatus shippingStatus, bool createShipment, bool skip = false) =>
        new()
        {
            OrderStatus = orderStatus,
            PaymentStatus = paymentStatus,
            ShippingStatus = shippingStatus,
            CreateShipment = createShipment,
            Skip = skip
        };

    public static MigrationOrderStatus GetDefault(int statusId, string? name, ICollection<int>? completeStatusIds = null)
    {
        // 0 is the OpenCart "Missing Orders" pseudo-status — orders created but never
        // placed. They are skipped by default.
        if (statusId == 0)
            return Default(OrderStatus.Pending, PaymentStatus.Pending, ShippingStatus.NotYetShipped, false, skip: true);

        var text = (name ?? string.Empty).Trim().ToLowerInvariant();

        bool Has(params string[] words) => words.Any(word => text.Contains(word, StringComparison.Ordinal));

        if (Has("доставлено"))
            return Default(OrderStatus.Complete, PaymentStatus.Paid, ShippingStatus.Delivered, true);
        if (Has("обработано"))
            return Default(OrderStatus.Processing, PaymentStatus.Paid, ShippingStatus.NotYetShipped, false);
        if (Has("отправлен"))
            return Default(OrderStatus.Processing, PaymentStatus.Paid, ShippingStatus.Shipped, true);
        if (Has("возмещение платежа"))
            return Default(OrderStatus.Processing, PaymentStatus.Paid, ShippingStatus.NotYetShipped, false);
        if (Has("отменен с", "отменён с"))
            return Default(OrderStatus.Processing, PaymentStatus.Paid, ShippingStatus.NotYetShipped, false);
        if (Has("отменен", "отменён"))
            return Default(OrderStatus.Cancelled, PaymentStatus.Pending, ShippingStatus.NotYetShipped, false);
        if (Has("сбой", "недействительно"))
            return Default(OrderStatus.Cancelled, PaymentStatus.Voided, ShippingStatus.NotYetShipped, false);
        if (Has("возврат средств", "возврат", "платеж взыскан"))
            return Default(OrderStatus.Cancelled, PaymentStatus.Refunded, ShippingStatus.NotYetShipped, false);
        if (Has("в ожидании", "отменён платеж"))
            return Default(OrderStatus.Pending, PaymentStatus.Pending, ShippingStatus.NotYetShipped, false);

        // Store-configurable "this status means the order was completed" list (OC order_status_id
        // values) for statuses that can't be classified by name: delivered and a shipment created.
        // Falls through to "Pending" otherwise.
        if (System.Linq.Enumerable.Contains(completeStatusIds ?? System.Array.Empty<int>(), statusId))
            return Default(OrderStatus.Complete, PaymentStatus.Paid, ShippingStatus.Delivered, true);

        return Default(OrderStatus.Pending, PaymentStatus.Pending, ShippingStatus.NotYetShipped, false);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets all Migration Order Statuses
    /// </summary>
    /// <param name="storeId">Store id</param>
    /// <returns>Result</returns>
    public virtual async Task<IList<MigrationOrderStatus>> GetAllAsync(int storeId)
    {
        if (_cache.TryGetValue(storeId, out var cached))
            return cached;

        var query = from os in _orderStatusRepository.Table
                    where os.StoreId == storeId
                    orderby os.OpenCartStatusId
                    select os;

        return _cache[storeId] = await query.ToListAsync();
    }

    /// <summary>
    /// Gets a Migration Order Status by id
    /// </summary>
    /// <param name="id">Migration Order Status id</param>
    /// <returns>Result</returns>
    public virtual async Task<MigrationOrderStatus?> GetByIdAsync(int id)
    {
        return await _orderStatusRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Seeds the given OpenCart order statuses for a store, keeping any existing mappings
    /// </summary>
    /// <param name="storeId">Store id</param>
    /// <param name="statuses">OpenCart order statuses (id, name) found in the source database</param>
    /// <param name="completeStatusIds">Store's "mark this OC status as complete" ids (unclassifiable by name); optional</param>
    /// <returns>The number of newly inserted statuses</returns>
    public virtual async Task<int> SeedAsync(int storeId, IEnumerable<(int Id, string Name)> statuses, ICollection<int>? completeStatusIds = null)
    {
        var existing = (await GetAllAsync(storeId)).ToDictionary(item => item.OpenCartStatusId);
        var inserted = 0;

        // Always include the OpenCart "Missing Orders" pseudo-status (0).
        var seedList = statuses.ToList();
        if (!seedList.Any(status => status.Id == 0))
            seedList.Insert(0, (0, "Missing Orders"));

        foreach (var (id, name) in seedList)
        {
            if (existing.TryGetValue(id, out var item))
            {
                if (!string.Equals(item.OpenCartStatusName, name, StringComparison.Ordinal) && !string.IsNullOrEmpty(name))
                {
                    item.OpenCartStatusName = CommonHelper.EnsureMaximumLength(name, 255);
                    item.UpdatedOnUtc = DateTime.UtcNow;
                    await _orderStatusRepository.UpdateAsync(item, false);
                }
            }
            else
            {
                var defaults = GetDefault(id, name, completeStatusIds);
                defaults.StoreId = storeId;
                defaults.OpenCartStatusId = id;
                defaults.OpenCartStatusName = CommonHelper.EnsureMaximumLength(name, 255);
                defaults.UpdatedOnUtc = DateTime.UtcNow;
                await _orderStatusRepository.InsertAsync(defaults, false);
                existing[id] = defaults;
                inserted++;
            }
        }

        _cache.Remove(storeId);
        return inserted;
    }

    /// <summary>
    /// Updates a Migration Order Status
    /// </summary>
    /// <param name="row">Migration Order Status</param>
    public virtual async Task UpdateAsync(MigrationOrderStatus row)
    {
        row.UpdatedOnUtc = DateTime.UtcNow;
        await _orderStatusRepository.UpdateAsync(row, false);
        _cache.Remove(row.StoreId);
    }

    /// <summary>
    /// Resets all Migration Order Statuses of a store to their defaults
    /// </summary>
    /// <param name="storeId">Store id</param>
    /// <param name="completeStatusIds">Store's "mark this OC status as complete" ids (unclassifiable by name); optional</param>
    public virtual async Task ResetAsync(int storeId, ICollection<int>? completeStatusIds = null)
    {
        var items = await GetAllAsync(storeId);
        foreach (var item in items)
        {
            var defaults = GetDefault(item.OpenCartStatusId, item.OpenCartStatusName, completeStatusIds);
            item.OrderStatus = defaults.OrderStatus;
            item.PaymentStatus = defaults.PaymentStatus;
            item.ShippingStatus = defaults.ShippingStatus;
            item.CreateShipment = defaults.CreateShipment;
            item.Skip = defaults.Skip;
            item.UpdatedOnUtc = DateTime.UtcNow;
            await _orderStatusRepository.UpdateAsync(item, false);
        }

        _cache.Remove(storeId);
    }

    /// <summary>
    /// Deletes all Migration Order Statuses of a store
    /// </summary>
    /// <param name="storeId">Store id</param>
    public virtual async Task DeleteAllAsync(int storeId)
    {
        await _orderStatusRepository.DeleteAsync(os => os.StoreId == storeId);
        _cache.Remove(storeId);
    }

    /// <summary>
    /// Gets the mapping for the given OpenCart order status, falling back to the store-independent
    /// mappings and then to the defaults
    /// </summary>
    /// <param name="storeId">Store id</param>
    /// <param name="statusId">OpenCart order status id</param>
    /// <param name="statusName">OpenCart order status name</param>
    /// <param name="completeStatusIds">Store's "mark this OC status as complete" ids (unclassifiable by name); optional</param>
    /// <returns>A tuple of (mapping, whether a stored mapping was found)</returns>
    public virtual async Task<(MigrationOrderStatus Item, bool WasInserted)> MapAsync(int storeId, int statusId, string? statusName = null, ICollection<int>? completeStatusIds = null)
    {
        var all = await GetAllAsync(storeId);
        var item = all.FirstOrDefault(os => os.OpenCartStatusId == statusId);
        if (item is null && storeId != 0)
        {
            var defaultStore = await GetAllAsync(0);
            item = defaultStore.FirstOrDefault(os => os.OpenCartStatusId == statusId);
        }
        if (item is not null)
            return (item, true);

        var defaults = GetDefault(statusId, statusName, completeStatusIds);
        defaults.StoreId = storeId;
        defaults.OpenCartStatusId = statusId;
        defaults.OpenCartStatusName = statusName;

        return (defaults, false);
    }

    #endregion
}

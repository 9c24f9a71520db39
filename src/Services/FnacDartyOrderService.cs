using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// CRUD and search for the plugin-owned FnacDartyOrder and FnacDartyOrderLine tables.
/// </summary>
public class FnacDartyOrderService
{
    #region Fields

    protected readonly IRepository<FnacDartyOrder> _orderRepository;
    protected readonly IRepository<FnacDartyOrderLine> _orderLineRepository;

    #endregion

    #region Ctor

    public FnacDartyOrderService(IRepository<FnacDartyOrder> orderRepository,
        IRepository<FnacDartyOrderLine> orderLineRepository)
    {
        _orderRepository = orderRepository;
        _orderLineRepository = orderLineRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the record of a store order, or null if none.
    /// </summary>
    public virtual async Task<FnacDartyOrder> GetByOrderIdAsync(int orderId)
    {
        return orderId > 0
            ? await _orderRepository.Table.Where(record => record.OrderId == orderId).OrderBy(record => record.Id).FirstOrDefaultAsync()
            : null;
    }

    /// <summary>
    /// Gets records by identifiers.
    /// </summary>
    public virtual async Task<IList<FnacDartyOrder>> GetByIdsAsync(IList<int> ids)
    {
        if (ids is not { Count: > 0 })
            return [];

        var distinctIds = ids.Distinct().ToArray();
        return await _orderRepository.Table
            .Where(record => distinctIds.Contains(record.Id))
            .OrderBy(record => record.Id)
            .ToListAsync();
    }

    /// <summary>
    /// Gets the records of an account by marketplace order identifiers, keyed by marketplace order identifier (case-insensitive).
    /// </summary>
    public virtual async Task<IDictionary<string, FnacDartyOrder>> GetByFnacOrderIdsAsync(int accountId, IList<string> fnacOrderIds)
    {
        var result = new Dictionary<string, FnacDartyOrder>(StringComparer.InvariantCultureIgnoreCase);

        var values = fnacOrderIds?
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(id => id.Trim())
            .Distinct(StringComparer.InvariantCultureIgnoreCase)
            .ToArray() ?? [];

        foreach (var chunk in values.Chunk(500))
        {
            var records = await _orderRepository.Table
                .Where(record => record.AccountId == accountId && chunk.Contains(record.FnacOrderId))
                .ToListAsync();

            foreach (var record in records)
                result.TryAdd(record.FnacOrderId.Trim(), record);
        }

        return result;
    }

    /// <summary>
    /// Gets the open records of an account (accepted, waiting for a mapping, or imported with a marketplace state
    /// that is not final) last updated before the given date, oldest first.
    /// </summary>
    public virtual async Task<IList<FnacDartyOrder>> GetOrdersToReconcileAsync(int accountId, DateTime seenBeforeUtc, int maxCount)
    {
        var finalStates = new[]
        {
            FnacDartyDefaults.OrderStateReceived,
            FnacDartyDefaults.OrderStateCancelled,
            FnacDartyDefaults.OrderStateRefunded,
            FnacDartyDefaults.OrderStateRefused
        };
        var accepted = (int)FnacDartyOrderImportStatus.Accepted;
        var waitingForMapping = (int)FnacDartyOrderImportStatus.WaitingForMapping;
        var imported = (int)FnacDartyOrderImportStatus.Imported;

        return await _orderRepository.Table
            .Where(record => record.AccountId == accountId && record.UpdatedOnUtc < seenBeforeUtc
                && (record.ImportStatusId == accepted || record.ImportStatusId == waitingForMapping
                    || (record.ImportStatusId == imported && !finalStates.Contains(record.FnacState))))
            .OrderBy(record => record.UpdatedOnUtc)
            .ThenBy(record => record.Id)
            .Take(maxCount)
            .ToListAsync();
    }

    /// <summary>
    /// Gets the imported records of an account whose shipment is to be sent: pending, or failed and due for a retry.
    /// </summary>
    public virtual async Task<IList<FnacDartyOrder>> GetOrdersForShipmentAsync(int accountId, DateTime utcNow, int maxCount)
    {
        var imported = (int)FnacDartyOrderImportStatus.Imported;
        var pending = (int)FnacDartyShipmentStatus.Pending;
        var failed = (int)FnacDartyShipmentStatus.Failed;

        return await _orderRepository.Table
            .Where(record => record.AccountId == accountId && record.ImportStatusId == imported && record.OrderId > 0
                && (record.ShipmentStatusId == pending || (record.ShipmentStatusId == failed
                    && (record.NextShipmentAttemptOnUtc == null || record.NextShipmentAttemptOnUtc <= utcNow))))
            .OrderBy(record => record.Id)
            .Take(maxCount)
            .ToListAsync();
    }

    /// <summary>
    /// Gets the records of store orders placed before the given date whose personal data is not removed yet.
    /// </summary>
    public virtual async Task<IList<FnacDartyOrder>> GetOrdersForPiiCleanupAsync(DateTime cutoffUtc, int maxCount)
    {
        return await _orderRepository.Table
            .Where(record => record.OrderId > 0 && record.PiiDeletedOnUtc == null
                && (record.OrderPlacedUtc ?? record.CreatedOnUtc) < cutoffUtc)
            .OrderBy(record => record.Id)
            .Take(maxCount)
            .ToListAsync();
    }

    /// <summary>
    /// Searches the records, newest first, with paging.
    /// </summary>
    public virtual async Task<IPagedList<FnacDartyOrder>> SearchOrdersAsync(int accountId = 0, int importStatusId = 0,
        int shipmentStatusId = 0, string fnacOrderId = null, int orderId = 0, DateTime? placedFromUtc = null,
        DateTime? placedToUtc = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _orderRepository.Table;
        if (accountId > 0)
            query = query.Where(record => record.AccountId == accountId);
        if (importStatusId > 0)
            query = query.Where(record => record.ImportStatusId == importStatusId);
        if (shipmentStatusId > 0)
            query = query.Where(record => record.ShipmentStatusId == shipmentStatusId);
        if (!string.IsNullOrWhiteSpace(fnacOrderId))
        {
            var text = fnacOrderId.Trim();
            query = query.Where(record => record.FnacOrderId != null && record.FnacOrderId.Contains(text));
        }
        if (orderId > 0)
            query = query.Where(record => record.OrderId == orderId);
        if (placedFromUtc.HasValue)
            query = query.Where(record => (record.OrderPlacedUtc ?? record.CreatedOnUtc) >= placedFromUtc.Value);
        if (placedToUtc.HasValue)
            query = query.Where(record => (record.OrderPlacedUtc ?? record.CreatedOnUtc) <= placedToUtc.Value);

        return await query.OrderByDescending(record => record.OrderPlacedUtc ?? record.CreatedOnUtc)
            .ThenByDescending(record => record.Id)
            .ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Inserts a record.
    /// </summary>
    public virtual async Task InsertAsync(FnacDartyOrder record)
    {
        await _orderRepository.InsertAsync(record);
    }

    /// <summary>
    /// Updates a record (and stamps its update date).
    /// </summary>
    public virtual async Task UpdateAsync(FnacDartyOrder record)
    {
        record.UpdatedOnUtc = DateTime.UtcNow;
        await _orderRepository.UpdateAsync(record);
    }

    /// <summary>
    /// Deletes a record and its lines.
    /// </summary>
    public virtual async Task DeleteAsync(FnacDartyOrder record)
    {
        foreach (var line in await GetLinesAsync(record.Id))
            await _orderLineRepository.DeleteAsync(line);

        await _orderRepository.DeleteAsync(record);
    }

    /// <summary>
    /// Gets the lines of a record, ordered by marketplace line identifier.
    /// </summary>
    public virtual async Task<IList<FnacDartyOrderLine>> GetLinesAsync(int fnacDartyOrderId)
    {
        if (fnacDartyOrderId <= 0)
            return [];

        return await _orderLineRepository.Table
            .Where(line => line.FnacDartyOrderId == fnacDartyOrderId)
            .OrderBy(line => line.OrderDetailId)
            .ThenBy(line => line.Id)
            .ToListAsync();
    }

    /// <summary>
    /// Inserts a line (and stamps its update date).
    /// </summary>
    public virtual async Task InsertLineAsync(FnacDartyOrderLine line)
    {
        line.UpdatedOnUtc = DateTime.UtcNow;
        await _orderLineRepository.InsertAsync(line);
    }

    /// <summary>
    /// Updates a line (and stamps its update date).
    /// </summary>
    public virtual async Task UpdateLineAsync(FnacDartyOrderLine line)
    {
        line.UpdatedOnUtc = DateTime.UtcNow;
        await _orderLineRepository.UpdateAsync(line);
    }

    #endregion
}

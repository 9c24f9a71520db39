using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// Writes, searches and purges the plugin-owned FnacDartyLog table.
/// </summary>
public class FnacDartyLogService
{
    #region Constants

    /// <summary>
    /// Maximum length of the reference (SKU, EAN, batch or order id) saved with an entry
    /// </summary>
    private const int MaxSkuLength = 400;

    #endregion

    #region Fields

    protected readonly IRepository<FnacDartyLog> _logRepository;
    protected readonly ISettingService _settingService;

    #endregion

    #region Ctor

    public FnacDartyLogService(IRepository<FnacDartyLog> logRepository,
        ISettingService settingService)
    {
        _logRepository = logRepository;
        _settingService = settingService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Cuts a text to a maximum length (null-safe); by default to the maximum logged body length.
    /// </summary>
    public static string Truncate(string text, int? maxLength = null)
    {
        var length = Math.Max(0, maxLength ?? FnacDartyDefaults.MaxLoggedBodyLength);
        if (string.IsNullOrEmpty(text) || text.Length <= length)
            return text;

        return text[..length];
    }

    /// <summary>
    /// Saves a log entry when its level reaches the configured log mode. Never throws.
    /// </summary>
    /// <param name="account">Account; null for entries of no account</param>
    /// <param name="logType">Log type</param>
    /// <param name="logLevel">Log level</param>
    /// <param name="message">Message</param>
    /// <param name="details">Details (e.g. request and response)</param>
    /// <param name="orderId">Store order identifier</param>
    /// <param name="productId">Product identifier</param>
    /// <param name="ean">EAN, seller reference, batch or marketplace order id</param>
    /// <param name="batchId">Batch identifier</param>
    /// <param name="fnacOrderId">Marketplace order identifier</param>
    public virtual async Task LogAsync(FnacDartyAccount account, FnacDartyLogType logType, FnacDartyLogLevel logLevel,
        string message, string details = null, int orderId = 0, int productId = 0, string ean = null,
        string batchId = null, string fnacOrderId = null)
    {
        try
        {
            var settings = await _settingService.LoadSettingAsync<FnacDartyMarketplaceSettings>();
            if ((int)logLevel < settings.LogModeId)
                return;

            var sku = new[] { ean, fnacOrderId, batchId }.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));

            await _logRepository.InsertAsync(new FnacDartyLog
            {
                AccountId = account?.Id ?? 0,
                StoreId = account?.StoreId ?? 0,
                LogType = logType,
                LogLevel = logLevel,
                OrderId = orderId,
                ProductId = productId,
                Sku = Truncate(sku?.Trim(), MaxSkuLength),
                Message = message,
                Details = Truncate(details),
                CreatedOnUtc = DateTime.UtcNow
            });
        }
        catch
        {
            //logging must never break the operation being logged
        }
    }

    /// <summary>
    /// Deletes the entries created before the given date.
    /// </summary>
    public virtual async Task DeleteOlderThanAsync(DateTime olderThanUtc)
    {
        var logs = await _logRepository.Table.Where(log => log.CreatedOnUtc < olderThanUtc).ToListAsync();
        foreach (var log in logs)
            await _logRepository.DeleteAsync(log);
    }

    /// <summary>
    /// Gets the number of entries of a store order.
    /// </summary>
    public virtual async Task<int> CountByOrderAsync(int orderId)
    {
        if (orderId <= 0)
            return 0;

        return (await _logRepository.Table.Where(log => log.OrderId == orderId).Select(log => log.Id).ToListAsync()).Count;
    }

    /// <summary>
    /// Gets the number of entries of a product.
    /// </summary>
    public virtual async Task<int> CountByProductAsync(int productId)
    {
        if (productId <= 0)
            return 0;

        return (await _logRepository.Table.Where(log => log.ProductId == productId).Select(log => log.Id).ToListAsync()).Count;
    }

    /// <summary>
    /// Searches the entries, newest first, with paging.
    /// </summary>
    public virtual async Task<IPagedList<FnacDartyLog>> SearchLogsAsync(int accountId = 0, int logTypeId = 0, int logLevelId = 0,
        DateTime? createdFromUtc = null, DateTime? createdToUtc = null, int orderId = 0, int productId = 0,
        string searchText = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _logRepository.Table;
        if (accountId > 0)
            query = query.Where(log => log.AccountId == accountId);
        if (logTypeId > 0)
            query = query.Where(log => log.LogTypeId == logTypeId);
        if (logLevelId > 0)
            query = query.Where(log => log.LogLevelId == logLevelId);
        if (createdFromUtc.HasValue)
            query = query.Where(log => log.CreatedOnUtc >= createdFromUtc.Value);
        if (createdToUtc.HasValue)
            query = query.Where(log => log.CreatedOnUtc <= createdToUtc.Value);
        if (orderId > 0)
            query = query.Where(log => log.OrderId == orderId);
        if (productId > 0)
            query = query.Where(log => log.ProductId == productId);

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var text = searchText.Trim();
            query = query.Where(log => (log.Message != null && log.Message.Contains(text))
                || (log.Sku != null && log.Sku.Contains(text)) || (log.Details != null && log.Details.Contains(text)));
        }

        return await query.OrderByDescending(log => log.CreatedOnUtc).ThenByDescending(log => log.Id)
            .ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Gets an entry by identifier, or null if none.
    /// </summary>
    public virtual async Task<FnacDartyLog> GetLogByIdAsync(int id)
    {
        return id > 0 ? await _logRepository.GetByIdAsync(id) : null;
    }

    /// <summary>
    /// Deletes every entry.
    /// </summary>
    public virtual async Task ClearLogsAsync()
    {
        var logs = await _logRepository.Table.ToListAsync();
        foreach (var log in logs)
            await _logRepository.DeleteAsync(log);
    }

    #endregion
}

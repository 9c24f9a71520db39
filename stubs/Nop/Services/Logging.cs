// Stand-in for nopCommerce (Nop.Services.Logging): the store's log, kept in memory.
using Nop.Core.Domain.Logging;
using Nop.Data;

namespace Nop.Services.Logging;

public interface ILogger
{
    Task ErrorAsync(string message, Exception exception = null);
}

public class DefaultLogger(IRepository<NopLogEntry> logRepository) : ILogger
{
    /// <summary>
    /// nopCommerce also records the customer, IP address and page URLs. This stub does not.
    /// </summary>
    protected Task InsertAsync(string level, string message, Exception exception) => logRepository.InsertAsync(new NopLogEntry
    {
        Level = level, ShortMessage = message, FullMessage = exception?.ToString(), CreatedOnUtc = DateTime.UtcNow
    });

    public Task ErrorAsync(string message, Exception exception = null) => InsertAsync("Error", message, exception);
}

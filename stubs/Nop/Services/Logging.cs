// Stand-in for nopCommerce (Nop.Services.Logging): the store's log, kept in memory.
using Nop.Core.Domain.Logging;
using Nop.Data;

namespace Nop.Services.Logging;

public interface ILogger
{
    Task InformationAsync(string message, Exception exception = null);
    Task WarningAsync(string message, Exception exception = null);
    Task ErrorAsync(string message, Exception exception = null);
}

public class DefaultLogger(IRepository<NopLogEntry> logRepository) : ILogger
{
    protected Task InsertAsync(string level, string message, Exception exception) => logRepository.InsertAsync(new NopLogEntry
    {
        Level = level, ShortMessage = message, FullMessage = exception?.ToString(), CreatedOnUtc = DateTime.UtcNow
    });

    public Task InformationAsync(string message, Exception exception = null) => InsertAsync("Information", message, exception);
    public Task WarningAsync(string message, Exception exception = null) => InsertAsync("Warning", message, exception);
    public Task ErrorAsync(string message, Exception exception = null) => InsertAsync("Error", message, exception);
}

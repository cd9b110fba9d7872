// Stand-in for nopCommerce's Nop.Services.Logging: the system log (Log rows) and the customer activity log (left empty).
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Data;

namespace Nop.Services.Logging;

public interface ILogger
{
    Task WarningAsync(string message, Exception exception = null, Customer customer = null);

    Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
}

public interface ICustomerActivityService
{
}

public class DefaultLogger : ILogger
{
    protected readonly IRepository<Log> _logRepository;

    public DefaultLogger(IRepository<Log> logRepository)
    {
        _logRepository = logRepository;
    }

    /// <summary>
    /// Unlike nopCommerce, which fills IpAddress, PageUrl and ReferrerUrl from the current request,
    /// this stub leaves those fields of the Log row unset.
    /// </summary>
    protected virtual async Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer customer = null) =>
        await _logRepository.InsertAsync(new Log
        {
            LogLevel = logLevel,
            ShortMessage = shortMessage,
            FullMessage = fullMessage,
            CustomerId = customer?.Id,
            CreatedOnUtc = DateTime.UtcNow
        });

    public virtual Task WarningAsync(string message, Exception exception = null, Customer customer = null) =>
        InsertLogAsync(LogLevel.Warning, message, exception?.ToString() ?? string.Empty, customer);

    public virtual Task ErrorAsync(string message, Exception exception = null, Customer customer = null) =>
        InsertLogAsync(LogLevel.Error, message, exception?.ToString() ?? string.Empty, customer);
}

public class CustomerActivityService : ICustomerActivityService
{
}

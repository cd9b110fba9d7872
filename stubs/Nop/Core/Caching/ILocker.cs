// Stand-in for nopCommerce's Nop.Core.Caching.ILocker: named single-run locks with heartbeat and cancel (in-process).
namespace Nop.Core.Caching;

public interface ILocker
{
    Task RunWithHeartbeatAsync(string key, TimeSpan expirationTime, TimeSpan heartbeatInterval,
        Func<CancellationToken, Task> action, CancellationTokenSource cancellationTokenSource = default);

    Task CancelTaskAsync(string key, TimeSpan expirationTime);

    Task<bool> IsTaskRunningAsync(string key);
}

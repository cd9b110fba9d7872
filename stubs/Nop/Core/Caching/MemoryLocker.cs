// Stand-in for nopCommerce's in-process locker: one live holder per key, kept alive by a heartbeat.
using System.Collections.Concurrent;

namespace Nop.Core.Caching;

public class MemoryLocker : ILocker
{
    private sealed class Holder
    {
        public CancellationTokenSource Cancellation;
        public DateTime HeartbeatUtc;
        public TimeSpan Expiration;
        public bool IsAlive => HeartbeatUtc + Expiration > DateTime.UtcNow;
    }

    private readonly ConcurrentDictionary<string, Holder> _holders = new();

    private Holder TryTake(string key, TimeSpan expirationTime, CancellationTokenSource linkedTo)
    {
        var holder = new Holder
        {
            Cancellation = linkedTo == null ? new CancellationTokenSource() : CancellationTokenSource.CreateLinkedTokenSource(linkedTo.Token),
            HeartbeatUtc = DateTime.UtcNow,
            Expiration = expirationTime
        };
        var current = _holders.AddOrUpdate(key, holder, (_, existing) => existing.IsAlive ? existing : holder);
        if (current == holder)
            return holder;

        holder.Cancellation.Dispose();
        return null;
    }

    private void Release(string key, Holder holder)
    {
        _holders.TryRemove(new KeyValuePair<string, Holder>(key, holder));
        holder.Cancellation.Dispose();
    }

    public async Task RunWithHeartbeatAsync(string key, TimeSpan expirationTime, TimeSpan heartbeatInterval,
        Func<CancellationToken, Task> action, CancellationTokenSource cancellationTokenSource = default)
    {
        var holder = TryTake(key, expirationTime, cancellationTokenSource);
        if (holder == null)
            return;

        using var stopHeartbeat = new CancellationTokenSource();
        var heartbeat = Task.Run(async () =>
        {
            while (!stopHeartbeat.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(heartbeatInterval, stopHeartbeat.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                holder.HeartbeatUtc = DateTime.UtcNow;
            }
        });

        try
        {
            await action(holder.Cancellation.Token);
        }
        finally
        {
            stopHeartbeat.Cancel();
            await heartbeat;
            Release(key, holder);
        }
    }

    public Task CancelTaskAsync(string key, TimeSpan expirationTime)
    {
        // expirationTime is ignored and the live holder's token is cancelled at once; nopCommerce
        // instead records a cancel request that the running task's heartbeat picks up.
        if (_holders.TryGetValue(key, out var holder))
        {
            try
            {
                holder.Cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // finished meanwhile
            }
        }
        return Task.CompletedTask;
    }

    public Task<bool> IsTaskRunningAsync(string key)
    {
        return Task.FromResult(_holders.TryGetValue(key, out var holder) && holder.IsAlive);
    }
}

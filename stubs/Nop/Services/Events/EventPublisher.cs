// Stand-in for nopCommerce's Nop.Services.Events: event consumers, and the publisher that hands an event to every registered IConsumer<T>.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Events;

namespace Nop.Services.Events;

public interface IConsumer<T>
{
    Task HandleEventAsync(T eventMessage);
}

public class EventPublisher : IEventPublisher
{
    protected readonly IServiceProvider _serviceProvider;

    public EventPublisher(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public virtual async Task PublishAsync<TEvent>(TEvent @event)
    {
        foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
            await consumer.HandleEventAsync(@event);
    }
}

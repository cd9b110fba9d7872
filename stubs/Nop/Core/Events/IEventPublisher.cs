// Stand-in for nopCommerce's Nop.Core.Events.IEventPublisher: hands an event to its consumers.
namespace Nop.Core.Events;

public interface IEventPublisher
{
    Task PublishAsync<TEvent>(TEvent @event);
}

// Stand-in for nopCommerce (Nop.Core.Events): event publisher dispatching to every registered consumer.
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Events;

namespace Nop.Core.Events;

public interface IEventPublisher
{
    Task PublishAsync<TEvent>(TEvent @event);
}

/// <summary>Calls HandleEventAsync of every IConsumer&lt;TEvent&gt; registered in DI</summary>
public class EventPublisher(IServiceProvider serviceProvider) : IEventPublisher
{
    public async Task PublishAsync<TEvent>(TEvent @event)
    {
        foreach (var consumer in serviceProvider.GetServices<IConsumer<TEvent>>())
            await consumer.HandleEventAsync(@event);
    }
}

public class EntityDeletedEvent<T>(T entity) where T : BaseEntity { public T Entity { get; } = entity; }

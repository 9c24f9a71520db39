// Stand-in for nopCommerce (Nop.Services.Events): event consumer contract.
namespace Nop.Services.Events;

public interface IConsumer<T>
{
    Task HandleEventAsync(T eventMessage);
}

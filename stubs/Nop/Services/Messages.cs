// Stand-in for nopCommerce (Nop.Services.Messages): admin notifications, kept until the host shows them.
using System.Collections.Concurrent;

namespace Nop.Services.Messages;

public enum NotifyType { Success, Error, Warning }

public record NotifyData(NotifyType Type, string Message);

public interface INotificationService
{
    void SuccessNotification(string message, bool encode = true);
    void WarningNotification(string message, bool encode = true);
    void ErrorNotification(string message, bool encode = true);
    /// <summary>Returns the pending notifications and forgets them</summary>
    IList<NotifyData> TakeNotifications();
}

public class NotificationService : INotificationService
{
    protected readonly ConcurrentQueue<NotifyData> _pending = new();

    /// <summary>
    /// encode is ignored by all three methods here. nopCommerce HTML-encodes the message when
    /// encode is true.
    /// </summary>
    public void SuccessNotification(string message, bool encode = true) => _pending.Enqueue(new(NotifyType.Success, message));
    public void WarningNotification(string message, bool encode = true) => _pending.Enqueue(new(NotifyType.Warning, message));
    public void ErrorNotification(string message, bool encode = true) => _pending.Enqueue(new(NotifyType.Error, message));

    public IList<NotifyData> TakeNotifications()
    {
        var list = new List<NotifyData>();
        while (_pending.TryDequeue(out var item))
            list.Add(item);
        return list;
    }
}

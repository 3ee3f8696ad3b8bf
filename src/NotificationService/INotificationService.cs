using System;

namespace NotificationService
{
    /// <summary>
    /// Local notifications of the device, by id.
    /// </summary>
    public interface INotificationService
    {
        void Schedule(string id, string title, string body, DateTime fireDate);
        void Cancel(string id);
    }
}

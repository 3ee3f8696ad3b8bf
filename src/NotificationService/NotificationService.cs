using System;

namespace NotificationService
{
    /// <summary>
    /// Local notifications through the native plugin; nothing is scheduled when it is missing.
    /// </summary>
    public class NotificationService : INotificationService
    {
        public void Schedule(string id, string title, string body, DateTime fireDate)
        {
            NPBinding.NotificationService?.ScheduleLocalNotification(id, title, body, fireDate);
        }

        public void Cancel(string id)
        {
            NPBinding.NotificationService?.CancelLocalNotification(id);
        }
    }
}

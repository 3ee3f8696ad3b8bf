/*
 * Keeps one pending local notification for each of two ids. The lives-ready notification is
 * rescheduled each time life production begins or advances, and the daily-reward notification each
 * time a reward is given. Initialize subscribes the handlers and Dispose removes them, so the two
 * calls must be paired. Each schedule first cancels whatever is pending under the same id, so a
 * new time replaces the old one instead of adding a second notification.
 */
using System;
using NotificationService;
using Renbevan.LocalizationTool;
using Services;
using Zenject;

namespace NotificationManager
{
    /// <summary>
    /// Schedules the local notifications for lives produced and for the next daily reward, unless
    /// the player has disabled notifications.
    /// </summary>
    public class NotificationManager : IInitializable, IDisposable
    {
        const string LIVES_READY = "lives ready";
        const string DAILY_REWARD = "daily reward";

        private readonly INotificationService notificationService;
        private readonly LifeProductionService lifeProductionService;
        private readonly DailyRewardService dailyRewardService;
        private readonly IRemoteSettings remoteSettings;
        private readonly IDateTime dateTime;

        public NotificationManager(INotificationService notificationService, LifeProductionService lifeProductionService,
            DailyRewardService dailyRewardService, IRemoteSettings remoteSettings, IDateTime dateTime)
        {
            this.notificationService = notificationService;
            this.lifeProductionService = lifeProductionService;
            this.dailyRewardService = dailyRewardService;
            this.remoteSettings = remoteSettings;
            this.dateTime = dateTime;
        }

        public void Initialize()
        {
            lifeProductionService.OnProductionBegin += ScheduleLivesReady;
            lifeProductionService.OnAdvanceProduction += ScheduleLivesReady;
            dailyRewardService.OnGiveReward += ScheduleDailyReward;
        }

        public void Dispose()
        {
            lifeProductionService.OnProductionBegin -= ScheduleLivesReady;
            lifeProductionService.OnAdvanceProduction -= ScheduleLivesReady;
            dailyRewardService.OnGiveReward -= ScheduleDailyReward;
        }

        /// <summary>
        /// The end time handed on does not count the time advanced, so the remaining time is asked anew.
        /// </summary>
        private void ScheduleLivesReady(DateTime _)
        {
            Schedule(LIVES_READY, dateTime.Now + lifeProductionService.GetRemainingTime());
        }

        private void ScheduleDailyReward()
        {
            // The next reward is due processTimeInMinutes after the one just given, e.g. given at
            // 10:00 with 1440 minutes it fires at 10:00 the next day.
            Schedule(DAILY_REWARD, dateTime.Now.AddMinutes(remoteSettings.dailyRewardSettings.processTimeInMinutes));
        }

        private void Schedule(string id, DateTime fireDate)
        {
            // Cancelling comes before the disabled check, so with notifications off the next
            // reschedule still clears the one left pending.
            notificationService.Cancel(id);
            if (GamePlayerSettings.disableNotification.Value)
                return;

            // The texts are looked up by keys built from the id, e.g. "Notification/lives ready
            // title" and "Notification/lives ready body".
            notificationService.Schedule(id, LocalizationService.GetString($"Notification/{id} title"),
                LocalizationService.GetString($"Notification/{id} body"), fireDate);
        }
    }
}

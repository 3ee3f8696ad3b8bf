/*
 * Decides when a daily coin reward is due and grants it. A reward is due when none has been
 * collected yet, or when the configured number of minutes has passed since the last one. Granting
 * adds coins scaled by a remote multiplier, counts the collection and stamps the time. It then
 * notifies OnGiveReward and the collected signal.
 */
using SdkIntegration;
using UnityEngine;

namespace Services
{
    public class DailyRewardService
    {
        private readonly Inventory inventory;
        private readonly RewardCollectedSignal rewardCollectedSignal;
        private readonly IRemoteSettings remoteSettings;
        private readonly IDateTime dateTime;

        public DailyRewardService(Inventory inventory, RewardCollectedSignal rewardCollectedSignal, IRemoteSettings remoteSettings, IDateTime dateTime)
        {
            this.dateTime = dateTime;
            this.inventory = inventory;
            this.remoteSettings = remoteSettings;
            this.rewardCollectedSignal = rewardCollectedSignal;
        }

        private DailyRewardSettings settings
        {
            get { return remoteSettings.dailyRewardSettings; }
        }

        public event System.Action OnGiveReward;

        public bool HaveReward()
        { 
            var lastSave = inventory.lastDailyReward;
            var currentTime = dateTime.Now;

            // A count of zero or less means nothing has been collected yet, so the first reward is
            // due regardless of lastDailyReward.
            if (inventory.dailyRewardCount <= 0)
                return true;

            // For example, with processTimeInMinutes 1440 and the last reward 23 hours ago, 1380
            // minutes have passed and no reward is due. At exactly 1440 minutes it is due.
            return (currentTime - lastSave).TotalMinutes >= settings.processTimeInMinutes;
        }

        public void TryGiveReward()
        {
            if (HaveReward())
                GiveReward();
        }

        /// <summary>
        /// Does not check HaveReward itself; TryGiveReward is the guarded path.
        /// </summary>
        public void GiveReward()
        {
            // Fractions round up. For example, 100 reward coins with multiplier 1.5 give 150, and
            // 1.01 gives 101.
            inventory.money += Mathf.CeilToInt(settings.rewardCoins * remoteSettings.dailyRewardMultiplier);
            inventory.dailyRewardCount++;
            // The timestamp is taken from dateTime at grant time, so the next interval starts from
            // this moment.
            inventory.lastDailyReward = dateTime.Now;

            if (OnGiveReward != null)
                OnGiveReward();

            rewardCollectedSignal.Fire();
        }
    }
}

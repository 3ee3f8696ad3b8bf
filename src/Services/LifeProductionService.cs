/*
 * Runs a timed production of up to three lives that is kept across sessions through PlayerPrefs.
 * Begin fixes an end time from now plus the default or custom duration. Advance pulls the
 * effective clock forward in 30-minute steps and pays money each time. GetAvailableLifes turns the
 * remaining time into lives earned so far, minus those already collected, and
 * CollectAvailableLifes moves them into the inventory. Begin, Advance and each successful
 * collection call Save, and Initialize must run Load before the other members read the fields.
 */
using System;
using System.Globalization;
using SdkIntegration.Analytics;
using Zenject;

namespace Services
{
    public class LifeProductionService : IInitializable
    {
        public static class K
        {
            ///<summary> Tempo total, contabilizado com os acelerados, que a produção de vida ja avançou</summary>
            public const string totalAdvancedTime = "totalAdvancedTime";
            ///<summary> Data em que a produção de vida ira terminar</summary>
            public const string productionEndTime = "life production: finalized time";
            ///<summary> Flag que indica que a produção de vida esta ocorrendo</summary>
            public const string isProducingLife = "life production: is producing life";
            ///<summary> Quantidade de vidas ja coletadas na produção atual</summary>
            public const string lifesAlreadyCollected = "life_production: last_lives_collected_time";
        }
        private DateTime productionEndTime;
        /// <summary>
        /// Acceleration since Begin; it is added to the current time rather than subtracted from
        /// productionEndTime, so the stored end time stays fixed.
        /// </summary>
        private TimeSpan totalAdvancedTime;
        /// <summary>
        /// Lives already moved to the inventory in this run; they are subtracted from the earned
        /// total so each life is paid once.
        /// </summary>
        private int lifesAlreadyCollected;
        private readonly Inventory inventory;
        private readonly IAnalytics analytics;
        private readonly IDateTime dateTime;

        private bool useCustomDuration;
        private TimeSpan customDuration;

        private const int ACCELERATE_TIME_MINUTES = 30;
        private const int ACCELERATE_MONEY_REWARD = 25;
        private const int PRODUCTION_TOTAL_DURATION_MINUTES = 180;

        public LifeProductionService(Inventory inventory, IAnalytics analytics, IDateTime dateTime)
        {
            this.inventory = inventory;
            this.analytics = analytics;
            this.dateTime = dateTime;
        }

        public event Action<DateTime> OnProductionBegin;
        public event Action<DateTime> OnAdvanceProduction;

        /// <summary>
        /// Stays true after the end until a collection at or after that point clears isProducing.
        /// </summary>
        public bool hasProductionFinalized => isProducing && GetRemainingTime().Ticks <= 0;
        public bool isProducing { get; private set; }

        public void Initialize()
        {
            Load();
        }

        public void Begin()
        {
            isProducing = true;
            // The custom duration only affects runs started while it is set; a running production
            // keeps its end time.
            double durationMinutes = useCustomDuration ? customDuration.TotalMinutes : PRODUCTION_TOTAL_DURATION_MINUTES;
            DateTime now = dateTime.Now;
            lifesAlreadyCollected = 0;
            productionEndTime = now.AddMinutes(durationMinutes);
            totalAdvancedTime = TimeSpan.Zero;

            Save();

            analytics.LogEvent("life_production_begin");
            OnProductionBegin?.Invoke(productionEndTime);
        }

        public void Advance()
        {
            // productionEndTime is untouched, so the event below still carries the end time set at
            // Begin.
            totalAdvancedTime += TimeSpan.FromMinutes(ACCELERATE_TIME_MINUTES);
            inventory.money += ACCELERATE_MONEY_REWARD;
            Save();
            OnAdvanceProduction?.Invoke(productionEndTime);
            analytics.LogEvent("life_production_accelerate");
        }

        public void CollectAvailableLifes()
        {
            int availableLifes = GetAvailableLifes();
            if (availableLifes <= 0)
                return;

            inventory.life += availableLifes;
            lifesAlreadyCollected += availableLifes;

            // Production ends only on a collection made after the remaining time reaches zero; an
            // earlier collection leaves it running for the later lives.
            if (GetRemainingTime().Ticks <= 0)
                isProducing = false;

            Save();
        }


        public int GetAvailableLifes()
        {
            if (!isProducing)
                return 0;

            DateTime now = dateTime.Now;
            TimeSpan offsetTime = productionEndTime - (now + totalAdvancedTime);

            // Worked example: with 1 h 50 min remaining, the Minutes component is 50, so
            // Ceiling(1.83) = 2 hours and 3 - 2 = 1 life is earned; at zero or negative remaining
            // time hours is 0 and all 3 lives are earned.
            double hours = offsetTime.Minutes > 55
                                   ? Math.Max(0, Math.Round(offsetTime.TotalHours))
                                   : Math.Max(0, Math.Ceiling(offsetTime.TotalHours));

            int totalAvailableLifes = (int) (Math.Floor(3 - hours));
            return totalAvailableLifes - lifesAlreadyCollected;
        }

        public TimeSpan GetRemainingTime()
        {
            DateTime now = dateTime.Now;
            TimeSpan remainingTime = productionEndTime - (now + totalAdvancedTime);
            // Clamped at zero, so callers never see a negative span after the end passes.
            return (remainingTime > TimeSpan.Zero) ? remainingTime : TimeSpan.Zero;
        }

        public void SetCustomBeginProductionDuration(TimeSpan customDuration)
        {
            this.customDuration = customDuration;
            this.useCustomDuration = true;
        }

        public void ResetCustomBeginProductionDuration()
        {
            useCustomDuration = false;
        }

        void Save()
        {
            UnityEngine.PlayerPrefs.SetInt(K.isProducingLife, isProducing ? 1 : 0);
            UnityEngine.PlayerPrefs.SetInt(K.lifesAlreadyCollected, lifesAlreadyCollected);
            UnityEngine.PlayerPrefs.SetString(K.totalAdvancedTime, totalAdvancedTime.ToString());
            // Written with the invariant culture so Load can parse it on any device locale; this
            // format keeps whole seconds only.
            UnityEngine.PlayerPrefs.SetString(K.productionEndTime, productionEndTime.ToString(CultureInfo.InvariantCulture));
        }

        void Load()
        {
            isProducing = UnityEngine.PlayerPrefs.GetInt(K.isProducingLife, 0) == 1;

            bool validParse = DateTime.TryParse(
                    UnityEngine.PlayerPrefs.GetString(K.productionEndTime), CultureInfo.InvariantCulture, DateTimeStyles.None, out productionEndTime);
            // A missing or unreadable end time falls back to now, so the remaining time reads as
            // zero.
            if (!validParse)
                productionEndTime = dateTime.Now;

            if (!TimeSpan.TryParse(UnityEngine.PlayerPrefs.GetString(K.totalAdvancedTime), out totalAdvancedTime))
                totalAdvancedTime = TimeSpan.Zero;

            lifesAlreadyCollected = UnityEngine.PlayerPrefs.GetInt(K.lifesAlreadyCollected, 0);
        }
    }
}

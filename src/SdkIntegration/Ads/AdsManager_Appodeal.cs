/*
 * Shows rewarded video ads and applies the requested reward once a video has been watched to the
 * end. A request records its target, either the game manager or the life production service, along
 * with the reward kind, and then shows the ad. The SDK's close callback only raises a flag. A
 * once-a-second timer that ticks only while the app is focused consumes that flag and applies the
 * reward. The lock guards the flag and the reward kind, which the callback and the timer share.
 */
using System;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using Services;
using UniRx;
using UnityEngine;
using Renbevan.LocalizationTool;
using Menus;

namespace SdkIntegration.Ads
{
    public class AdsManager_Appodeal : IAdsManager, IRewardedVideoAdListener
    {
        private enum RequestedReward
        {
            TurnRewind,
            AdvanceLifeProduction
        }

        private const string APP_KEY = "YOUR_APPODEAL_APP_KEY";

        private RequestedReward requestedReward;
        private readonly object lockObject;

        private bool hasRewardToGive;
        private LifeProductionService lifeProductionService;
        private IGameManager gameManager;

        public AdsManager_Appodeal()
        {
            lockObject = new object();
            Appodeal.disableNetwork("admob", Appodeal.REWARDED_VIDEO);
            Appodeal.initialize(APP_KEY, Appodeal.REWARDED_VIDEO);
            // Registers this instance for rewarded video callbacks; of these, only
            // onRewardedVideoClosed changes state.
            Appodeal.setRewardedVideoCallbacks(this);

            // Ticks that arrive while the app is unfocused are filtered out, so a reward earned
            // during the ad is applied about a second after focus returns.
            Observable.Interval(TimeSpan.FromSeconds(1)).Where(_ => Application.isFocused).Subscribe(_ =>
            {
                lock (lockObject)
                {
                    if (!hasRewardToGive)
                        return;

                    // The flag is cleared before the reward is applied, so each raised flag yields
                    // exactly one GiveReward call.
                    hasRewardToGive = false;
                    GiveReward(requestedReward);
                }
            });
        }

        public void onRewardedVideoLoaded()
        {
        }

        public void onRewardedVideoFailedToLoad()
        {
        }

        public void onRewardedVideoShown()
        {
        }

        public void onRewardedVideoFinished(int amount, string name)
        {
        }

        public void onRewardedVideoClosed(bool finished)
        {
            // A video closed before it finished grants nothing.
            if (!finished)
                return;

            lock (lockObject)
            {
                // This is a single bool, so two completed videos that close before the next tick
                // produce only one reward.
                hasRewardToGive = true;
            }
        }

        public void RequestRewindTurn(IGameManager gameManager)
        {
            // GiveReward uses this stored game manager later; a newer request overwrites it.
            this.gameManager = gameManager;
            RequestAd(RequestedReward.TurnRewind);
        }

        public void RequestAdvanceLifeProduction(LifeProductionService lifeProductionService)
        {
            this.lifeProductionService = lifeProductionService;
            RequestAd(RequestedReward.AdvanceLifeProduction);
        }

        private void RequestAd(RequestedReward r)
        {
            // With no network, a localized error is shown and the method returns before recording
            // a reward kind or showing an ad.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                var str = LocalizationService.GetString("Misc/no network");
                ErrorMenu.Show(str);
                return;
            }

            lock (lockObject)
            {
                // The timer reads this value when it applies the reward, so a second request made
                // before then changes which reward is given.
                requestedReward = r;
            }
            Appodeal.show(Appodeal.REWARDED_VIDEO);
        }

        private void GiveReward(RequestedReward requestedReward)
        {
            switch (requestedReward)
            {
                case RequestedReward.TurnRewind:
                    GameoverMenu.Hide();
                    gameManager.UndoLastTurn();
                    break;
                case RequestedReward.AdvanceLifeProduction:
                    lifeProductionService.Advance();
                    // The coin particles play only when a MainMenu instance exists at that moment.
                    if (MainMenu.instance != null) MainMenu.instance.PlayCoinsParticles();
                    break;
                default:
                    // An unknown reward kind is logged instead of thrown, so the timer
                    // subscription keeps running.
                    Debug.LogException(new ArgumentOutOfRangeException());
                    break;
            }
        }
    }
}

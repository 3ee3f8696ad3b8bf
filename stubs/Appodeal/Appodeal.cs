// Stands in for the Appodeal ads SDK, an ad service: no network, no ad. Showing a rewarded video after
// initialize reports to the registered listener at once that it loaded, was shown, finished and closed
// watched to the end, so the game's reward code runs. Cleared on FrameLoop.Resetting.
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    /// <summary>Rewarded video callbacks, as the game implements them.</summary>
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public static class Appodeal
    {
        public const int REWARDED_VIDEO = 128;

        static int initializedTypes;
        static IRewardedVideoAdListener rewardedVideoListener;

        static Appodeal()
        {
            FrameLoop.Resetting += () => { initializedTypes = 0; rewardedVideoListener = null; };
        }

        public static void initialize(string appKey, int adTypes) => initializedTypes |= adTypes;

        public static void disableNetwork(string network, int adTypes) => Debug.Log($"Appodeal: network {network} disabled");

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) => rewardedVideoListener = listener;

        /// <summary>False when the ad type was not initialized.</summary>
        public static bool show(int adTypes)
        {
            if ((adTypes & REWARDED_VIDEO) == 0 || (initializedTypes & REWARDED_VIDEO) == 0)
                return false;
            Debug.Log("Appodeal: rewarded video shown");
            var listener = rewardedVideoListener;
            if (listener != null)
            {
                listener.onRewardedVideoLoaded();
                listener.onRewardedVideoShown();
                listener.onRewardedVideoFinished(1, "reward");
                listener.onRewardedVideoClosed(true);
            }
            return true;
        }
    }
}

// Stand-in for the ads plug-in (banner, interstitial and rewarded ads), written for this port: an
// ad loads as soon as it is requested, a shown ad covers the app (it loses focus) and closes at
// once, a shown rewarded ad is watched to the end, and every call is recorded in Log.
using System;
using System.Collections.Generic;

namespace Ads
{
    public static class AdService
    {
        /// <summary>Every call in order, e.g. "banner 1", "interstitial request", "rewarded show".</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>The layout of the banner on screen; 0 before any banner is requested.</summary>
        public static int BannerLayout { get; private set; }
        public static bool InterstitialLoaded { get; private set; }
        public static bool RewardedLoaded { get; private set; }

        public static void RequestBanner(int layout)
        {
            BannerLayout = layout;
            Log.Add("banner " + layout);
        }

        public static void RequestInterstitial()
        {
            InterstitialLoaded = true;
            Log.Add("interstitial request");
        }

        /// <summary>Shows the loaded interstitial, which is then used up; false when none is loaded.</summary>
        public static bool ShowInterstitial()
        {
            if (!InterstitialLoaded) return false;
            InterstitialLoaded = false;
            Log.Add("interstitial show");
            UnityEngine.EngineHost.ApplicationPause(true);
            UnityEngine.EngineHost.ApplicationPause(false);
            return true;
        }

        public static void RequestRewarded()
        {
            RewardedLoaded = true;
            Log.Add("rewarded request");
        }

        /// <summary>
        /// Shows the loaded rewarded ad, which is used up; it is watched to the end and onCompleted
        /// is called before the app gets its focus back. False, with no call, when none is loaded.
        /// </summary>
        public static bool ShowRewarded(Action onCompleted)
        {
            if (!RewardedLoaded) return false;
            RewardedLoaded = false;
            Log.Add("rewarded show");
            UnityEngine.EngineHost.ApplicationPause(true);
            Log.Add("rewarded completed");
            onCompleted?.Invoke();
            UnityEngine.EngineHost.ApplicationPause(false);
            return true;
        }
    }
}

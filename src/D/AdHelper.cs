using System;
using System.Threading.Tasks;
using Android.Provider;

namespace Music.D
{
    /// <summary>
    /// When ads may show: never to a subscriber or on the store's pre-release test devices, banners
    /// not beside a playing YouTube video, and full-screen ads not before the next-ad time.
    /// </summary>
    public static class AdHelper
    {
        // Load error codes of the ad SDKs: AppLovin's MaxErrorCode and Audience Network's AdError.
        private const int AppLovinNoFill = 204;
        private const int AppLovinNetworkError = -1000;
        private const int AppLovinNetworkTimeout = -1001;
        private const int AppLovinNoNetwork = -1009;
        private const int FacebookNetworkError = 1000;
        private const int FacebookNoFill = 1001;

        public static bool CanShowBannerOrBannerNativeAd(bool isBanner, bool withConnectivityCheck)
        {
            if (!ShouldShowAd_Subscriber_PreRelease(out _))
            {
                return false;
            }

            if (withConnectivityCheck && ConnectivityHelper.Instance.IsLastKnownOffline_UI())
            {
                return false;
            }

            var nowPlayingData = NowPlayingData.Store.Instance;
            return !isBanner || !(nowPlayingData.IsPlayingState && nowPlayingData.CurrentTrack?.IsYouTube == true);
        }

        public static bool ShouldShowAd_Subscriber_PreRelease_QuotaExpiration(out string debugMsg)
        {
            if (!ShouldShowAd_Subscriber_PreRelease(out debugMsg))
            {
                return false;
            }

            if (DateTimeOffset.UtcNow.UtcTicks < AppSettingsData.Store.Instance.NextFullScreenAdShowTimeUtcTicks)
            {
                debugMsg = "QuotaNotExpired";
                return false;
            }

            return true;
        }

        /// <summary>
        /// No full-screen ad shows for the given minutes from now.
        /// </summary>
        public static Task UpdateNextFullScreenAdShowTime_Save(int minutes)
        {
            AppSettingsData.Store.Instance.NextFullScreenAdShowTimeUtcTicks = DateTimeOffset.UtcNow.AddMinutes(minutes).UtcTicks;
            return AppSettingsData.Store.SaveAsync();
        }

        public static AdState GetAppLovinErrorAdLoadResult(int errorCode) => errorCode switch
        {
            AppLovinNoFill => AdState.NoFill,
            AppLovinNetworkError or AppLovinNetworkTimeout or AppLovinNoNetwork => AdState.NoConnectivity,
            _ => AdState.GenericError,
        };

        public static AdState GetFacebookErrorAdLoadResult(int errorCode) => errorCode switch
        {
            FacebookNoFill => AdState.NoFill,
            FacebookNetworkError => AdState.NoConnectivity,
            _ => AdState.GenericError,
        };

        private static bool ShouldShowAd_Subscriber_PreRelease(out string debugMsg)
        {
            debugMsg = string.Empty;
            if (AppSettingsData.Store.Instance.IsSubscribed)
            {
                debugMsg = "Subscriber";
                return false;
            }

            // Google Play's pre-release (pre-launch) tests run on Test Lab devices, which say so in
            // this system setting.
            if (Settings.System.GetString(App.Instance.AppContext.ContentResolver, "firebase.test.lab") == "true")
            {
                debugMsg = "PreRelease";
                return false;
            }

            return true;
        }
    }
}

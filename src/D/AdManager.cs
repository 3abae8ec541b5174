/*
 * Manages the app's ads for one activity. The banner, native and full-screen rotation objects are
 * kept in static fields, so every AdManager shares them. OnEnterRunning finds this activity's
 * holder views and creates any shared rotation whose Initialize succeeds. It passes the activity
 * to every existing rotation and then releases waiting Show calls. It also moves the shared banner
 * views into this activity's holders and subscribes to playback and configuration events. Those
 * events re-evaluate banner visibility. OnExitRunning removes the same handlers and detaches the
 * rotations from the activity.
 */
using System;
using Android.Content;
using System.Threading.Tasks;
using Android.Views;
using System.Collections.Concurrent;
using Android.App;

namespace Music.D
{
    public class AdManager
    {
        /// <summary>
        /// Shared by all instances. A field stays null when its Initialize returned false, every
        /// use is guarded by a null check, and the next OnEnterRunning tries to create it again.
        /// </summary>
        private static RotationBannerViewGroupAd sharedMainBannerAdViewGroupNullable;
        private static RotationBannerViewGroupAd sharedQueueBannerAdViewGroupNullable;
        private static RotationNativeViewGroupAd sharedBannerNativeAdViewGroupNullable;
        private static RotationNativeViewGroupAd sharedDialogNativeAdViewGroupNullable;
        private static RotationFullScreenAdBase sharedInterstitialAdRotationNullable;
        private static RotationFullScreenAdBase sharedBeforePlayInterstitialAdRotationNullable;
        private static RotationFullScreenAdBase sharedRewardedAdRotationNullable;

        private readonly ActivityBase activity;
        /// <summary>
        /// Looked up once in OnEnterRunning and reused afterwards. Stays null if the current layout
        /// has no view with that id.
        /// </summary>
        private ViewGroup mainAdViewHolderNullable;
        private ViewGroup queueAdViewHolderNullable;
        private ViewGroup bannerNativeAdViewHolderNullable;
        /// <summary>
        /// Written only through BannerNativeAdShowing, so each change re-evaluates the main banner.
        /// </summary>
        private bool bannerNativeAdShowing;


        /// <summary>
        /// Completed by the first OnEnterRunning. A Show call made before then waits instead of
        /// returning NothingShown, and TrySetResult lets later OnEnterRunning calls pass without
        /// throwing.
        /// </summary>
        private readonly TaskCompletionSource<object> initializationTcs = new TaskCompletionSource<object>();

        public AdManager(ActivityBase activity) =>
            this.activity = activity;

        /// <summary>
        /// The setter acts only on a real change, so setting the same value again does not touch
        /// the main banner's visibility.
        /// </summary>
        private bool BannerNativeAdShowing
        {
            get => bannerNativeAdShowing;
            set
            {
                if (value != bannerNativeAdShowing)
                {
                    bannerNativeAdShowing = value;
                    EvaluateMainBannerAdViewVisibility();
                }
            }
        }

        public readonly static string[] AllAdActivityNames = new string[]
        {
            "com.facebook.ads.AudienceNetworkActivity",
            "com.applovin.adview.AppLovinFullscreenActivity",
        };

        /// <summary>
        /// Checks the holder's actual children instead of the BannerNativeAdShowing flag. The
        /// result is true only when the shared native view is a direct child of this activity's
        /// holder.
        /// </summary>
        public bool GetIsBannerNativeAdShowingInView()
        {
            if (bannerNativeAdViewHolderNullable == null || sharedBannerNativeAdViewGroupNullable == null)
            {
                return false;
            }

            for (var i = 0; i < bannerNativeAdViewHolderNullable.ChildCount; i++)
            {
                if (bannerNativeAdViewHolderNullable.GetChildAt(i) == sharedBannerNativeAdViewGroupNullable.View)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clearing the flag re-evaluates the main banner, so it can reappear once the native ad is
        /// removed.
        /// </summary>
        public void HideBannerNativeAd()
        {
            if (bannerNativeAdViewHolderNullable != null && sharedBannerNativeAdViewGroupNullable != null)
            {
                bannerNativeAdViewHolderNullable.RemoveView(sharedBannerNativeAdViewGroupNullable.View);
            }
            BannerNativeAdShowing = false;
        }

        /// <summary>
        /// The result is both stored in BannerNativeAdShowing and returned, so a successful show
        /// hides the main banner. A missing holder gives false without asking the native rotation
        /// for an ad.
        /// </summary>
        public bool TryShowBannerNativeAdView(int bottomMarginResourceId) =>
            BannerNativeAdShowing = bannerNativeAdViewHolderNullable != null &&
            TryShowNativeAdView
            (
                bannerNativeAdViewHolderNullable,
                sharedBannerNativeAdViewGroupNullable,
                Constants.DurationBetweenBannerNativeAdRefresh,
                bottomMarginResourceId,
                isBanner: true
            );

        /// <summary>
        /// Static because the caller supplies the holder. It uses the dialog rotation, a zero
        /// forceReload and the text_keyline_1 dimension as the bottom margin.
        /// </summary>
        public static bool TryShowDialogNativeAdView(ViewGroup adHolder) =>
            TryShowNativeAdView
            (
                adHolder,
                sharedDialogNativeAdViewGroupNullable,
                TimeSpan.Zero,
                Resource.Dimension.text_keyline_1,
                isBanner: false
            );

        /// <summary>
        /// Returns false when the rotation was never created or AdHelper refuses the ad. Otherwise
        /// it asks for a loaded view and, only if one is returned, hands it to adHolder through
        /// AssignOwnership.
        /// </summary>
        private static bool TryShowNativeAdView(ViewGroup adHolder, RotationNativeViewGroupAd rotationAdNullable, TimeSpan forceReload, int bottomMarginResourceId, bool isBanner)
        {
            if (rotationAdNullable == null || !AdHelper.CanShowBannerOrBannerNativeAd(isBanner, true))
            {
                return false;
            }

            if (rotationAdNullable.TryGetLoadedAdViewSelectedProvider(forceReload, bottomMarginResourceId, out var adCardView))
            {
                AndroidHelper.AssignOwnership(adCardView, adHolder);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Waits for initialization first. Gives NothingShown when the interstitial rotation failed
        /// to initialize.
        /// </summary>
        public async Task<AdResult> ShowInterstitialAd()
        {
            await initializationTcs.Task;
            return sharedInterstitialAdRotationNullable != null
                ? await sharedInterstitialAdRotationNullable.ShowSelectedProvider()
                : AdResult.NothingShown;
        }

        /// <summary>
        /// Same pattern as ShowInterstitialAd, but with the before-play rotation.
        /// </summary>
        public async Task<AdResult> ShowBeforePlayInterstitialAd()
        {
            await initializationTcs.Task;
            return sharedBeforePlayInterstitialAdRotationNullable != null
                ? await sharedBeforePlayInterstitialAdRotationNullable.ShowSelectedProvider()
                : AdResult.NothingShown;
        }


        /// <summary>
        /// Same pattern as ShowInterstitialAd, but with the rewarded rotation.
        /// </summary>
        public async Task<AdResult> ShowRewardedAd()
        {
            await initializationTcs.Task;
            return sharedRewardedAdRotationNullable != null
                ? await sharedRewardedAdRotationNullable.ShowSelectedProvider()
                : AdResult.NothingShown;
        }

        /// <summary>
        /// Empties this activity's holders, which detaches the shared ad views from its hierarchy.
        /// The shared rotation objects stay alive for the next activity.
        /// </summary>
        public void OnDestroy()
        {
            mainAdViewHolderNullable?.RemoveAllViews();
            queueAdViewHolderNullable?.RemoveAllViews();
            bannerNativeAdViewHolderNullable?.RemoveAllViews();
        }

        public void OnEnterRunning()
        {
            // Each holder is looked up only while it is still null.
            if (mainAdViewHolderNullable == null)
            {
                mainAdViewHolderNullable = activity.FindViewById<ViewGroup>(Resource.Id.mainAdViewHolder);
            }
            if (queueAdViewHolderNullable == null)
            {
                queueAdViewHolderNullable = activity.FindViewById<ViewGroup>(Resource.Id.queueAdViewHolder);
            }
            if (bannerNativeAdViewHolderNullable == null)
            {
                bannerNativeAdViewHolderNullable = activity.FindViewById<ViewGroup>(Resource.Id.bannerNativeAdViewHolder);
            }

            var appSettingsData = AppSettingsData.Store.Instance;

            // Both ad SDKs are initialized before any rotation object is created below.
            FacebookAdsInitListener.InitializeFacebookIfNeeded(App.Instance.AppContext);
            AppLovinInitListener.InitializeAppLovinIfNeeded(App.Instance.AppContext);

            // The same pattern repeats for all seven rotations. A candidate is kept only when
            // Initialize returns true, and an object already created by an earlier activity is
            // reused.
            if (sharedMainBannerAdViewGroupNullable == null)
            {
                var tmpShareBanner = new RotationBannerViewGroupAd(App.Instance.AppContext, false);
                if (tmpShareBanner.Initialize(appSettingsData.GetBannerAdProviders(), "MainBanner"))
                {
                    sharedMainBannerAdViewGroupNullable = tmpShareBanner;
                }
            }

            if (sharedQueueBannerAdViewGroupNullable == null)
            {
                // The queue banner differs from the main banner only in the true constructor
                // argument and its own provider list.
                var tmpQueueBanner = new RotationBannerViewGroupAd(App.Instance.AppContext, true);
                if (tmpQueueBanner.Initialize(appSettingsData.GetQueueBannerAdProviders(), "QueueBanner"))
                {
                    sharedQueueBannerAdViewGroupNullable = tmpQueueBanner;
                }
            }

            if (sharedBannerNativeAdViewGroupNullable == null)
            {
                var tmpNativeAdView = new RotationNativeViewGroupAd(App.Instance.AppContext);
                if (tmpNativeAdView.Initialize(appSettingsData.GetBannerNativeAdProviders(), "BannerNativeAd"))
                {
                    sharedBannerNativeAdViewGroupNullable = tmpNativeAdView;
                }
            }

            if (sharedDialogNativeAdViewGroupNullable == null)
            {
                var tmpNativeAdView = new RotationNativeViewGroupAd(App.Instance.AppContext);
                if (tmpNativeAdView.Initialize(appSettingsData.GetDialogNativeAdProviders(), "DialogNativeAd"))
                {
                    sharedDialogNativeAdViewGroupNullable = tmpNativeAdView;
                }
            }

            if (sharedInterstitialAdRotationNullable == null)
            {
                var tmpInterstitialAd = new RotationInterstitialAd();
                if (tmpInterstitialAd.Initialize(appSettingsData.GetInterstitialAdProviders(), "Interstitial"))
                {
                    sharedInterstitialAdRotationNullable = tmpInterstitialAd;
                }
            }

            if (sharedBeforePlayInterstitialAdRotationNullable == null)
            {
                var tmpInterstitialAd = new RotationInterstitialAd();
                if (tmpInterstitialAd.Initialize(appSettingsData.GetBeforePlayInterstitialAdProviders(), "BeforePlayInterstitial"))
                {
                    sharedBeforePlayInterstitialAdRotationNullable = tmpInterstitialAd;
                }
            }

            if (sharedRewardedAdRotationNullable == null)
            {
                var tmpRewardedAd = new RotationRewardedAd();
                if (tmpRewardedAd.Initialize(appSettingsData.GetRewardedAdProviders(), "Rewarded"))
                {
                    sharedRewardedAdRotationNullable = tmpRewardedAd;
                }
            }

            // Runs on every call, including for rotations created by earlier activities, so each
            // one always gets the current activity.
            sharedMainBannerAdViewGroupNullable?.OnEnterRunning(activity);
            sharedQueueBannerAdViewGroupNullable?.OnEnterRunning(activity);
            sharedBannerNativeAdViewGroupNullable?.OnEnterRunning(activity);
            sharedDialogNativeAdViewGroupNullable?.OnEnterRunning(activity);

            sharedInterstitialAdRotationNullable?.OnEnterRunning(activity);
            sharedBeforePlayInterstitialAdRotationNullable?.OnEnterRunning(activity);
            sharedRewardedAdRotationNullable?.OnEnterRunning(activity);

            // Placed after every rotation has received OnEnterRunning, so awaiting Show calls
            // never run against a rotation that has not yet seen the activity.
            initializationTcs.TrySetResult(null);

            // OnExitRunning removes exactly these three handlers, so each OnEnterRunning should be
            // matched by one OnExitRunning.
            var currentData = NowPlayingData.Store.Instance;
            currentData.CurrentTrackChanged += NowPlayingData_CurrentTrackChanged;
            currentData.PlaybackStatusChanged += NowPlayingData_PlaybackStatusChanged;
            activity.ConfigurationChanged += ActivityBase_ConfigurationChanged;


            // Moves the shared banner view into this activity's holder, then sets its visibility
            // right away instead of waiting for the next event.
            if (sharedMainBannerAdViewGroupNullable != null && mainAdViewHolderNullable != null)
            {
                AndroidHelper.AssignOwnership(sharedMainBannerAdViewGroupNullable.View, mainAdViewHolderNullable);
                EvaluateMainBannerAdViewVisibility();
            }

            if (sharedQueueBannerAdViewGroupNullable != null && queueAdViewHolderNullable != null)
            {
                AndroidHelper.AssignOwnership(sharedQueueBannerAdViewGroupNullable.View, queueAdViewHolderNullable);
                EvaluateQueueBannerAdViewVisibility();
            }
        }

        public void OnExitRunning()
        {
            var currentData = NowPlayingData.Store.Instance;
            currentData.CurrentTrackChanged -= NowPlayingData_CurrentTrackChanged;
            currentData.PlaybackStatusChanged -= NowPlayingData_PlaybackStatusChanged;
            activity.ConfigurationChanged -= ActivityBase_ConfigurationChanged;

            sharedMainBannerAdViewGroupNullable?.OnExitRunning(activity);
            sharedQueueBannerAdViewGroupNullable?.OnExitRunning(activity);
            sharedBannerNativeAdViewGroupNullable?.OnExitRunning(activity);
            sharedDialogNativeAdViewGroupNullable?.OnExitRunning(activity);

            sharedInterstitialAdRotationNullable?.OnExitRunning(activity);
            sharedBeforePlayInterstitialAdRotationNullable?.OnExitRunning(activity);
            sharedRewardedAdRotationNullable?.OnExitRunning(activity);
        }

        /// <summary>
        /// A track change can change whether banners are allowed, so both banners are re-evaluated.
        /// </summary>
        private void NowPlayingData_CurrentTrackChanged(object s, (NowPlayingSongItem oldSong, NowPlayingSongItem newSong) e)
        {
            EvaluateMainBannerAdViewVisibility();
            EvaluateQueueBannerAdViewVisibility();
        }

        private void NowPlayingData_PlaybackStatusChanged(object sender, EventArgs e)
        {
            EvaluateMainBannerAdViewVisibility();
            EvaluateQueueBannerAdViewVisibility();
        }

        /// <summary>
        /// Only the queue banner depends on orientation, so a configuration change re-evaluates
        /// just that banner.
        /// </summary>
        private void ActivityBase_ConfigurationChanged(object sender, EventArgs e)
        {
            EvaluateQueueBannerAdViewVisibility();
        }

        /// <summary>
        /// The main banner is Visible only when AdHelper allows banners with a connectivity check
        /// and no native banner is showing. In every other case it is Gone, so it takes no layout
        /// space.
        /// </summary>
        private void EvaluateMainBannerAdViewVisibility()
        {
            if (sharedMainBannerAdViewGroupNullable != null)
            {
                if (AdHelper.CanShowBannerOrBannerNativeAd(isBanner: true, withConnectivityCheck: true) && !BannerNativeAdShowing)
                {
                    sharedMainBannerAdViewGroupNullable.View.Visibility = ViewStates.Visible;
                }
                else
                {
                    sharedMainBannerAdViewGroupNullable.View.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Unlike the main banner, this one skips the connectivity check and ignores the native
        /// banner. It is Gone in landscape.
        /// </summary>
        private void EvaluateQueueBannerAdViewVisibility()
        {
            if (sharedQueueBannerAdViewGroupNullable != null)
            {
                if (AdHelper.CanShowBannerOrBannerNativeAd(isBanner: true, withConnectivityCheck: false) &&
                     !AndroidHelper.IsLandscape(activity))
                {
                    sharedQueueBannerAdViewGroupNullable.View.Visibility = ViewStates.Visible;
                }
                else
                {
                    sharedQueueBannerAdViewGroupNullable.View.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// True when the native banner is up but AdHelper, with its connectivity check, would no
        /// longer allow banners.
        /// </summary>
        public bool ShouldEvaluateShowingNativeAdIfYouTubePlaying() =>
            BannerNativeAdShowing && !AdHelper.CanShowBannerOrBannerNativeAd(isBanner: true, withConnectivityCheck: true);
    }
}

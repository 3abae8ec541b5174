/*
 * Hosts a YouTube player view and places it inside the current projectable activity while the app
 * is in the foreground, or in a floating overlay otherwise. YouTubePlayerViewManager.Create builds
 * the view and returns only after the player reports ready. YouTubeProjector follows activity
 * changes and now-playing view-state events to re-show the stored view. When the app leaves the
 * foreground it tries to show the view again and may pause playback. It also pauses YouTube
 * playback when the screen turns off and resumes it when the screen returns. ShowFromAudioService
 * stores the view to show, Hide clears it, and ShowIfYouTube acts only while one is stored.
 */
using Android.App;
using Android.Views;
using AndroidYouTubePlayer;

namespace Music.D
{
    public class YouTubePlayerViewManager : Java.Lang.Object, IYouTubePlayerInitListener
    {
        /// <summary>
        /// Completed by OnReady with the ready player; a repeated ready callback is ignored by
        /// TrySetResult.
        /// </summary>
        private readonly TaskCompletionSource<IYouTubePlayer> playerReady = new TaskCompletionSource<IYouTubePlayer>();

        /// <summary>
        /// Private, so instances come only from Create, which waits for the player before handing
        /// them out.
        /// </summary>
        private YouTubePlayerViewManager()
        {
            YouTubePlayerView = new YouTubePlayerView(App.Instance.AppContext);
            YouTubePlayerView.Initialize(this);
        }

        public YouTubePlayerView YouTubePlayerView { get; }
        public IYouTubePlayer YouTubePlayer { get; private set; }

        public static async Task<YouTubePlayerViewManager> Create()
        {
            var startTime = DateTimeOffset.UtcNow;
            var instance = new YouTubePlayerViewManager();
            // There is no timeout, so if OnReady is never called Create never completes.
            instance.YouTubePlayer = await instance.playerReady.Task;
            Logger.LogEvent("YouTubePlayerInitialization", ("YouTubePlayerInitTime (ms)", (DateTimeOffset.UtcNow - startTime).TotalMilliseconds.GetNumberBucket(2000)));
            return instance;
        }

        public void OnReady(IYouTubePlayer player)
        {
            playerReady.TrySetResult(player);
        }
    }

    public class YouTubeProjector
    {
        private readonly AudioPlayer audioPlayer;

        /// <summary>
        /// Set by ShowFromAudioService and cleared by Hide. While it is non-null, activity changes
        /// and foreground changes re-show this view.
        /// </summary>
        private YouTubePlayerView showingYouTubePlayerView;
        /// <summary>
        /// Holds the most recent ProjectableActivity seen; switching to an activity of another type
        /// leaves the previous value in place.
        /// </summary>
        private ProjectableActivity currentActivityBase;
        /// <summary>
        /// Set only when the screen-off pause actually succeeded, so screen-on resumes only
        /// playback this class paused.
        /// </summary>
        private bool resumeOnScreenOn;

        public YouTubeProjector(AudioPlayer audioPlayer)
        {
            this.audioPlayer = audioPlayer;
            var lifecycleTracker = App.Instance.AppLifecycleTracker;
            lifecycleTracker.CurrentActivityChanged += CurrentActivityChanged;
            // Called once with the current activity so its view-state events are subscribed
            // without waiting for the next activity change.
            CurrentActivityChanged(lifecycleTracker, (null, App.Instance.CurrentActivity));
            lifecycleTracker.IsInForegroundChanged += async (s, isInForeground) =>
            {
                if (!isInForeground)
                {
                    // In the background, Show can only use the floating overlay, and only while
                    // playback is playing or loading.
                    var result = ShowIfYouTube();
                    // If the overlay is refused for lack of permission, playback is paused unless
                    // the AllowYouTubeFloatingOff setting is on. A null result from ShowIfYouTube
                    // never equals the code, so nothing is paused then.
                    if (result == ResultCode.DisplayOverOtherAppsPermissionDenied &&
                        !AppSettingsData.Store.Instance.AllowYouTubeFloatingOff())
                        await NowPlayingData.Store.Instance.Pause(true, true, "ForegroundChanged");
                }
            };
            ((AndroidScreenManager)AndroidScreenManager.Instance).ScreenOnOff += async (s, screenOn) =>
            {
                if (this.audioPlayer.IsYouTube)
                {
                    if (!screenOn)
                    {
                        // Pauses only active or loading playback, and only when the
                        // AllowYouTubeScreenOff setting is off.
                        if ((audioPlayer.Status == Plugin.MediaManager.Abstractions.Enums.MediaPlayerStatus.Playing ||
                            audioPlayer.Status == Plugin.MediaManager.Abstractions.Enums.MediaPlayerStatus.Loading) &&
                            !AppSettingsData.Store.Instance.AllowYouTubeScreenOff())
                        {
                            if (await this.audioPlayer.PauseYouTubeWhenScreenOff())
                            {
                                Logger.ShowDebugToast("set_ResumeOnScreenOn (ScreenOff)");
                                resumeOnScreenOn = true;
                            }
                        }
                    }
                    else if (resumeOnScreenOn)
                    {
                        resumeOnScreenOn = false;
                        // The message box is awaited first, and playback resumes whatever the user
                        // picks. Only a true result, the screen-lock button, also opens the
                        // now-playing view fully.
                        var result = await UIManager.ShowRetailMessageBox(
                            AppResource.String.message_youtube_screen_off,
                            String.Empty,
                            AppResource.String.screen_lock_button,
                            String.Empty,
                            AppResource.String.button_cancel);
                        await this.audioPlayer.ResumeYouTubeWhenScreenOn();
                        if (result == true)
                            ActivityBase.FullyShowNowPlaying(true);
                    }
                }
            };
        }

        public void Hide()
        {
            // Clearing the stored view stops later foreground and view-state events from
            // re-showing it.
            showingYouTubePlayerView = null;
            FloatingViewManager.Hide();
        }

        /// <summary>
        /// Stores the view, optionally ensures overlay permission, pre-attaches it invisibly where
        /// supported, then shows it with floating allowed. On failure it may launch the now-playing
        /// activity, and a triggered launch is reported as Success.
        /// </summary>
        public async Task<ResultCode> ShowFromAudioService(YouTubePlayerView youTubePlayerView, YouTubeShowOptions showOptions)
        {
            showingYouTubePlayerView = youTubePlayerView;
            if (showOptions.HasFlag(YouTubeShowOptions.OnPlay_ShowPermissionOrPromotionalToast))
                await FloatingViewManager.EnsurePermission();
            // Where invisible floating is supported, the view is attached to the overlay as Gone
            // first, keeping it attached even if Show below places it elsewhere or fails.
            if (FloatingViewManager.IsInvisibleFloatingSupported)
                ShowFloating(youTubePlayerView, ViewStates.Gone);
            var result = Show(youTubePlayerView, true);
            if (result != ResultCode.Success)
            {
                Logger.LogDebug(nameof(YouTubeProjector), $"{nameof(ShowFromAudioService)}: {result} IsForeground: {App.Instance.AppLifecycleTracker.IsInForeground}");
                bool launchTriggered = showOptions.HasFlag(YouTubeShowOptions.FromUser_LaunchActivityIfFailed);
                // The launch is attempted only when the caller passed
                // FromUser_LaunchActivityIfFailed, and RunWithTimeout bounds the wait with 6000.
                launchTriggered = launchTriggered && await CommonUtilities.RunWithTimeout(MainActivity.LaunchNowPlaying_PendingIntent(), 6000);
                if (launchTriggered)
                    result = ResultCode.Success;
            }
            return result;
        }

        /// <summary>
        /// After trying the activity, a Paused result falls back to a hidden overlay where
        /// invisible floating is supported. Without that support the overlay is always hidden. With
        /// it, the view is set to Gone for every result except Success and Unsettled.
        /// </summary>
        private static ResultCode ShowActivityBase(YouTubePlayerView youTubePlayerView, ProjectableActivity activityBase)
        {
            var result = activityBase.SetYouTubePlayerView(youTubePlayerView);
            if (result == ResultCode.Success)
            {
                // Fills the activity's container in both directions, whereas the floating overlay
                // uses wrap-content height.
                youTubePlayerView.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                youTubePlayerView.Visibility = ViewStates.Visible;
            }
            else if (result == ResultCode.YouTubeProjector_Paused && FloatingViewManager.IsInvisibleFloatingSupported)
                ShowFloating(youTubePlayerView, ViewStates.Gone);
            if (!FloatingViewManager.IsInvisibleFloatingSupported)
                FloatingViewManager.Hide();
            else
            {
                switch (result)
                {
                    case ResultCode.Success:
                    case ResultCode.YouTubeProjector_Unsettled:
                        break;
                    default:
                        youTubePlayerView.Visibility = ViewStates.Gone;
                        break;
                }
            }
            return result;
        }

        private static ResultCode ShowFloating(YouTubePlayerView youTubePlayerView, ViewStates visible)
        {
            var result = FloatingViewManager.Show(youTubePlayerView);
            if (result == ResultCode.Success)
            {
                youTubePlayerView.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                // Callers pass Gone to keep the view attached but hidden, or Visible to actually
                // show it.
                youTubePlayerView.Visibility = visible;
            }
            return result;
        }

        private ResultCode Show(YouTubePlayerView youTubePlayerView, bool canShowFloating)
        {
            // In the foreground only the activity is used, never the overlay. In the background
            // the overlay is used only when canShowFloating allows it.
            if (App.Instance.AppLifecycleTracker.IsInForeground)
            {
                if (currentActivityBase != null)
                    return ShowActivityBase(youTubePlayerView, currentActivityBase);
                else
                    return ResultCode.YouTubeProjector_ActivityBaseNull;
            }
            else if (canShowFloating)
                return ShowFloating(youTubePlayerView, ViewStates.Visible);
            return ResultCode.YouTubeProjector_FloatingNotShown;
        }

        private void CurrentActivityChanged(object sender, (Activity oldActivity, Activity newActivity) e)
        {
            unsubscribeNSRVStChanged(e.oldActivity);
            subscribeNSRVStChanged(e.newActivity);
        }

        private void subscribeNSRVStChanged(Activity newActivity)
        {
            if (newActivity is ProjectableActivity newActivityBase)
            {
                currentActivityBase = newActivityBase;
                // Removing before adding keeps the handler attached once when the same activity is
                // reported again.
                newActivityBase.NowPlayingViewStateChanged -= NowPlayingViewStateChanged;
                newActivityBase.NowPlayingViewStateChanged += NowPlayingViewStateChanged;
            }
        }

        private void unsubscribeNSRVStChanged(Activity oldActivity)
        {
            if (oldActivity is ProjectableActivity oldActivityBase)
                oldActivityBase.NowPlayingViewStateChanged -= NowPlayingViewStateChanged;
        }

        private void NowPlayingViewStateChanged(object sender, EventArgs args)
        {
            ShowIfYouTube();
        }

        private ResultCode? ShowIfYouTube()
        {
            // Returns null when no view is stored or the current source is not YouTube. Floating
            // is allowed only while playback is loading or playing.
            if (showingYouTubePlayerView is YouTubePlayerView ytpv && audioPlayer.IsYouTube)
            {
                var status = audioPlayer.Status;
                bool canShowFloating = status == Plugin.MediaManager.Abstractions.Enums.MediaPlayerStatus.Loading ||
                    status == Plugin.MediaManager.Abstractions.Enums.MediaPlayerStatus.Playing;
                var result = Show(ytpv, canShowFloating);
                if (result != ResultCode.Success)
                    Logger.LogDebug_Silence(nameof(YouTubeProjector), $"{nameof(ShowIfYouTube)}: {result} Foreground: {App.Instance.AppLifecycleTracker.IsInForeground}");
                return result;
            }
            return null;
        }
    }
}

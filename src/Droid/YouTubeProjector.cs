/*
 * Decides where a YouTube player view is displayed as the current activity's now-playing pane
 * changes. When the pane is shown, the view goes inside the activity; when the pane is hidden on
 * pause, it goes into the floating overlay. Show places the view and remembers it, and the
 * constructor subscribes to activity changes so that each ActivityBase's pane-state events re-run
 * Show for the remembered view; Hide clears it to stop this. Screen-off pauses YouTube playback
 * unless a setting allows it, and screen-on resumes only a pause made here.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Media.Session;
using Android.Views;
using Android.Widget;
using Com.Pierfrancescosoffritti.Androidyoutubeplayer.Player;

namespace Music.Droid
{
    public class YouTubeProjector
    {
        public YouTubeProjector(UniversalAudioService universalAudioService)
        {
            this.universalAudioService = universalAudioService;
            // Monitor ScreenOn/Off for YouTube
            ((AndroidScreenManager)ScreenManager.Instance).RegisterOnScreenOnOff((s, screenOn) => OnScreenOnOff(screenOn), App.Instance.AppContext);
            App.Instance.AppLifecycleTracker.CurrentActivityChanged += AppLifecycleTracker_CurrentActivityChanged;
            // Called once with the current activity as New, so the initial pane state applies
            // without waiting for a change event.
            AppLifecycleTracker_CurrentActivityChanged(App.Instance.AppLifecycleTracker, (null, App.Instance.CurrentActivity));
        }

        // Public

        // Floating view
        public async Task<ResultCode> Show(Com.Pierfrancescosoffritti.Androidyoutubeplayer.Player.YouTubePlayerView youTubePlayerView, bool fromUser)
        {
            // Only user-initiated calls can prompt for permission; the 600 ms wait happens only
            // when that call reports true.
            if (fromUser && await FloatingViewManager.EnsurePermission_TrueIfDialogShown())
            {
                // Wait a little longer to make the transition for
                // FloatingView from Grant Permission to get yt FloatingView actually displayed.
                await Task.Delay(600); // for some intricate timing
            }
            // With no known activity nothing is moved, but the view is still remembered and
            // Success is returned.
            if (currentActivityBase != null)
            {
                var viewState = currentActivityBase.NowPlayingPaneViewState;
                if (viewState == NowPlayingPaneViewState.Shown)
                {
                    // The state is read again after one yield, and only a state that is still
                    // Shown embeds the view.
                    await Task.Yield(); // for crashed Play startup
                    viewState = currentActivityBase.NowPlayingPaneViewState;
                }
                // ActivityBase could be null if it has been unloaded.
                if (viewState == NowPlayingPaneViewState.Shown)
                {
                    // Fills the pane's height, whereas the overlay path below uses WrapContent.
                    ResetYouTubePlayerViewLayout(youTubePlayerView, ViewGroup.LayoutParams.MatchParent);
                    FloatingViewManager.Hide();
                    if (!currentActivityBase.SetYouTubePlayerView(youTubePlayerView))
                    {
                        return ResultCode.Error;
                    }
                }
                else if (viewState == NowPlayingPaneViewState.HiddenOnPause)
                {
                    // https://developer.android.com/reference/android/support/v4/app/FragmentActivity.html#onResumeFragments()
                    // https://developer.android.com/reference/android/support/v4/app/Fragment.html#onResume()
                    ResetYouTubePlayerViewLayout(youTubePlayerView, ViewGroup.LayoutParams.WrapContent);
                    // When result.Result is true the view is hidden first. After 600 ms it becomes
                    // visible only if the current activity still reports the same pane state.
                    var result = FloatingViewManager.Show_TrueIfNewlyAdded(youTubePlayerView);
                    if (result.Result) // Visible right away causes flick
                    {
                        youTubePlayerView.Visibility = ViewStates.Gone;
                    }
                    if (result.Code != ResultCode.Success)
                    {
                        return result.Code;
                    }
                    await Task.Delay(600);
                    if (viewState == currentActivityBase?.NowPlayingPaneViewState)
                    {
                        youTubePlayerView.Visibility = ViewStates.Visible;
                    }
                }
            }
            // Remembered only on paths that return Success; the pane-state handler re-shows this
            // view later.
            showingYouTubePlayerView = youTubePlayerView;
            return ResultCode.Success;
        }

        public void Hide()
        {
            // Clearing the remembered view makes later pane-state events do nothing.
            showingYouTubePlayerView = null;
            FloatingViewManager.Hide();
        }

        // Implementations

        private static void ResetYouTubePlayerViewLayout(YouTubePlayerView youTubePlayerView, int height)
            => youTubePlayerView.LayoutParameters = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent, height);

        private void AppLifecycleTracker_CurrentActivityChanged(
            object sender, (Android.App.Activity Old, Android.App.Activity New) e)
        {
            // Detaches from the outgoing activity. If the new activity is not an ActivityBase,
            // currentActivityBase keeps pointing at the previous one.
            if (e.Old is ActivityBase oldOne)
            {
                oldOne.NowPlayingPaneViewStateChanged -= ActivityBase_IsNowPlayingPaneViewStateChanged;
            }
            if (e.New is ActivityBase newOne)
            {
                currentActivityBase = newOne;
                // Removing before adding keeps a single handler if the same activity is reported
                // again.
                newOne.NowPlayingPaneViewStateChanged -= ActivityBase_IsNowPlayingPaneViewStateChanged;
                newOne.NowPlayingPaneViewStateChanged += ActivityBase_IsNowPlayingPaneViewStateChanged;
                ActivityBase_IsNowPlayingPaneViewStateChanged(newOne, newOne.NowPlayingPaneViewState);
            }
        }

        // Visibility for floating view
        private async void ActivityBase_IsNowPlayingPaneViewStateChanged(object sender, NowPlayingPaneViewState viewState)
        {
            // Copies the field so the whole call works on one view even if Hide clears it
            // meanwhile.
            var youTubePlayerView = showingYouTubePlayerView;
            if (youTubePlayerView != null && universalAudioService.IsYouTube
                && universalAudioService.MediaPlayerState != PlaybackStateCode.Paused)
            {
                // Uses fromUser false, so automatic moves never prompt for permission. A failed
                // move pauses only a stream that is still YouTube and still Playing.
                if (await Show(youTubePlayerView, false) != ResultCode.Success
                        && universalAudioService.IsYouTube
                        && universalAudioService.MediaPlayerState == PlaybackStateCode.Playing)
                {
                    universalAudioService.Pause();
                }
            }
        }

        private void OnScreenOnOff(bool screenOn)
        {
            if (universalAudioService.IsYouTube)
            {
                // Pauses only a stream that is playing, and only when the setting disallows
                // playing with the screen off; the flag marks that pause for resume.
                if (!screenOn)
                {
                    if (universalAudioService.MediaPlayerState == PlaybackStateCode.Playing
                        && !AppSettingsData.Store.Instance.AllowYouTubeScreenOff())
                    {
                        resumeOnFocusGain = true;
                        universalAudioService.Pause();
                    }
                }
                else if (universalAudioService.MediaPlayerState == PlaybackStateCode.Paused && resumeOnFocusGain)
                {
                    resumeOnFocusGain = false;
                    universalAudioService.Resume();
                    MainActivity.Start_PendingIntent();
                    UIManager.CheckResultAndShowMessageIfNeeded(new[] { ResultCode.YouTubeScreenOff }, true);
                }
            }
        }

        private readonly UniversalAudioService universalAudioService;
        private YouTubePlayerView showingYouTubePlayerView;

        private ActivityBase currentActivityBase;
        /// <summary>
        /// Set only when the screen-off path pauses playback, and cleared when the screen-on path
        /// resumes it.
        /// </summary>
        private volatile bool resumeOnFocusGain;
    }
}

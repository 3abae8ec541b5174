/*
 * Hosts a YouTube player view in a draggable overlay window drawn over other apps, through one
 * shared instance. Show checks the overlay permission and passes the player view to
 * SetYouTubePlayerView, which adds the inflated container to the window manager once and wires the
 * toolbar, close and play/pause controls. RemoveFromWindow undoes both the window add and the
 * playback-status subscription. EnsurePermission shows the permission dialog at most once per
 * configured interval and offers a snackbar in between. OnTouch drags the window by rewriting the
 * cached layout parameters, so the window position lives in layoutParams until the next add
 * rebuilds it.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidResource = Music.D.Resource;

namespace Music.D
{
    /// <summary>
    /// Implements the touch listener itself so that SetYouTubePlayerView can attach this instance
    /// to the player toolbar for dragging.
    /// </summary>
    public class FloatingViewManager
        : Java.Lang.Object, View.IOnTouchListener
    {
        // Private

        #region Singleton

        public FloatingViewManager()
        {
            // Inflated once per instance without a parent; this container is the view added to and
            // removed from the window manager, and it is handed to each player view through
            // AssignOwnership.
            floatingView = (ViewGroup) LayoutInflater.From(App.Instance.AppContext)
                .Inflate(AndroidResource.Layout.FloatingView, null);

            // Removes the overlay before pausing, so the window is already gone while the pause is
            // awaited, and also if the pause throws.
            closeListener = new GenericListener(async () =>
            {
                RemoveFromWindow();
                await MediaSessionActionHandler.Instance.Pause_FloatingViewClosed();
            });

            // Only toggles playback in the store; the icon change arrives later through the
            // PlaybackStatusChanged handler.
            playPauseListener = new GenericListener(async () =>
            {
                await NowPlayingData.Store.Instance.PlayPause(true);
            });
        }

        private static readonly object Lock = new object();
        /// <summary>
        /// Paired with the lock in Instance. Hide reads this field directly, so hiding never
        /// creates the manager.
        /// </summary>
        private static volatile FloatingViewManager instance;

        /// <summary>
        /// Starts at DateTimeOffset.MinValue, so the first EnsurePermission call in a process
        /// passes the throttle check and may show the dialog.
        /// </summary>
        private static DateTimeOffset lastAskForPermission;

        #endregion Singleton

        /// <summary>
        /// Versions before M are treated as permitted without a runtime check; newer versions ask
        /// Settings.CanDrawOverlays each time.
        /// </summary>
        public static bool HasPermission
            => Build.VERSION.SdkInt < BuildVersionCodes.M || Settings.CanDrawOverlays(App.Instance.AppContext);

        // Memoize because GetService() is expensive
        private IWindowManager WindowManager
            => cacheWindowManager
            ?? (cacheWindowManager = App.Instance.GetService<Java.Lang.Object>(Context.WindowService).JavaCast<IWindowManager>());

        /// <summary>
        /// Built lazily and then mutated in place by dragging; SetYouTubePlayerView sets
        /// layoutParams to null before each add, so every add gets a fresh object at the starting
        /// position.
        /// </summary>
        private WindowManagerLayoutParams LayoutParams
        {
            get
            {
                if (layoutParams == null)
                {
                    // From Android O on, app overlays must use the ApplicationOverlay window type;
                    // older versions use the phone type.
                    var windowType = Build.VERSION.SdkInt >= BuildVersionCodes.O
                        ? WindowManagerTypes.ApplicationOverlay
                        : WindowManagerTypes.Phone;
                    var screenSize = new Point();
                    WindowManager.DefaultDisplay.GetSize(screenSize);
                    float screenMinSideSize = Math.Min(screenSize.X, screenSize.Y);
                    float screenMaxSideSize = Math.Max(screenSize.X, screenSize.Y)
                        // Deduct edge-to-edge space at top and bottom.
                        // Treat status bar height as an estimated value.
                        - AndroidHelper.GetStatusbarHeight();
                    var res = App.Instance.AppContext.Resources;
                    float frameSize = res.GetDimension(AndroidResource.Dimension.YouTubePlayerBorderSize);
                    // Example for a 1080x1920 screen, a 72 px status bar and an 8 px frame: width
                    // = 1080*0.4-8 = 424, height = 238.5, x = (1080-424)/2-8 = 320, and y =
                    // (238.5-1848)/2 + control height + 8, which is about -797 plus the control
                    // height.
                    float width = screenMinSideSize * 0.4f - frameSize;
                    float height = width * 0.5625f; // AR 16:9
                    // Start in the middle for easy discovery, works best for single-line status bar.
                    float x = (screenMinSideSize - width) / 2 - frameSize;
                    float y = (height - screenMaxSideSize) / 2f
                        + res.GetDimension(AndroidResource.Dimension.PlayerControlHeight) + frameSize;
                    // The window height is WrapContent; the computed height only feeds into y.
                    // NotFocusable keeps key focus away from the overlay, and Translucent allows
                    // transparent pixels.
                    layoutParams = new WindowManagerLayoutParams(
                        (int) width, WindowManagerLayoutParams.WrapContent,
                        (int) x, (int) y,
                        windowType,
                        WindowManagerFlags.NotFocusable,
                        Format.Translucent);
                }
                return layoutParams;
            }
        }

        #region Method

        // Static helper methods

        /// <summary>
        /// A hidden floating window can hold the player only where a window may be added at all.
        /// </summary>
        public static bool IsInvisibleFloatingSupported => HasPermission;

        /// <summary>
        /// Creation happens inside the lock, so concurrent first callers share one manager.
        /// </summary>
        public static FloatingViewManager Instance
        {
            get
            {
                lock (Lock)
                {
                    return instance ??= new FloatingViewManager();
                }
            }
        }

        /// <summary>
        /// Updated only when RemoveFromWindow actually removes the window without throwing.
        /// </summary>
        public DateTimeOffset LastFloatingClosedTime { get; private set; }

        /// <summary>
        /// Returns true only when the dialog was shown, its result was true, and the settings
        /// screen has returned. It returns false when permission is already held, on the snackbar
        /// path, or when the dialog is declined.
        /// </summary>
        public static async Task<bool> EnsurePermission()
        {
            // It's Drawing over other apps Permission
            // https://developer.android.com/reference/android/Manifest.permission#SYSTEM_ALERT_WINDOW

            if (HasPermission)
            {
                return false;
            }
            // Inside the interval the user gets a non-blocking snackbar instead, and its action
            // opens the settings screen directly.
            if (DateTimeOffset.UtcNow - lastAskForPermission > Constants.DurationBetweenAskFloatingViewPermission)
            {
                lastAskForPermission = DateTimeOffset.UtcNow;
                var result = await UIManager.ShowRetailMessageBox(
                    AppResource.String.message_display_over_other_apps_permission,
                    string.Empty,
                    AppResource.String.button_enable, string.Empty,
                    AppResource.String.button_later,
                    false);
                // Only a result equal to true counts; any other result falls through to return
                // false.
                bool dialogShown = result == true;
                Logger.LogEvent("DrawingOverOtherAppsPermission",
                    ("DialogResult", $"{dialogShown} ({Build.VERSION.SdkInt})"));
                if (dialogShown)
                {
                    // The method waits until the settings screen returns before reporting true, so
                    // the caller resumes after the user comes back.
                    await AskForPermission(true);
                    return true;
                }
            }
            else
            {
                UIManager.ShowSnackbar(
                    AppResource.String.message_display_over_other_apps_permission,
                    AppResource.String.button_enable,
                    async () => await AskForPermission(false));
            }
            return false;
        }

        /// <summary>
        /// Returns without touching the singleton when permission is missing. Error means that
        /// handing over the view or adding the window threw.
        /// </summary>
        public static ResultCode Show(AndroidYouTubePlayer.YouTubePlayerView youTubePlayerView)
        {
            if (!HasPermission)
            {
                return ResultCode.DisplayOverOtherAppsPermissionDenied;
            }
            return Instance.SetYouTubePlayerView(youTubePlayerView) ? ResultCode.Success : ResultCode.Error;
        }

        /// <summary>
        /// The null-conditional means that nothing happens if the manager was never created.
        /// </summary>
        public static void Hide()
            => instance?.RemoveFromWindow();

        // Contracts

        public bool OnTouch(View v, MotionEvent motionEvent)
        {
            // Uses raw screen coordinates because the toolbar moves with the window, so
            // view-relative positions would shift under the finger.
            switch (motionEvent.Action)
            {
                case MotionEventActions.Down:
                    initialX = LayoutParams.X;
                    initialY = LayoutParams.Y;
                    initialTouchX = motionEvent.RawX;
                    initialTouchY = motionEvent.RawY;
                    return true;
                case MotionEventActions.Move:
                    // Movement inside the click threshold is ignored so a tap does not nudge the
                    // window. Outside it, the window follows the total offset from the down point:
                    // start X 320, finger moved from raw 500 to 560, gives X 380.
                    if (!AndroidHelper.InClickThreshold(initialTouchX, initialTouchY, motionEvent.RawX, motionEvent.RawY))
                    {
                        LayoutParams.X = initialX + (int)(motionEvent.RawX - initialTouchX);
                        LayoutParams.Y = initialY + (int)(motionEvent.RawY - initialTouchY);
                        WindowManager.UpdateViewLayout(floatingView, LayoutParams);
                    }
                    return true;
                case MotionEventActions.Up:
                    // A tap is judged only by the distance between the down and up points, so a
                    // drag that ends back near its start also launches the now-playing screen.
                    if (AndroidHelper.InClickThreshold(initialTouchX, initialTouchY, motionEvent.RawX, motionEvent.RawY))
                    {
                        MainActivity.LaunchNowPlaying_PendingIntent();
                    }
                    return true;
            }
            // Any other action, such as Cancel, is reported as unhandled.
            return false;
        }

        // Implementations

        private static async Task<bool> AskForPermission(bool fromDialog)
        {
            var context = App.Instance.AppContext;
            // Opens the overlay permission settings page scoped to this app's package through a
            // package: URI.
            var intent = new Intent(Settings.ActionManageOverlayPermission);
            // http://stackoverflow.com/a/32631000
            var uri = Android.Net.Uri.FromParts("package", context.PackageName, null);
            intent.SetData(uri);
            try
            {
                // Awaits the settings activity returning, so the check below reflects the user's
                // choice.
                await ActivityBase.StartActivityForResult(intent);
            }
            catch (ActivityNotFoundException ex)
            {
                // Play Review build
                Logger.LogException(ex);
            }
            // An ActivityNotFoundException is only logged; the permission is read and logged
            // either way.
            bool granted = Settings.CanDrawOverlays(context);
            Logger.LogEvent("DrawingOverOtherAppsPermission",
                ("Source", fromDialog ? "Dialog" : "Toast"),
                ("Granted", $"{granted} ({Build.VERSION.SdkInt})"));
            return granted;
        }

        /// <summary>
        /// Returns false only if assigning the view or adding the window throws; on that path none
        /// of the controls are wired.
        /// </summary>
        private bool SetYouTubePlayerView(AndroidYouTubePlayer.YouTubePlayerView view)
        {
            try
            {
                // Ownership is assigned before the window add, so the container already holds the
                // player when it first appears.
                view.AssignOwnership(floatingView);
                // When the window is already shown, the call only reassigns the view, and the
                // window keeps its dragged position.
                if (!addedToWindow)
                {
                    // http://developer.android.com/reference/android/view/WindowManager.LayoutParams.html
                    // DO NOT reuse LayoutParams.
                    layoutParams = null;
                    WindowManager.AddView(floatingView, LayoutParams);
                    addedToWindow = true;
                }
            }
            catch (Exception ex)
            {
                // If AddView threw, addedToWindow stays false, so the next call tries the add
                // again.
                Logger.LogException(ex);
                return false;
            }
            // The custom UI is inflated and rewired on every successful call, and the lookups
            // below expect each of these ids in that layout.
            var androidFloatingView = view.InflateCustomPlayerUI(AndroidResource.Layout.CustomPlayerUI);
            var playerToolbar = androidFloatingView.FindViewById<View>(AndroidResource.Id.LayoutPlayerToolbar);
            playerToolbar.SetOnTouchListener(this); // Drag to move the window
            androidFloatingView.FindViewById<View>(AndroidResource.Id.TextVideoTitle).Visibility = ViewStates.Visible;
            var closeButton = androidFloatingView.FindViewById<View>(AndroidResource.Id.ButtonExit);
            closeButton.Visibility = ViewStates.Visible;
            closeButton.SetOnClickListener(closeListener);
            imagePlayPause = androidFloatingView.FindViewById<ImageView>(AndroidResource.Id.ButtonPlayPause);
            imagePlayPause.Visibility = ViewStates.Visible;
            imagePlayPause.SetOnClickListener(playPauseListener);
            var store = NowPlayingData.Store.Instance;
            // Unsubscribe first to prevent adding duplicated handler.
            store.PlaybackStatusChanged -= NowPlayingData_PlaybackStatusChanged;
            store.PlaybackStatusChanged += NowPlayingData_PlaybackStatusChanged;
            // Invoked directly once so the icon matches the current state at once; this relies on
            // imagePlayPause having been assigned just above.
            NowPlayingData_PlaybackStatusChanged(store, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Unsubscribes unconditionally, so calling it when nothing was shown only detaches the
        /// handler.
        /// </summary>
        private void RemoveFromWindow()
        {
            NowPlayingData.Store.Instance.PlaybackStatusChanged -= NowPlayingData_PlaybackStatusChanged;

            if (addedToWindow)
            {
                try
                {
                    // If RemoveView throws, addedToWindow stays true and LastFloatingClosedTime
                    // keeps its old value.
                    WindowManager.RemoveView(floatingView);
                    addedToWindow = false;
                    LastFloatingClosedTime = DateTimeOffset.UtcNow;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// The sender must be the NowPlayingData store, because the cast throws for anything else.
        /// </summary>
        private void NowPlayingData_PlaybackStatusChanged(object sender, EventArgs e)
        {
            int resource = ((NowPlayingData) sender).IsPlayingState
                ? AndroidResource.Drawable.QuantumIcPause
                : AndroidResource.Drawable.QuantumIcPlayArrow;
            imagePlayPause.SetImageResource(resource);
        }

        #endregion Method

        #region Fields

        private readonly ViewGroup floatingView;
        private readonly GenericListener closeListener;
        private readonly GenericListener playPauseListener;

        private ImageView imagePlayPause;
        /// <summary>
        /// Tracks whether floatingView is currently in the window manager; it stops a second add
        /// and skips removal when nothing was added.
        /// </summary>
        private bool addedToWindow;

        private WindowManagerLayoutParams layoutParams;

        /// <summary>
        /// The window position and raw touch point captured on Down; Move and Up compute their
        /// offsets from these.
        /// </summary>
        private int initialX;
        private int initialY;
        private float initialTouchX;
        private float initialTouchY;

        private IWindowManager cacheWindowManager;

        #endregion Fields
    }
}

/*
 * Shared base for screens. Its static helpers act only through the current ActivityBase, and they
 * refuse when that screen is not running. Permission requests and started activities become
 * awaitable tasks through static task sources, which the Android result callbacks complete on
 * whichever ActivityBase receives them. OnCreate looks up the now-playing views and wires their
 * handlers. OnEnterRunning subscribes to the shared NowPlayingData store and syncs the sheet, and
 * OnExitRunning unsubscribes. The sheet's expanded or collapsed state picks the holder that
 * receives the YouTube player view.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidYouTubePlayer;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using ActionMode = AndroidX.AppCompat.View.ActionMode;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Music.D;

/// <summary>
/// The chrome every screen shares: toolbar, floating button, the now-playing sheet (peek, track
/// with its controls, queue) that snackbars anchor on, and the ad holders. A screen is running
/// between OnEnterRunning and OnExitRunning.
/// </summary>
public abstract class ActivityBase : ProjectableActivity
{
    /// <summary>
    /// The only value. Passing it makes TryGetIfCurrentAndRunning skip the IsRunning test, while
    /// null keeps that test.
    /// </summary>
    public enum OverriddenActivityStateChecks
    {
        /// <summary>
        /// Being the current activity is enough; it need not be running.
        /// </summary>
        IsCurrent,
    }

    /// <summary>
    /// These request codes let the result callbacks match only the requests made here. The two must
    /// stay distinct, or each callback would complete the other's task.
    /// </summary>
    private const int PermissionRequestCode = 1;
    private const int ActivityRequestCode = 2;
    /// <summary>
    /// Static so that one screen can start a request and any ActivityBase receiving the callback
    /// can complete it. It holds at most one pending request, the newest.
    /// </summary>
    private static TaskCompletionSource<bool?> permissionTcs;
    /// <summary>
    /// Always completed with null, so it signals only that the started screen returned and carries
    /// no result data.
    /// </summary>
    private static TaskCompletionSource<object> activityResultTcs;

    /// <summary>
    /// The sheet's behavior. Its state changes recompute where the player view goes, and its lock
    /// flag is kept equal to the drag layout's.
    /// </summary>
    private NowPlayingSheetBehavior sheetBehavior;
    private NowPlayingDragLayout dragLayout;
    /// <summary>
    /// These containers receive the YouTube player view in SetBigView and SetSmallView, and
    /// AssignOwnership moves the view between them.
    /// </summary>
    private ViewGroup youTubeBigHolder;
    private ViewGroup youTubeSmallHolder;
    private TextView peekTitle;
    private TextView trackTitle;
    private TextView trackSubtitle;
    private ImageView peekPlayPause;
    private ImageView trackPlayPause;

    /// <summary>
    /// Raised after base handling on each configuration change delivered to this screen.
    /// </summary>
    public event EventHandler ConfigurationChanged;

    /// <summary>
    /// Created in OnCreate, and given the screen's destroy and running transitions. The static
    /// ShowAd reaches it only through the current running screen.
    /// </summary>
    public AdManager AdManager { get; private set; }

    /// <summary>
    /// Set and cleared by the support action mode callbacks. It is null when no mode is open, so
    /// FinishActionMode then does nothing.
    /// </summary>
    public ActionMode ActionMode { get; private set; }

    /// <summary>
    /// Null when the layout has no view with the fab id, because this lookup has no null-forgiving
    /// operator.
    /// </summary>
    public FloatingActionButton FabNullable { get; set; }

    public Toolbar Toolbar { get; private set; }

    /// <summary>
    /// The now-playing sheet; snackbars are made on it so the sheet and the floating button move
    /// with them.
    /// </summary>
    public ViewGroup BottomSheetLayout { get; private set; }

    /// <summary>
    /// OnCreate sets this layout as content. It must contain the toolbar, the sheet, the drag
    /// layout, both holders and the now-playing controls, since OnCreate dereferences each lookup
    /// directly.
    /// </summary>
    protected abstract int LayoutId { get; }

    /// <summary>
    /// Screens that return false never show the now-playing sheet.
    /// </summary>
    protected virtual bool IsPeekVisible => true;

    /// <summary>
    /// The current activity must be an ActivityBase, and the given one when check is set; unless
    /// the checks are overridden it must also be running.
    /// </summary>
    public static bool TryGetIfCurrentAndRunning(string caller, out ActivityBase activityBase, Activity check = null, OverriddenActivityStateChecks? overriddenActivityStateChecks = null)
    {
        // A current activity that is not an ActivityBase casts to null, so the call fails and
        // logs.
        activityBase = App.Instance.CurrentActivity as ActivityBase;
        if (activityBase != null && (check == null || check == activityBase) &&
            (overriddenActivityStateChecks == OverriddenActivityStateChecks.IsCurrent || activityBase.IsRunning))
        {
            return true;
        }

        // On failure, the log records the caller and the simple name of whatever activity is
        // current, which may be none.
        Logger.LogDebug_Silence(nameof(TryGetIfCurrentAndRunning), $"{caller}: {App.Instance.CurrentActivity?.GetSimpleName()}");
        activityBase = null;
        return false;
    }

    public static bool ExecuteIfCurrentAndRunning(string caller, Action<ActivityBase> action, Activity check = null)
    {
        if (!TryGetIfCurrentAndRunning(caller, out var activityBase, check))
        {
            return false;
        }

        action(activityBase);
        return true;
    }

    /// <summary>
    /// Checks against the application context, so no screen is needed.
    /// </summary>
    public static bool IsPermissionGranted(string permission) =>
        ContextCompat.CheckSelfPermission(App.Instance.AppContext, permission) == Permission.Granted;

    /// <summary>
    /// True when granted, false when refused or when the user did not ask (then no prompt shows),
    /// null when no screen can ask.
    /// </summary>
    public static async Task<bool?> RequestPermission(string permission, bool fromUser)
    {
        // Checked first, so an already granted permission returns true even with no screen and
        // with fromUser false.
        if (IsPermissionGranted(permission))
        {
            return true;
        }

        if (!fromUser)
        {
            return false;
        }

        if (!TryGetIfCurrentAndRunning(nameof(RequestPermission), out var activityBase))
        {
            return null;
        }

        // A request still waiting gets no answer; only the newest one is answered.
        permissionTcs?.TrySetResult(null);
        // Assigned to both the local and the static field. The awaited local keeps this call on
        // its own task even after a newer request replaces the field.
        var tcs = permissionTcs = new TaskCompletionSource<bool?>();
        ActivityCompat.RequestPermissions(activityBase, new[] { permission }, PermissionRequestCode);
        // Completes in OnRequestPermissionsResult, or with null when a newer request supersedes
        // it.
        return await tcs.Task;
    }

    /// <summary>
    /// Completes when the started screen returns, or at once when no screen can start it.
    /// </summary>
    public static async Task StartActivityForResult(Intent intent)
    {
        if (!TryGetIfCurrentAndRunning(nameof(StartActivityForResult), out var activityBase))
        {
            return;
        }

        // An earlier waiter completes now, returning as though its started screen had come back.
        activityResultTcs?.TrySetResult(null);
        var tcs = activityResultTcs = new TaskCompletionSource<object>();
        activityBase.StartActivityForResult(intent, ActivityRequestCode);
        // The result code and data are dropped, so callers learn only that the screen returned.
        await tcs.Task;
    }

    public static Task<AdResult> ShowInterstitialAd() => ShowAd(nameof(ShowInterstitialAd), m => m.ShowInterstitialAd());

    public static Task<AdResult> ShowBeforePlayInterstitialAd() => ShowAd(nameof(ShowBeforePlayInterstitialAd), m => m.ShowBeforePlayInterstitialAd());

    public static Task<AdResult> ShowRewardedAd() => ShowAd(nameof(ShowRewardedAd), m => m.ShowRewardedAd());

    /// <summary>
    /// Expands the sheet on the track; lockScreen also locks it against drags until unlocked.
    /// </summary>
    public static void FullyShowNowPlaying(bool lockScreen) =>
        ExecuteIfCurrentAndRunning(nameof(FullyShowNowPlaying), a => a.ShowNowPlaying(lockScreen));

    /// <summary>
    /// Without a current running screen, the ad helpers complete at once with NothingShown.
    /// </summary>
    private static Task<AdResult> ShowAd(string caller, Func<AdManager, Task<AdResult>> show) =>
        TryGetIfCurrentAndRunning(caller, out var activityBase) ? show(activityBase.AdManager) : Task.FromResult(AdResult.NothingShown);

    public void FinishActionMode() => ActionMode?.Finish();

    public override void OnSupportActionModeStarted(ActionMode mode)
    {
        base.OnSupportActionModeStarted(mode);
        ActionMode = mode;
    }

    public override void OnSupportActionModeFinished(ActionMode mode)
    {
        base.OnSupportActionModeFinished(mode);
        ActionMode = null;
    }

    public override void OnConfigurationChanged(Configuration newConfig)
    {
        base.OnConfigurationChanged(newConfig);
        ConfigurationChanged?.Invoke(this, EventArgs.Empty);
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
    {
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        if (requestCode == PermissionRequestCode)
        {
            // Only the first grant is read, matching the single permission requested. An empty
            // array, which Android gives when the request is interrupted, yields null.
            permissionTcs?.TrySetResult(grantResults.Length > 0 ? grantResults[0] == Permission.Granted : null);
        }
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent? data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        if (requestCode == ActivityRequestCode)
        {
            activityResultTcs?.TrySetResult(null);
        }
    }

    /// <summary>
    /// Back first collapses an expanded sheet.
    /// </summary>
    public override void OnBackPressed()
    {
        // Only a visible, expanded sheet consumes Back. A hidden or collapsed sheet lets normal
        // back handling run.
        if (BottomSheetLayout.Visibility == ViewStates.Visible && sheetBehavior.State == BottomSheetBehavior.StateExpanded)
        {
            sheetBehavior.State = BottomSheetBehavior.StateCollapsed;
            return;
        }

        base.OnBackPressed();
    }

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        SetContentView(LayoutId);
        // Insets are applied to the content root so the whole layout is padded for edge-to-edge
        // drawing.
        ViewCompat.SetOnApplyWindowInsetsListener(FindViewById(global::Android.Resource.Id.Content)!, ApplyEdgeToEdgePadding.Instance);

        Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar)!;
        SetSupportActionBar(Toolbar);
        FabNullable = FindViewById<FloatingActionButton>(Resource.Id.fab);
        AdManager = new AdManager(this);

        // The sheet stays hidden until OnEnterRunning knows whether the queue holds anything.
        BottomSheetLayout = FindViewById<ViewGroup>(Resource.Id.bottomSheetNowPlaying)!;
        BottomSheetLayout.Visibility = ViewStates.Gone;
        sheetBehavior = NowPlayingSheetBehavior.From(BottomSheetLayout);
        // Every state change of the sheet recomputes the now-playing view state, so the player can
        // move between the big and small holders.
        sheetBehavior.StateChanged += (s, e) => SetNowPlayingViewState();
        // A touch on the locked sheet and a touch on the locked drag layout both show the same
        // unlock prompt.
        sheetBehavior.TouchedWhileLockActivated += (s, e) => ShowUnlockPrompt();
        dragLayout = BottomSheetLayout.FindViewById<NowPlayingDragLayout>(Resource.Id.nowPlayingDragLayout)!;
        // The drag layout is given the sheet's behavior so the two can work together during drags.
        dragLayout.NowPlayingSheetBehavior = sheetBehavior;
        dragLayout.TouchedWhileLockActivated += (s, e) => ShowUnlockPrompt();

        youTubeBigHolder = FindViewById<ViewGroup>(Resource.Id.nowPlayingYouTubeBigHolder)!;
        youTubeSmallHolder = FindViewById<ViewGroup>(Resource.Id.nowPlayingYouTubeSmallHolder)!;
        peekTitle = FindViewById<TextView>(Resource.Id.nowPlayingPeekTitle)!;
        trackTitle = FindViewById<TextView>(Resource.Id.nowPlayingTitle)!;
        trackSubtitle = FindViewById<TextView>(Resource.Id.nowPlayingSubtitle)!;
        peekPlayPause = FindViewById<ImageView>(Resource.Id.nowPlayingPeekPlayPause)!;
        trackPlayPause = FindViewById<ImageView>(Resource.Id.nowPlayingPlayPause)!;

        FindViewById(Resource.Id.nowPlayingPeekLayout)!.Click += (s, e) => OnNowPlayingPeekClick();
        // These handlers call the shared store, not this screen, so they control global playback.
        peekPlayPause.Click += async (s, e) => await NowPlayingData.Store.Instance.PlayPause();
        trackPlayPause.Click += async (s, e) => await NowPlayingData.Store.Instance.PlayPause();
        FindViewById(Resource.Id.nowPlayingPrevious)!.Click += async (s, e) => await NowPlayingData.Store.Instance.PlayPreviousOrSeekToStart();
        FindViewById(Resource.Id.nowPlayingNext)!.Click += async (s, e) => await NowPlayingData.Store.Instance.PlayNext();
    }

    protected override void OnDestroy()
    {
        AdManager.OnDestroy();
        base.OnDestroy();
    }

    protected override void OnEnterRunning()
    {
        if (IsPeekVisible)
        {
            // Only screens that show the sheet put the queue fragment into its frame.
            SupportFragmentManager.GetOrCreate(Resource.Id.nowPlayingQueueFrameLayout, NowPlayingFragment.NewInstance);
        }

        // Added here and removed in OnExitRunning, so a paused screen follows no playback.
        var data = NowPlayingData.Store.Instance;
        data.PlayQueueChanged += NowPlayingData_PlayQueueChanged;
        data.CurrentTrackChanged += NowPlayingData_CurrentTrackChanged;
        data.PlaybackStatusChanged += NowPlayingData_PlaybackStatusChanged;
        // Called once with false so that entering a screen syncs the sheet to the current queue
        // without expanding it.
        NowPlayingData_PlayQueueChanged(data, false);

        AdManager.OnEnterRunning();
    }

    protected override void OnExitRunning()
    {
        var data = NowPlayingData.Store.Instance;
        data.PlayQueueChanged -= NowPlayingData_PlayQueueChanged;
        data.CurrentTrackChanged -= NowPlayingData_CurrentTrackChanged;
        data.PlaybackStatusChanged -= NowPlayingData_PlaybackStatusChanged;

        AdManager.OnExitRunning();
    }

    /// <summary>
    /// The sheet shows while the queue holds songs; a track the user picked opens it fully.
    /// </summary>
    protected virtual void NowPlayingData_PlayQueueChanged(object sender, bool fullScreenRequested)
    {
        // For example, a queue of three songs on a screen with IsPeekVisible true gives visible.
        // An empty queue hides the sheet and resets it to collapsed, so it reappears collapsed.
        bool visible = IsPeekVisible && NowPlayingData.Store.Instance.PlayQueue.Count > 0;
        BottomSheetLayout.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        if (!visible)
        {
            sheetBehavior.State = BottomSheetBehavior.StateCollapsed;
        }
        else if (fullScreenRequested)
        {
            ShowNowPlaying(false);
        }

        // Texts, icons and the view state refresh in every branch, whether hidden, expanded or
        // unchanged.
        UpdateNowPlayingViews();
        SetNowPlayingViewState();
    }

    protected void OnNowPlayingPeekClick()
    {
        // The peek toggles the sheet. Any state other than expanded, including mid-drag, opens the
        // sheet.
        if (sheetBehavior.State == BottomSheetBehavior.StateExpanded)
        {
            sheetBehavior.State = BottomSheetBehavior.StateCollapsed;
        }
        else
        {
            ShowNowPlaying(false);
        }
    }

    protected void ShowNowPlaying(bool lockScreen)
    {
        sheetBehavior.State = BottomSheetBehavior.StateExpanded;
        // The queue slides away so the track shows.
        dragLayout.Close();
        // Both the behavior and the drag layout carry the lock flag, and the unlock prompt clears
        // both together, so they always agree.
        sheetBehavior.LockActivated = dragLayout.LockActivated = lockScreen;
    }

    /// <summary>
    /// The expanded sheet holds the big video spot, the collapsed one the small spot in its peek;
    /// mid-move or hidden it holds neither.
    /// </summary>
    protected override NowPlayingViewState GetNowPlayingViewStateInternal()
    {
        // A hidden sheet counts as unsettled, so neither holder receives the player.
        if (BottomSheetLayout.Visibility != ViewStates.Visible)
        {
            return NowPlayingViewState.Unsettled;
        }

        var state = sheetBehavior.State;
        // Dragging and settling states map to Unsettled, and only the two resting states place the
        // player.
        return state == BottomSheetBehavior.StateExpanded ? NowPlayingViewState.ShowBigView
            : state == BottomSheetBehavior.StateCollapsed ? NowPlayingViewState.ShowSmallView
            : NowPlayingViewState.Unsettled;
    }

    protected override ResultCode SetBigView(YouTubePlayerView view)
    {
        view.AssignOwnership(youTubeBigHolder);
        return ResultCode.Success;
    }

    protected override ResultCode SetSmallView(YouTubePlayerView view)
    {
        view.AssignOwnership(youTubeSmallHolder);
        return ResultCode.Success;
    }

    private void NowPlayingData_CurrentTrackChanged(object sender, (NowPlayingSongItem oldSong, NowPlayingSongItem newSong) e) => UpdateNowPlayingViews();

    private void NowPlayingData_PlaybackStatusChanged(object sender, EventArgs e) => UpdateNowPlayingViews();

    private void UpdateNowPlayingViews()
    {
        var data = NowPlayingData.Store.Instance;
        var track = data.CurrentTrack;
        // A null track clears both titles and the subtitle.
        peekTitle.Text = trackTitle.Text = track?.Name;
        trackSubtitle.Text = track?.ArtistAlbumOrUnknown;

        // One icon serves both buttons, chosen from the store's playing state: pause while
        // playing, play otherwise.
        var playPauseImage = data.IsPlayingState ? Resource.Drawable.exo_icon_pause : Resource.Drawable.exo_icon_play;
        peekPlayPause.SetImageResource(playPauseImage);
        trackPlayPause.SetImageResource(playPauseImage);
    }

    /// <summary>
    /// The snackbar's action button unlocks the sheet behavior and the drag layout together.
    /// </summary>
    private void ShowUnlockPrompt() =>
        OneShotSnackbar.Instance.Show(AppResource.String.screen_unlock_message, Snackbar.LengthLong,
            (AppResource.String.snackbar_button_unlock, () => sheetBehavior.LockActivated = dragLayout.LockActivated = false));
}

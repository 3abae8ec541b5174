/*
 * Hosts a YouTube player view in either a big or a small layout and tracks which one applies.
 * OnResume and OnPause flip a running flag, recompute the now-playing view state and raise
 * NowPlayingViewStateChanged when it differs from the last one. Subclasses decide the mode and
 * place the view. OnEnterRunning runs only after content data has loaded while the activity is
 * still in the foreground, and OnExitRunning runs on pause only if it did.
 */
using System;
using System.Threading.Tasks;
using AndroidYouTubePlayer;
using AndroidX.AppCompat.App;

namespace Music.D;

public abstract class ProjectableActivity : AppCompatActivity
{
    protected enum NowPlayingViewState
    {
        Unsettled,
        ShowBigView,
        ShowSmallView,
        Paused
    }

    /// <summary>
    /// Last state announced through the event; starts as Unsettled, the enum's default value.
    /// </summary>
    private NowPlayingViewState nowPlayingViewState;
    private bool activityRunning;
    private bool runningRegistered;

    public event EventHandler NowPlayingViewStateChanged;

    /// <summary>
    /// True between OnEnterRunning and OnExitRunning.
    /// </summary>
    protected bool IsRunning => runningRegistered;

    protected abstract void OnEnterRunning();

    protected abstract void OnExitRunning();

    protected abstract ResultCode SetBigView(YouTubePlayerView view);
    protected abstract ResultCode SetSmallView(YouTubePlayerView view);

    protected abstract NowPlayingViewState GetNowPlayingViewStateInternal();

    /// <summary>
    /// Paused and Unsettled return an error code without touching the view; only the big and small
    /// states hand it to the subclass.
    /// </summary>
    public ResultCode SetYouTubePlayerView(YouTubePlayerView view)
    {
        ResultCode result;
        switch (GetNowPlayingViewState())
        {
            case NowPlayingViewState.Paused:
                result = ResultCode.YouTubeProjector_Paused;
                break;
            case NowPlayingViewState.ShowBigView:
                result = SetBigView(view);
                break;
            case NowPlayingViewState.ShowSmallView:
                result = SetSmallView(view);
                break;
            default:
                result = ResultCode.YouTubeProjector_Unsettled;
                break;
        }
        return result;
    }

    protected override async void OnResume()
    {
        base.OnResume();

        activityRunning = true;
        SetNowPlayingViewState();

        // OnPause can run while this await is pending; activityRunning is checked again afterwards
        // so OnEnterRunning is skipped if the screen has already left the foreground, and
        // runningRegistered so a second resume in the meantime does not enter it twice.
        await ContentRefresher.Instance.LoadAllData();

        if (activityRunning && !runningRegistered)
        {
            runningRegistered = true;
            OnEnterRunning();
        }
    }

    protected override void OnPause()
    {
        base.OnPause();

        activityRunning = false;
        SetNowPlayingViewState();

        if (runningRegistered)
        {
            runningRegistered = false;
            OnExitRunning();
        }
    }

    /// <summary>
    /// For big or small, the state is read again after one yield and that later value is stored.
    /// The event fires only on change, so two pauses in a row raise it once.
    /// </summary>
    protected async void SetNowPlayingViewState()
    {
        var viewState = GetNowPlayingViewState();
        if (viewState == NowPlayingViewState.ShowBigView ||
            viewState == NowPlayingViewState.ShowSmallView)
        {
            await Task.Yield();
            viewState = GetNowPlayingViewState();
        }

        if (viewState != nowPlayingViewState)
        {
            nowPlayingViewState = viewState;
            NowPlayingViewStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Outside the foreground this is always Paused, whatever the subclass would report.
    /// </summary>
    private NowPlayingViewState GetNowPlayingViewState()
    {
        return activityRunning ? GetNowPlayingViewStateInternal() : NowPlayingViewState.Paused;
    }
}

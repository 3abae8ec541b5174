/*
 * Creates a YouTube player view on the app context and hands it out with its player only after the
 * player reports ready. Create runs the private constructor, which starts initialization with this
 * object as the init listener. OnInitSuccess stores the player and registers this object as its
 * event listener, and OnReady then completes the task that Create awaits. Only readiness matters;
 * every other player event is ignored.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using Com.Pierfrancescosoffritti.Androidyoutubeplayer.Player;
using Com.Pierfrancescosoffritti.Androidyoutubeplayer.Player.Listeners;

namespace Music.Droid
{
    public class YouTubePlayerViewManager
        : Java.Lang.Object,
          IYouTubePlayerInitListener, IYouTubePlayerListener
    {
        // Public

        public static async Task<YouTubePlayerViewManager> Create()
        {
            var instance = new YouTubePlayerViewManager();
            // If OnReady never arrives, this await never completes and Create never returns.
            await instance.playerReady.Task;
            return instance;
        }

        public void Release()
        {
            YouTubePlayerView.Release();
        }

        public YouTubePlayerView YouTubePlayerView { get; }

        public IYouTubePlayer YouTubePlayer { get; private set; }

        // Contracts

        public void OnInitSuccess(IYouTubePlayer p0)
        {
            // OnReady is a player-listener callback, so it can only reach this object through the
            // AddListener call here.
            YouTubePlayer = p0;
            p0.AddListener(this);
        }

        // Implementations

        private YouTubePlayerViewManager()
        {
            YouTubePlayerView = new YouTubePlayerView(App.Instance.AppContext);
            YouTubePlayerView.Initialize(this, true);
        }

        /// <summary>
        /// Completed by the first OnReady; Create awaits it.
        /// </summary>
        private readonly TaskCompletionSource<object> playerReady = new TaskCompletionSource<object>();

        public void OnReady() // Initialization to load the video finished
        {
            try
            {
                // A repeated OnReady finds the task already completed, so SetResult throws
                // InvalidOperationException. TrySetResult is then a no-op, and the repeat is only
                // logged.
                playerReady.SetResult(null);
            }
            catch (System.InvalidOperationException x)
            {
                playerReady.TrySetResult(null);
                Logger.LogException(x);
            }
        }

        // Unneeded Contracts

        public void OnVideoId(string p0) { }
        public void OnStateChange(PlayerConstants.PlayerState state) { }
        public void OnApiChange() { }
        public void OnCurrentSecond(float p0) { }
        public void OnError(PlayerConstants.PlayerError p0) { }
        public void OnPlaybackQualityChange(PlayerConstants.PlaybackQuality p0) { }
        public void OnPlaybackRateChange(PlayerConstants.PlaybackRate p0) { }
        public void OnVideoDuration(float p0) { }
        public void OnVideoLoadedFraction(float p0) { }
    }
}

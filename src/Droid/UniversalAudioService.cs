/*
 * Plays the current song through one of two backends: an ExoPlayer instance for ordinary URLs, or
 * an embedded YouTube player shown by a projector. currentFile.IsYouTube picks the backend. Play
 * sets currentFile, pushes metadata to the media session, stops the other backend and starts the
 * chosen one. Pause, Seek, Stop, volume and the position properties dispatch on the same flag.
 * Both players report back through listener callbacks on this class, which turn their states into
 * media-session playback states and raise finished or failed events. Audio focus is requested only
 * on the ExoPlayer path, and focus changes pause, resume or duck playback.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.Media.Session;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Extractor;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.EventArguments;
using Com.Pierfrancescosoffritti.Androidyoutubeplayer;
using Com.Pierfrancescosoffritti.Androidyoutubeplayer.Player;
using Com.Pierfrancescosoffritti.Androidyoutubeplayer.Player.Listeners;
using Exception = System.Exception;

namespace Music.Droid
{
    [Service]
    [IntentFilter(new[] { "com.xamarin.action.PLAY", "com.xamarin.action.PAUSE", "com.xamarin.action.NEXT", "com.xamarin.action.PREVIOUS", "com.xamarin.action.TOGGLEFAVORITE" })]
    public class UniversalAudioService : MediaServiceBase, IPlayerEventListener, IYouTubePlayerListener, AudioManager.IOnAudioFocusChangeListener
    {
        // Both backends share this field. UpdateSessionManagerMetadata compares it against a
        // snapshot taken before an await to detect a song change.
        private volatile NowPlayingSongItem currentFile;
        // Ordinal of the last YouTube state recorded by OnStateChange, null until the first one.
        // Resume and PauseWithoutStopForeground check it against Unstarted.
        private int? currentYouTubePlayerState;

        private AndroidBroadcastReceiver audioBecomingNoisyReceiver;
        private Com.Google.Android.Exoplayer2.SimpleExoPlayer mediaPlayer;

        // Built once by RequestAudioFocus. If building throws it stays null, and the stream-based
        // focus overloads are used instead.
        private AudioFocusRequestClass focusRequest;
        private volatile bool focusRequestIntialized;
        // Set by a transient focus loss while playing or by a Delayed focus result; the next Gain
        // callback resumes playback and clears it.
        private volatile bool resumeOnFocusGain;

        private YouTubePlayerViewManager youTubePlayerViewManager;
        // Normally reached through the YouTubeProjector property, which creates it on first use.
        private volatile YouTubeProjector backingYouTubeProjector;
        // Written by the YouTube listener callbacks, in seconds; the loaded fraction is expected
        // in 0..1.
        private float currentYouTubePosition, currentYouTubeDuration, currentYouTubeLoadedFraction;

        /// <summary>mediaPlayer.PlaybackState == IPlayer.StateEnded はSeekが絡むと時には複数回同一TrackでStateEndedが来ることがあるのでその対策をする必要がある。
        /// 複数StateEndedに対処しないと二曲移動することになる。ここ参照 https://github.com/google/ExoPlayer/issues/3904 </summary>
        private IMediaFile mediaPlayerStateEndedMediaFile;

        // YouTube positions are float seconds and ExoPlayer positions are milliseconds. Negatives
        // are clamped to zero, and with no ExoPlayer yet the result is zero.
        public override TimeSpan Position
        {
            get
            {
                if (IsYouTube)
                    return TimeSpan.FromSeconds(Math.Max(0, currentYouTubePosition));

                return TimeSpan.FromMilliseconds(Math.Max(0, mediaPlayer?.CurrentPosition ?? 0));
            }
        }

        // Same clamping and units as Position; before the player knows the length, this yields
        // zero rather than a negative span.
        public override TimeSpan Duration
        {
            get
            {
                if (IsYouTube)
                    return TimeSpan.FromSeconds(Math.Max(0, currentYouTubeDuration));

                return TimeSpan.FromMilliseconds(Math.Max(0, mediaPlayer?.Duration ?? 0));
            }
        }

        public override TimeSpan Buffered
        {
            get
            {
                if (IsYouTube)
                {
                    // A fraction outside (0, 1] or a non-positive duration gives zero. For
                    // example, a fraction of 0.25 on a 200 s video gives 50 s buffered.
                    if (currentYouTubeLoadedFraction <= 0 || currentYouTubeLoadedFraction > 1 || currentYouTubeDuration <= 0)
                        return TimeSpan.Zero;

                    return TimeSpan.FromSeconds(currentYouTubeLoadedFraction * currentYouTubeDuration);
                }

                return TimeSpan.FromMilliseconds(Math.Max(0, mediaPlayer?.BufferedPosition ?? 0));
            }
        }

        // With no current file this is false, so the ExoPlayer branches are taken.
        public bool IsYouTube => currentFile?.IsYouTube ?? false;

        // Set only after a backend has been told to load the URL; a failed YouTube readiness check
        // leaves the previous value.
        public string PlayingUrl { get; private set; }

        // 使用時に作成する
        private YouTubeProjector YouTubeProjector => backingYouTubeProjector = backingYouTubeProjector ?? new YouTubeProjector(this);

        public static async Task<UniversalAudioService> GetInstance()
        {
            // Awaits the service instance exposed by the media manager's audio player; the cast
            // expects an AudioPlayerBase of this service type.
            return await ((AudioPlayerBase<UniversalAudioService>)CrossMediaManager.Current.AudioPlayer).Service;
        }

        public override async Task Play(IMediaFile mediaFile = null)
        {
            // The noisy-audio receiver is registered on the first Play and pauses playback when
            // the broadcast arrives, for example when headphones are unplugged.
            if (audioBecomingNoisyReceiver == null)
            {
                audioBecomingNoisyReceiver = new AndroidBroadcastReceiver(new[] { "android.media.AUDIO_BECOMING_NOISY" }, App.Instance.AppContext);
                audioBecomingNoisyReceiver.Recieved += (s, e) => Pause();
            }

            if (mediaFile != null)
            {
                // Both the reference and the URL (compared case-insensitively) must match. An
                // equal URL on a different item, or any state other than paused or playing, goes
                // through the full load below.
                if (!string.IsNullOrEmpty(currentFile?.Url) && !string.IsNullOrEmpty(mediaFile?.Url) && string.Equals(currentFile.Url, mediaFile.Url, StringComparison.OrdinalIgnoreCase) && currentFile == mediaFile && (MediaPlayerState == PlaybackStateCompat.StatePaused || MediaPlayerState == PlaybackStateCompat.StatePlaying))
                {
                    // 一時停止中・再生中に同じ曲がPlay入ったらResume扱いする
                    Resume();
                    return;
                }
                // 新しい曲だったときだけcurrentFileをいじる
                currentFile = (NowPlayingSongItem)mediaFile;
            }

            // Play() with no argument replays the existing currentFile. A missing URL is logged
            // and returns without touching either player.
            var url = currentFile?.Url;
            if (string.IsNullOrEmpty(url))
            {
                Logger.LogExpectedError("MediaFileNull", "UniversalAudioService.Play" + (currentFile == null ? " (CurrentFileNull)" : string.Empty));
                return;
            }

            // The metadata update is async void and is not awaited; the cover art arrives later.
            SessionManager.EnsureMediaSessionActive();
            UpdateSessionManagerMetadata();

            if (IsYouTube)
            {
                // 前のmediaPlayerを止める
                mediaPlayer?.RemoveListener(this);
                mediaPlayer?.Stop();

                // If the screen is off, there is no connectivity or the projector cannot show the
                // view, the failure is reported and Play returns with ExoPlayer already stopped.
                if (!await EnsureYouTubePlayerReady_NotifyIfFailed())
                    return;

                // Removing before adding keeps a single registration of this listener across
                // repeated plays.
                youTubePlayerViewManager.YouTubePlayer.RemoveListener(this);
                youTubePlayerViewManager.YouTubePlayer.AddListener(this);
                // YouTube playback gives up audio focus, so focus callbacks no longer drive this
                // path.
                AbandonAudioFocus();
                youTubePlayerViewManager.YouTubePlayer.LoadVideo(url, 0);
                PlayingUrl = url;
            }
            else
            {
                // currentFileが普通のファイルならYouTubeの再生を止める
                youTubePlayerViewManager?.YouTubePlayer.RemoveListener(this);
                youTubePlayerViewManager?.YouTubePlayer.Pause();
                YouTubeProjector.Hide();

                // One ExoPlayer is created and reused for every later song until OnDestroy.
                if (mediaPlayer == null)
                    mediaPlayer = ExoPlayerFactory.NewSimpleInstance(ApplicationContext, new DefaultTrackSelector());
                mediaPlayer.RemoveListener(this);
                mediaPlayer.AddListener(this);

                // Builds an extractor source for the URL, with a user agent derived from the
                // application name.
                var mediaSource = new ExtractorMediaSource.Factory(new DefaultDataSourceFactory(ApplicationContext, Com.Google.Android.Exoplayer2.Util.Util.GetUserAgent(this, ApplicationInfo.Name))).CreateMediaSource(AndroidHelper.ParseUriNullable(url));
                mediaPlayer.Prepare(mediaSource);
                PlayingUrl = url;

                // Playback starts when focus is granted or the request threw (null). On Failed it
                // stays prepared but idle. On Delayed, resumeOnFocusGain is set so that a later
                // Gain calls Resume.
                var focus = RequestAudioFocus();
                if (focus == null || focus == true)
                    mediaPlayer.PlayWhenReady = true;
            }
        }

        // async void: callers do not wait for the YouTube readiness check, and a failure there is
        // reported through MediaFailed.
        public async void Resume()
        {
            if (IsYouTube)
            {
                if (await EnsureYouTubePlayerReady_NotifyIfFailed())
                {
                    youTubePlayerViewManager.YouTubePlayer.Play();
                    // While the YouTube player is still Unstarted, the session is told it is
                    // playing, with the current position, right here.
                    if (currentYouTubePlayerState == PlayerConstants.PlayerState.Unstarted.Ordinal())
                        SessionManager.UpdatePlaybackState((int)Android.Support.V4.Media.Session.PlaybackStateCompat.StatePlaying, (int)Position.TotalSeconds);
                }
            }
            else
            {
                if (mediaPlayer != null)
                    mediaPlayer.PlayWhenReady = true;
            }
        }

        // YouTube takes float seconds and ExoPlayer milliseconds; with no player, nothing happens.
        public override void Seek(TimeSpan position)
        {
            if (IsYouTube)
                youTubePlayerViewManager?.YouTubePlayer.SeekTo((float)position.TotalSeconds);
            else
                mediaPlayer?.SeekTo((long)position.TotalMilliseconds);
        }

        // Audio-focus loss uses this variant so the foreground state is kept; Pause adds the
        // foreground stop.
        public void PauseWithoutStopForeground()
        {
            if (IsYouTube)
            {
                youTubePlayerViewManager?.YouTubePlayer.Pause();
                if (currentYouTubePlayerState == PlayerConstants.PlayerState.Unstarted.Ordinal())
                    SessionManager.UpdatePlaybackState((int)Android.Support.V4.Media.Session.PlaybackStateCompat.StatePaused, (int)Position.TotalSeconds);
            }
            else
            {
                if (mediaPlayer != null)
                    mediaPlayer.PlayWhenReady = false;
            }
        }

        public override void Pause()
        {
            PauseWithoutStopForeground();
            ((MediaNotificationManagerImpl)CrossMediaManager.Current.MediaNotificationManager).StopForegroundWakeWifi(false);
        }

        // The YouTube path only pauses and hides the projector, keeping the player for reuse;
        // ExoPlayer is stopped but not released.
        public override void Stop()
        {
            if (IsYouTube)
            {
                youTubePlayerViewManager?.YouTubePlayer.Pause();
                YouTubeProjector.Hide();
            }
            else
            {
                if (mediaPlayer != null)
                    mediaPlayer.Stop();
            }
        }

        public override void SetVolume(float leftVolume, float rightVolume)
        {
            if (IsYouTube)
                youTubePlayerViewManager?.YouTubePlayer.SetVolume((int)(leftVolume * 100));
            else
            {
                if (mediaPlayer != null)
                    mediaPlayer.Volume = leftVolume;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Both backends are released here, since either may have been used in the session.
            {
                // The fields are nulled after release, so later null-conditional calls on them
                // become no-ops.
                youTubePlayerViewManager?.YouTubePlayer.RemoveListener(this);
                youTubePlayerViewManager?.Release();
                youTubePlayerViewManager = null;
                // Hidden through the backing field, so teardown never creates a projector just to
                // hide it.
                backingYouTubeProjector?.Hide();
            }
            {
                mediaPlayer?.RemoveListener(this);
                mediaPlayer?.Release();
                mediaPlayer = null;
            }
        }

        public async void OnPlayerError(ExoPlaybackException e)
        {
            // ConnectivityStateチェックは重いので HttpDataSourceHttpDataSourceException: Unable to connect to ... のときだけ実行したい
            var exception = e as Exception;
            // Any error while reading SourceException is ignored, and the ExoPlaybackException
            // itself is used.
            try { exception = e.SourceException ?? exception; }
            catch { }
            // When that check finds the device offline, the error becomes a NoConnectivity result
            // exception; otherwise the unwrapped exception's message is reported.
            if (exception is HttpDataSourceHttpDataSourceException && (exception as HttpDataSourceHttpDataSourceException)?.Message?.ContainsIgnoreCase("Unable to connect to") == true && await ConnectivityHelper.Instance.GetConnectivityState(false) == ConnectivityState.Offline)
                exception = new OperationResultException(ResultCode.NoConnectivity);

            OnMediaFailed(new MediaFailedEventArgs(exception.Message, exception));
        }

        public void OnPlayerStateChanged(bool playWhenReady, int state)
        {
            Logger.ShowSelfhostToast($"OnStateChange {state}");

            // Tracks which file last ended. The first StateEnded for a file raises MediaFinished.
            // A further StateEnded for the same file, with no other state in between, is ignored.
            // Any non-ended state clears the record.
            var previous = mediaPlayerStateEndedMediaFile;
            mediaPlayerStateEndedMediaFile = state == Com.Google.Android.Exoplayer2.IPlayer.StateEnded ? currentFile : null;
            if (state == Com.Google.Android.Exoplayer2.IPlayer.StateEnded)
            {
                if (previous != currentFile)
                {
                    OnMediaFinished(new MediaFinishedEventArgs(currentFile));
                    return;
                }
            }
            else
            {
                // Ended states never update the session; all other states are mapped by
                // GetCompatValueByMediaPlayerState.
                var playbackState = GetCompatValueByMediaPlayerState(playWhenReady, state);
                SessionManager.UpdatePlaybackState(playbackState, (int)Position.TotalSeconds);
            }
        }

        public void OnLoadingChanged(bool isLoading)
        { }

        public void OnPlaybackParametersChanged(Com.Google.Android.Exoplayer2.PlaybackParameters p0)
        { }

        public void OnPositionDiscontinuity(int p0)
        { }

        public void OnRepeatModeChanged(int p0)
        { }

        public void OnSeekProcessed()
        { }

        public void OnShuffleModeEnabledChanged(bool p0)
        { }

        public void OnTimelineChanged(Timeline p0, Java.Lang.Object p1, int p2)
        { }

        public void OnTracksChanged(TrackGroupArray p0, TrackSelectionArray p1)
        { }

        public async void OnError(PlayerConstants.PlayerError p0)
        {
            Logger.ShowSelfhostToast($"OnError {p0}");
            // Any YouTube player error is reported as NoConnectivity when offline, otherwise as a
            // plain exception carrying the error's name.
            var exception = await ConnectivityHelper.Instance.GetConnectivityState(false) == ConnectivityState.Offline ? new OperationResultException(ResultCode.NoConnectivity) : new Exception(p0.ToString());
            OnMediaFailed(new MediaFailedEventArgs(exception.Message, exception));
        }

        public void OnStateChange(PlayerConstants.PlayerState state)
        {
            var stateOrdinal = state.Ordinal();
            if (stateOrdinal == PlayerConstants.PlayerState.Paused.Ordinal() && App.Instance.AppLifecycleTracker.IsActivityJustChanged)
            {
                // 画面の向きを変えたときにPause状態になってしまうことがあるので修正
                Logger.ShowSelfhostToast($"OnStateChange ActivityChanged");
                // This Paused state is neither recorded nor reported; the player is told to play
                // again.
                youTubePlayerViewManager?.YouTubePlayer?.Play();
                return;
            }

            Logger.ShowSelfhostToast($"OnStateChange {state}");
            // Recorded before dispatch so that Resume and PauseWithoutStopForeground can see an
            // Unstarted player.
            currentYouTubePlayerState = stateOrdinal;

            if (stateOrdinal == PlayerConstants.PlayerState.Ended.Ordinal())
            {
                OnMediaFinished(new MediaFinishedEventArgs(currentFile));
            }
            else if (stateOrdinal == PlayerConstants.PlayerState.Unstarted.Ordinal())
            {
                // Unstarted is reported as playing at position 0. VideoCued gets no session update
                // at all.
                SessionManager.UpdatePlaybackState((int)PlaybackStateCompat.StatePlaying, 0);
            }
            else if (stateOrdinal != PlayerConstants.PlayerState.VideoCued.Ordinal())
            {
                var playbackState = GetCompatValueByYouTubePlayerState(state);
                SessionManager.UpdatePlaybackState(playbackState, (int)Position.TotalSeconds);
            }
        }

        public void OnCurrentSecond(float p0)
        {
            // The YouTube time callbacks only store values; the Position, Duration and Buffered
            // getters read them.
            currentYouTubePosition = p0;
        }

        public void OnVideoDuration(float p0)
        {
            currentYouTubeDuration = p0;
        }

        public void OnVideoLoadedFraction(float p0)
        {
            currentYouTubeLoadedFraction = p0;
        }

        public void OnApiChange()
        {
            Logger.ShowSelfhostToast("OnApiChange");
        }

        public void OnPlaybackQualityChange(PlayerConstants.PlaybackQuality p0)
        { }

        public void OnPlaybackRateChange(PlayerConstants.PlaybackRate p0)
        {
            Logger.ShowSelfhostToast($"OnPlaybackRateChange {p0}");
        }

        public void OnReady()
        {
            Logger.ShowSelfhostToast($"OnReady");
        }

        public void OnVideoId(string p0)
        {
            Logger.ShowSelfhostToast($"OnVideoId {p0}");
        }

        public void OnAudioFocusChange(AudioFocus focusChange)
        {
            switch (focusChange)
            {
                // Gain restores full volume and resumes only when a transient loss or a delayed
                // request set the flag.
                case AudioFocus.Gain:
                    if (resumeOnFocusGain)
                    {
                        resumeOnFocusGain = false;
                        Resume();
                    }
                    SetVolume(1, 1);
                    break;
                case AudioFocus.Loss:
                    // Clearing the flag on permanent loss keeps a later Gain from restarting
                    // playback.
                    resumeOnFocusGain = false;
                    PauseWithoutStopForeground();
                    break;
                case AudioFocus.LossTransient:
                    // Only playback that was actually running is marked for resumption.
                    if (MediaPlayerState == PlaybackStateCompat.StatePlaying)
                    {
                        resumeOnFocusGain = true;
                        PauseWithoutStopForeground();
                    }
                    break;
                case AudioFocus.LossTransientCanDuck:
                    // Ducking lowers volume to 20% until the next Gain restores it to full.
                    SetVolume(0.2f, 0.2f);
                    break;
            }
        }

        /// <returns>直ちに取得に成功したかを返す (例外時はnull)
        /// AudioFocusRequest.Granted 取得に成功した
        /// AudioFocusRequest.Failed フォーカス取得に失敗した (もう一つのアプリが優先度の高いフォーカスを獲得しているなど) ので再生待機する
        /// AudioFocusRequest.Delayed 将来フォーカスが獲得できる可能性があるので、獲得時に再生する</returns>
        private bool? RequestAudioFocus()
        {
            // The flag is set before building, so a failed build is never retried. focusRequest
            // then stays null and the stream-based overload is used.
            if (!focusRequestIntialized)
            {
                focusRequestIntialized = true;
                try
                {
                    var audioAttributes = new AudioAttributes.Builder()
                        .SetUsage(AudioUsageKind.Media)
                        .SetContentType(AudioContentType.Music)
                        .Build();
                    focusRequest = new AudioFocusRequestClass.Builder(AudioFocus.Gain)
                        .SetAudioAttributes(audioAttributes)
                        .SetAcceptsDelayedFocusGain(true)
                        .SetOnAudioFocusChangeListener(this)
                        .Build();
                }
                catch { }
            }

            try
            {
                var audioManager = App.Instance.GetService<AudioManager>(Context.AudioService);
                var result = focusRequest == null ? audioManager.RequestAudioFocus(this, Stream.Music, AudioFocus.Gain) : audioManager.RequestAudioFocus(focusRequest);

                // Granted and Failed clear resumeOnFocusGain, while Delayed sets it so the later
                // Gain callback starts playback. Only Granted returns true.
                if (result == AudioFocusRequest.Granted)
                    resumeOnFocusGain = false;
                else if (result == AudioFocusRequest.Failed)
                    resumeOnFocusGain = false;
                else if (result == AudioFocusRequest.Delayed)
                    resumeOnFocusGain = true;

                return result == AudioFocusRequest.Granted;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return null;
            }
        }

        private void AbandonAudioFocus()
        {
            try
            {
                var audioManager = App.Instance.GetService<AudioManager>(Context.AudioService);
                // Abandons in the same form used to request: with the listener when no request
                // object exists, otherwise with the request object.
                if (focusRequest == null)
                    audioManager.AbandonAudioFocus(this);
                else
                    audioManager.AbandonAudioFocusRequest(focusRequest);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        private static int GetCompatValueByMediaPlayerState(bool playWhenReady, int state)
        {
            // ExoPlayer's Ready state means playing or paused depending on playWhenReady; Idle
            // means stopped, and any other state maps to None.
            return state switch
            {
                Com.Google.Android.Exoplayer2.IPlayer.StateBuffering => (int)Android.Support.V4.Media.Session.PlaybackStateCompat.StateBuffering,
                Com.Google.Android.Exoplayer2.IPlayer.StateReady => playWhenReady ? (int)Android.Support.V4.Media.Session.PlaybackStateCompat.StatePlaying : (int)Android.Support.V4.Media.Session.PlaybackStateCompat.StatePaused,
                Com.Google.Android.Exoplayer2.IPlayer.StateIdle => (int)Android.Support.V4.Media.Session.PlaybackStateCompat.StateStopped,
                _ => (int)Android.Support.V4.Media.Session.PlaybackStateCompat.StateNone,
            };
        }

        private static int GetCompatValueByYouTubePlayerState(PlayerConstants.PlayerState state)
        {
            // Compared by ordinal; anything other than Buffering, Playing or Paused maps to None.
            var stateOrdinal = state.Ordinal();
            if (stateOrdinal == PlayerConstants.PlayerState.Buffering.Ordinal())
                return (int)PlaybackStateCompat.StateBuffering;
            if (stateOrdinal == PlayerConstants.PlayerState.Playing.Ordinal())
                return (int)PlaybackStateCompat.StatePlaying;
            if (stateOrdinal == PlayerConstants.PlayerState.Paused.Ordinal())
                return (int)PlaybackStateCompat.StatePaused;
            else
                return (int)PlaybackStateCompat.StateNone;
        }

        private async Task<bool> EnsureYouTubePlayerReady_NotifyIfFailed()
        {
            var result = await EnsureYouTubePlayerReady_Impl();
            // On failure, also raises MediaFailed and puts the session into the error state at
            // position 0.
            if (result != ResultCode.Success)
            {
                var e = new OperationResultException(result);
                OnMediaFailed(new MediaFailedEventArgs(e.ToString(), e));
                SessionManager.UpdatePlaybackState((int)PlaybackStateCompat.StateError, 0);
            }

            return result == ResultCode.Success;
        }

        private async Task<ResultCode> EnsureYouTubePlayerReady_Impl()
        {
            // Checks run in order: the screen must be on, connectivity is checked only when no
            // manager exists yet, and the projector's show result is returned.
            if (!await ScreenManager.Instance.IsScreenOn(true))
                return ResultCode.YouTubeScreenOff;

            if (youTubePlayerViewManager == null)
            {
                if (await ConnectivityHelper.Instance.GetConnectivityState(true) != ConnectivityState.Online)
                    return ResultCode.NoConnectivity;

                // Created once and reused afterwards, so later calls skip the connectivity check.
                youTubePlayerViewManager = await YouTubePlayerViewManager.Create();
            }

            return await YouTubeProjector.Show(youTubePlayerViewManager.YouTubePlayerView, true);
        }

        // SessionManagerのメタデータ更新とCoverArtの取得だけなので失敗したとしても致命的ではない
        private async void UpdateSessionManagerMetadata()
        {
            // Snapshots currentFile before awaiting the cover art; if another song started
            // meanwhile, the stale metadata is dropped.
            var currentMediaFileSeen = currentFile;
            if (currentMediaFileSeen != null)
            {
                var bitmap = await ImageHelper.CreateAvartarBitmap(currentMediaFileSeen.CoverArtUriLarge);
                if (currentMediaFileSeen == currentFile)
                {
                    try { SessionManager.UpdateMetadata(currentMediaFileSeen.Name, currentMediaFileSeen.ArtistOrUnknown, currentMediaFileSeen.Album, bitmap); }
                    catch (Exception e) { Logger.LogException(e); }
                }
            }
        }
    }
}

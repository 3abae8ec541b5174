/*
 * Drives one music playback pipeline that switches between an ExoPlayer instance for streamed,
 * Drive or device files and an embedded YouTube player for YouTube items. It reports every state,
 * position and metadata change to a MediaSessionManager. Play, Pause, SeekTo and Stop route to
 * whichever backend the current file needs and shut the other one down. The player callbacks then
 * turn backend states into MediaPlayerStatus values and raise MediaFinished or MediaFailed. Guid
 * sessions order the async steps: a running Play blocks Pause, a stale YouTube readiness wait
 * skips its action, and newer position loops or pause handlers make older ones stop. Callbacks
 * from the backend that isn't current are treated as stale and shut that backend down.
 */
using Android.Content;

using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Audio;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Text;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Video;

using AndroidYouTubePlayer;

using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Android.Util;

namespace Music.D
{
	/// <summary>
	/// Derives from Java.Lang.Object so the same instance can be registered as a Java listener on
	/// both ExoPlayer and the YouTube player.
	/// </summary>
	public class AudioPlayer : Java.Lang.Object, IPlaybackManager, IPlayer.IListener, IYouTubePlayerListener
	{
		/// <summary>
		/// Integer state codes that ExoPlayer passes to OnPlayerStateChanged for idle, buffering,
		/// ready and ended.
		/// </summary>
		private const int StateIdle = 1;
		private const int StateBuffering = 2;
		private const int StateReady = 3;
		private const int StateEnded = 4;

		private readonly MediaSessionManager sessionManager;
		private NowPlayingSongItem currentFile;
		/// <summary>
		/// Remember which file last reached the ended or paused state. Play compares against them
		/// to choose between restarting, resuming or loading afresh, and OnPlayerStateChanged uses
		/// the ended one to drop a repeated ended report.
		/// </summary>
		private IMediaFile stateEndedFile, statePausedFile;

		/// <summary>
		/// Set only while Play runs. Its Guid lets async continuations detect that a newer Play has
		/// started, and its flag lets IsYouTube and IsExo reflect the requested backend before
		/// currentFile is switched.
		/// </summary>
		private (Guid id, bool isYouTube)? currentPlaySession;
		/// <summary>
		/// Stamped by each HandleUnexpectedPaused run, so an older run's retry loop sees a newer
		/// one and stops.
		/// </summary>
		private Guid currentHandleUnexpectedPausedSession;

		private SimpleExoPlayer? mediaPlayer;

		/// <summary>
		/// Times of the last pause request and the last YouTube LoadVideo, with
		/// DateTimeOffset.MinValue meaning none pending. The pause time separates requested pauses
		/// from unexpected ones, and the play time measures start latency.
		/// </summary>
		private DateTimeOffset youTubePauseRequested = DateTimeOffset.MinValue;
		private DateTimeOffset youTubePlayRequestedTime = DateTimeOffset.MinValue;

		private IYouTubePlayer? youTubePlayer;
		/// <summary>
		/// The creation task is kept, not just its result, so concurrent callers await the same
		/// view manager instead of creating a second one.
		/// </summary>
		private Task<YouTubePlayerViewManager?>? youTubePlayerViewManagerTask;

		private YouTubeProjector? youTubeProjector;
		/// <summary>
		/// Tracks whether the last LoadVideo has reached Playing yet. OnStateChange uses
		/// PlayNotStarted to ignore the Unstarted and Paused reports that arrive before a start.
		/// </summary>
		private YouTubePlayState youTubePlayState = YouTubePlayState.ErrorOrStopped;

		private ExoPlayingState? exoPlayingState;
		private YouTubePlayingState? youTubePlayingState;

		/// <summary>
		/// Stamped by each call to OnStateChanged_UpdatePlayingStatePeriodically, so only the
		/// newest position loop keeps running.
		/// </summary>
		private Guid currentStateChangedSession;

		public AudioPlayer(MediaSessionManager sessionManager)
		{
			this.sessionManager = sessionManager;

			// Status and playing events come from the session manager and are re-raised with this
			// player as the sender.
			this.sessionManager.StatusChanged += (s, e) => StatusChanged?.Invoke(this, e);
			this.sessionManager.PlayingChanged += (s, e) => PlayingChanged?.Invoke(this, e);
		}
		#region IPlaybackManager

		public event EventHandler<MediaPlayerStatus>? StatusChanged;
		public event EventHandler<PlayingEventArgs>? PlayingChanged;
		public event EventHandler<IMediaFile>? MediaFinished;
		public event EventHandler<MediaFailedEventArgs>? MediaFailed;

		public MediaPlayerStatus Status => sessionManager.MediaPlayerState;
		/// <summary>
		/// Both flags look at the current file and at the in-progress play session. While switching
		/// from a YouTube item to a local file, or the other way, both can be true at once.
		/// </summary>
		public bool IsYouTube => (currentFile?.IsYouTube ?? false) || currentPlaySession?.isYouTube == true;
		public bool IsExo => currentFile?.IsYouTube == false || currentPlaySession?.isYouTube == false;

		/// <summary>
		/// Created lazily on first use, which can be from DeactivateYouTube.
		/// </summary>
		private YouTubeProjector YouTubeProjector =>
			youTubeProjector ?? (youTubeProjector = new YouTubeProjector(this));

		public async Task Play(bool fromUser, IMediaFile file)
		{
			string? mediaFileUrl = file?.Url;
			// A file with a null or empty Url is rejected before the media session is touched. A
			// file that isn't a NowPlayingSongItem fails at the cast below.
			if (string.IsNullOrEmpty(mediaFileUrl)) throw new ArgumentNullException(nameof(file));

			await sessionManager.EnsureMediaSessionActive();

			NowPlayingSongItem mediaFile = (NowPlayingSongItem)file!;
			// Each call gets a new session id. It stays in currentPlaySession only until this call
			// finishes.
			var session = Guid.NewGuid();

			currentPlaySession = (session, mediaFile.IsYouTube);
			try
			{
				// Same file object and same URL: the last reported state decides whether to
				// restart, resume, leave it alone or load again.
				if (currentFile == mediaFile && mediaFileUrl.EqualsIgnoreCase(currentFile?.Url))
				{
					var currentPos = sessionManager.PositionMsec;
					var duration = sessionManager.DurationMsec;
					// The log string is for diagnostics only. Example: at 178000 of 180000 ms the
					// gap is 2000, which is at most 3000, so it reads "PositionEnded False"; at
					// position 0 it reads "PositionZero".
					var log = currentPos > 0 && duration >= currentPos && (Math.Abs(duration - currentPos) <= 3000) ? $"PositionEnded {currentPos == duration}" : (currentPos == 0 ? "PositionZero" : "PositionMiddle");

					// Ended and not stopped: SeekTo(0, true) replays from the start without
					// reloading the source.
					if (mediaFile == stateEndedFile && Status != MediaPlayerStatus.Stopped)
					{
						Logger.LogEvent(nameof(AudioPlayer), ($"PlaySameFile_SeekZero", $"State: {Status} {log}"));
						SeekTo(0, true);
						return;
					}
					else if (Status == MediaPlayerStatus.Paused && mediaFile == statePausedFile)
					{
						Logger.LogEvent(nameof(AudioPlayer), ($"PlaySameFile_Resume", $"State: {Status} {log}"));
						if (mediaFile.IsYouTube) await ResumeYouTube("Paused", mediaFile, session, fromUser ? YouTubeShowOptions.OnPlay_ShowPermissionOrPromotionalToast | YouTubeShowOptions.FromUser_LaunchActivityIfFailed : YouTubeShowOptions.None);
						else mediaPlayer!.PlayWhenReady = true;
						return;
					}
					else if (Status == MediaPlayerStatus.Playing)
					{
						Logger.LogEvent(nameof(AudioPlayer), ($"PlaySameFile_DoNothing", $"State: {Status} {log}"));
						return;
					}
					else if (Status == MediaPlayerStatus.Loading)
					{
						// While loading, play is issued again so a load that was paused or is
						// still buffering goes on. YouTube goes through ResumeYouTube so the
						// player view is made ready and shown.
						Logger.LogEvent(nameof(AudioPlayer), ($"PlaySameFile_DoNothing", $"State: {Status} {log}"));
						if (mediaFile.IsYouTube) await ResumeYouTube("Buffering", mediaFile, session, fromUser ? YouTubeShowOptions.OnPlay_ShowPermissionOrPromotionalToast | YouTubeShowOptions.FromUser_LaunchActivityIfFailed : YouTubeShowOptions.None);
						else mediaPlayer!.PlayWhenReady = true;
						return;
					}

					// Any other state, such as Stopped or a pause recorded for a different file,
					// falls through to a full reload.
					Logger.LogEvent(nameof(AudioPlayer), ($"PlaySameFile_FreshPlay", $"State: {Status} {log}"));
				}

				// Loading is reported before either backend starts, so the session shows the
				// request at once.
				sessionManager.UpdatePlaybackState(MediaPlayerStatus.Loading);

				// A request time that is still set means the previous YouTube load never reached
				// Playing or an error. It is logged as canceled, with its latency bucketed by 2000
				// ms.
				if (youTubePlayRequestedTime != DateTimeOffset.MinValue)
				{
					var latency = (DateTimeOffset.UtcNow - youTubePlayRequestedTime).TotalMilliseconds;
					youTubePlayRequestedTime = DateTimeOffset.MinValue;
					Logger.LogEvent(nameof(AudioPlayer), ($"__State_PlayCanceled__", CommonUtilities.GetNumberBucket(latency, 2_000)));
				}

				if (mediaFile.IsYouTube)
				{
					// The ExoPlayer is stopped first, so its later callbacks find a YouTube item
					// current and are ignored.
					DeactivateExoPlayer();

					// The load runs only after the YouTube player is ready, and only if this Play
					// is still the current session. If a newer Play has started, nothing is loaded
					// here.
					await EnsureYouTubePlayerReady_Then(nameof(Play), mediaFile, fromUser ? YouTubeShowOptions.OnPlay_ShowPermissionOrPromotionalToast : YouTubeShowOptions.None, session, () =>
					{
						SetNewCurrentFileAndUpdateMetadata(mediaFile);
						youTubePlayState = YouTubePlayState.PlayNotStarted;
						youTubePlayRequestedTime = DateTimeOffset.UtcNow;
						Logger.ShowDebugToast("__play()__", false);
						youTubePlayer!.LoadVideo(mediaFileUrl);
					});
				}
				else
				{
					Context context = App.Instance.AppContext;

					DeactivateYouTube();

					if (mediaPlayer == null)
					{
						// The ExoPlayer is built once and reused; later plays only prepare a new
						// source on it.
						mediaPlayer = new SimpleExoPlayer.Builder(context).Build()!;
						mediaPlayer.AddListener(this);

						AudioAttributes audioAttributes = new AudioAttributes.Builder()
							.SetUsage(C.UsageMedia)!
							.SetContentType(C.AudioContentTypeMusic)!
							.Build()!;
						// Passing true lets ExoPlayer manage audio focus itself for these media
						// and music attributes.
						mediaPlayer.SetAudioAttributes(audioAttributes, true);
					}
					// The HTTP source uses 8-second connect and read timeouts and follows
					// redirects between http and https.
					IHttpDataSource.IFactory? httpDataFactory =
						new DefaultHttpDataSource.Factory()!
							.SetUserAgent(Com.Google.Android.Exoplayer2.Util.Util.GetUserAgent(context, string.Empty))!
							.SetConnectTimeoutMs(8000)!
							.SetReadTimeoutMs(8000)!
							.SetAllowCrossProtocolRedirects(true)!;
					// Google Drive files are played from a rewritten URL, with an Authorization
					// header carrying the bearer value.
					if (GoogleDriveStorageProvider.TryGetUrlAndBearer(mediaFileUrl, out var googleDriveUrl, out var bearer))
					{
						mediaFileUrl = googleDriveUrl;
						httpDataFactory = httpDataFactory!.SetDefaultRequestProperties(new Dictionary<string, string> { { "Authorization", bearer } })!;
					}

					IMediaSource? mediaSource = new ProgressiveMediaSource.Factory(new DefaultDataSourceFactory(context, (ITransferListener?)null, httpDataFactory))
						.CreateMediaSource(MediaItem.FromUri(AndroidHelper.ParseUriNullable(mediaFileUrl)!)!)!;
					// currentFile is switched before Prepare, so state callbacks from the new
					// source see the new file.
					SetNewCurrentFileAndUpdateMetadata(mediaFile);

					mediaPlayer.Prepare(mediaSource);

					mediaPlayer.PlayWhenReady = true;
				}
			}
			finally
			{
				// Only this call's own session is cleared; a newer Play may have replaced it while
				// this one awaited.
				if (currentPlaySession?.id == session) currentPlaySession = null;
			}
		}

		/// <summary>
		/// A readiness failure code is returned as it is. On success the action runs only when the
		/// given session equals the current play session. A null session matches only when no Play
		/// is running, so background resumes never act during a Play. A mismatch returns
		/// SessionRace.
		/// </summary>
		private async Task<ResultCode> EnsureYouTubePlayerReady_Then(string caller, IMediaFile? fileToNotifyIfFailedOrNull, YouTubeShowOptions showOptions, Guid? sessionToEnsureNullable, Action action)
		{
			var code = await EnsureYouTubePlayerReady(fileToNotifyIfFailedOrNull, showOptions);
			if (code != ResultCode.Success) return code;

			if (sessionToEnsureNullable == currentPlaySession?.id)
			{
				action();
				return ResultCode.Success;
			}

			Logger.LogEvent(nameof(AudioPlayer), ($"PlayRace", $"{caller} YouTube: True Session: {currentPlaySession.HasValue}"));
			return ResultCode.SessionRace;
		}

		/// <summary>
		/// Runs as async void. It pushes metadata without art at once, then loads the cover art and
		/// pushes it only if currentFile is still the same. A slow bitmap for an old song therefore
		/// never replaces a newer song's metadata.
		/// </summary>
		private async void SetNewCurrentFileAndUpdateMetadata(IMediaFile? mediaFile)
		{
			currentFile = (NowPlayingSongItem?)mediaFile;

			var seenCurrentFile = currentFile;
			sessionManager.UpdateMetadata(seenCurrentFile, null);

			var coverArtBitmap = await ImageHelper.CreateAvartarBitmap(seenCurrentFile.CoverArtUri);
			if (coverArtBitmap != null && seenCurrentFile == currentFile) sessionManager.UpdateMetadata(seenCurrentFile, coverArtBitmap);
		}

		/// <summary>
		/// Pauses with stopForeground set to true. Returns false when a Play is in progress.
		/// </summary>
		public Task<bool> PauseYouTubeWhenScreenOff() => Pause("ScreenOff", true);
		public async Task<bool> ResumeYouTubeWhenScreenOn()
		{
			// The current file is passed on, so a readiness failure raises MediaFailed for it.
			// Returns true only if the player was ready and play was issued.
			if (currentFile != null)
				return await ResumeYouTube("ScreenOn", currentFile, null, YouTubeShowOptions.None) == ResultCode.Success;

			return false;
		}

		/// <summary>
		/// Reports Loading at once, then calls Play on the YouTube player once it is ready. Inside
		/// the action, Loading is set again if the load hasn't started yet or a pause was reported
		/// meanwhile.
		/// </summary>
		private Task<ResultCode> ResumeYouTube(string caller, IMediaFile? fileToNotifyIfFailedOrNull, Guid? sessionToEnsureNullable, YouTubeShowOptions showOptions)
		{
			sessionManager.UpdatePlaybackState(MediaPlayerStatus.Loading);
			return EnsureYouTubePlayerReady_Then("Resume (" + caller + ")", fileToNotifyIfFailedOrNull, showOptions, sessionToEnsureNullable, () =>
			{
				if (youTubePlayState == YouTubePlayState.PlayNotStarted || Status == MediaPlayerStatus.Paused) sessionManager.UpdatePlaybackState(MediaPlayerStatus.Loading);
				youTubePlayer?.Play();
			});
		}

		/// <summary>
		/// Public entry point with the parameters swapped. It forwards to the private overload and
		/// exposes its result only as a plain Task.
		/// </summary>
		public Task Pause(bool stopForeground, string caller) => Pause(caller, stopForeground);
		private async Task<bool> Pause(string caller, bool stopForeground)
		{
			// While a Play is in progress, the pause request is dropped and false is returned.
			if (currentPlaySession != null)
			{
				Logger.LogEvent(nameof(AudioPlayer), ($"PlayRace", $"Pause ({caller}) YouTube: {IsYouTube} Session: True"));
				return false;
			}

			if (stopForeground) await sessionManager.StopForeground_Wake_Wifi(false);

			if (IsYouTube) Logger.ShowDebugToast($"__pause()__{youTubePlayState}__", false);

			// Recorded so the Paused report this call causes is seen as requested by
			// HandleUnexpectedPaused.
			youTubePauseRequested = DateTimeOffset.UtcNow;
			youTubePlayer?.Pause();

			// For a YouTube item still loading, Paused and the paused file are set directly. A
			// later Play of the same file then takes the resume path.
			if ((currentFile?.IsYouTube ?? false) && Status == MediaPlayerStatus.Loading)
			{
				sessionManager.UpdatePlaybackState(MediaPlayerStatus.Paused);
				statePausedFile = currentFile;
			}

			// Both backends are paused whichever one is current; ExoPlayer pauses by clearing
			// PlayWhenReady.
			if (mediaPlayer != null)
			{
				mediaPlayer.PlayWhenReady = false;
			}

			return true;
		}

		public void SeekTo(int seconds, bool play)
		{
			var time = CommonUtilities.FromSeconds_NormalizedToNonNegativeSeconds(seconds);
			// The session position is updated before the backend seeks, so the shown position
			// moves at once.
			sessionManager.UpdatePositionAndBuffered(position: time);

			// With no current file neither branch runs, and a backend that doesn't exist yet is
			// skipped.
			if (currentFile?.IsYouTube ?? false)
			{
				if (youTubePlayer != null)
				{
					// YouTube seeks take whole seconds and ExoPlayer seeks take milliseconds; for
					// example, 95 s becomes 95 for YouTube and 95000 for ExoPlayer.
					youTubePlayer.SeekTo((int)time.TotalSeconds);
					if (play) youTubePlayer.Play();
				}
			}
			else if (currentFile?.IsYouTube == false)
			{
				if (mediaPlayer != null)
				{
					mediaPlayer.SeekTo((long)time.TotalMilliseconds);
					if (play) mediaPlayer.PlayWhenReady = true;
				}
			}
		}

		public void Stop()
		{
			// Clearing the session first makes a pending YouTube readiness wait from a Play see a
			// mismatch and skip its load.
			currentPlaySession = null;
			DeactivateYouTube();
			DeactivateExoPlayer();
		}
		#endregion

		#region ExoPlayer IPlayer.IListener
		public async void OnPlayerError(PlaybackException? e)
		{
			Exception exception = e!;
			// Source, renderer and unexpected errors are unwrapped to their inner exception, so
			// the messages and type checks below see the real cause.
			if (exception is ExoPlaybackException exoException)
			{
				if (exoException.Type == ExoPlaybackException.TypeSource) exception = exoException.SourceException;
				else if (exoException.Type == ExoPlaybackException.TypeRenderer) exception = exoException.RendererException;
				else if (exoException.Type == ExoPlaybackException.TypeUnexpected) exception = exoException.UnexpectedException;
			}

			Logger.ShowDebugToast("OnPlayerError: " + exception.Message, false);

			// An ExoPlayer error while a YouTube item is current is stale: ExoPlayer is stopped
			// and nothing is reported.
			if (IfYouTubeThenDeactivateExo()) return;

			var file = currentFile;
			if (file == null)
			{
				Logger.LogEvent(nameof(AudioPlayer), ($"MediaRace_AudioService", $"OnPlayerError CurrentFileNull"));
				return;
			}

			// Clearing both markers makes a later Play of the same file reload instead of seeking
			// or resuming.
			stateEndedFile = statePausedFile = null;

			// An HTTP failure while offline is reported as NoConnectivity. HTTP 401 and 404
			// responses get their own result codes.
			if (exception is IHttpDataSource.HttpDataSourceException && await ConnectivityHelper.Instance.GetConnectivityState(false) == ConnectivityState.Offline)
				exception = new OperationResultException(ResultCode.NoConnectivity);

			if (exception is IHttpDataSource.InvalidResponseCodeException responseCodeException)
			{
				if (responseCodeException.ResponseCode == 401) exception = new OperationResultException(ResultCode.Unauthorized_401);
				else if (responseCodeException.ResponseCode == 404) exception = new OperationResultException(ResultCode.NotFound_404);
			}

			RaiseOnMediaFailedThenStateStopped(exception, file);

			// When the setting is on, an on-device file that no extractor could read is uploaded
			// in the background along with the error; the upload isn't awaited.
			if (AppSettingsData.Store.Instance.AppConfig.UploadDeviceSongFailureEnabled && file.IsOnDevice
				&& (exception.Message?.ContainsIgnoreCase("None of the available extractors") ?? false))
			{
				CommonUtilities.FireAndForget(AndroidHelper.UploadDeviceSong(exception, file));
			}
		}

		public void OnPlayerStateChanged(bool playWhenReady, int state)
		{
			// A state change while a YouTube item is current is stale, so it only stops ExoPlayer.
			if (IfYouTubeThenDeactivateExo()) return;

			var file = currentFile;
			if (file == null)
			{
				Logger.LogEvent(nameof(AudioPlayer), ($"MediaRace_AudioService", $"OnPlayerStateChanged CurrentFileNull"));
				return;
			}

			Logger.ShowDebugToast($"OnPlayerStateChanged: {state}", false);

			// The previous ended file is kept so that a second Ended report for the same file
			// doesn't raise MediaFinished twice.
			var previousEndedFile = stateEndedFile;
			stateEndedFile = state == StateEnded ? file : null;
			// Buffering or ready with PlayWhenReady false counts as paused for the same-file
			// resume in Play.
			statePausedFile = (state == StateBuffering || state == StateReady) && !playWhenReady ? file : null;

			if (state == StateEnded)
			{
				// Ended is reported as Playing or Paused according to PlayWhenReady, not as
				// Stopped. MediaFinished then lets the owner move on.
				sessionManager.UpdatePlaybackState(playWhenReady ? MediaPlayerStatus.Playing : MediaPlayerStatus.Paused);
				if (previousEndedFile != file) MediaFinished?.Invoke(this, file);
				else Logger.LogEvent(nameof(AudioPlayer), ($"MediaRace_AudioService", $"SecondStateEnded PlayWhenReady: {playWhenReady}"));
			}
			else
			{
				var compatState = GetCompatValueByMediaPlayerState(playWhenReady, state);
				sessionManager.UpdatePlaybackState(compatState);
			}

			// Each state change restarts the position loop; the ExoPlayingState wrapper is created
			// once and reused.
			OnStateChanged_UpdatePlayingStatePeriodically(exoPlayingState ??= new ExoPlayingState(this));
		}

		/// <summary>
		/// Buffering becomes Loading when it will play and Paused otherwise. Ready becomes Playing
		/// or Paused by the same test. Idle and any other code become Stopped.
		/// </summary>
		private static MediaPlayerStatus GetCompatValueByMediaPlayerState(bool playWhenReady, int state)
		{
			switch (state)
			{
				case StateBuffering:
					return playWhenReady ? MediaPlayerStatus.Loading : MediaPlayerStatus.Paused;
				case StateReady:
					return playWhenReady ? MediaPlayerStatus.Playing : MediaPlayerStatus.Paused;
				case StateIdle:
					return MediaPlayerStatus.Stopped;
				default:
					return MediaPlayerStatus.Stopped;
			}
		}
		#endregion

		#region YouTube Lib IYouTubePlayerListener
		public async void OnError(YouTubePlayerConstants.PlayerError error)
		{
			Logger.ShowDebugToast($"OnError: {error}", false);

			// Any error ends the current load attempt, so the play state and request time are
			// reset and the latency is logged before checking which backend is current.
			youTubePlayState = YouTubePlayState.ErrorOrStopped;

			var latency = (DateTimeOffset.UtcNow - youTubePlayRequestedTime).TotalMilliseconds;
			youTubePlayRequestedTime = DateTimeOffset.MinValue;
			Logger.LogEvent(nameof(AudioPlayer), ($"__State_PlayError__", CommonUtilities.GetNumberBucket(latency, 2_000)));

			// A YouTube error while a non-YouTube file is current is stale; it only deactivates
			// YouTube.
			if (IfExoThenDeactivateYouTube()) return;

			var file = currentFile;
			if (file == null)
			{
				Logger.LogEvent(nameof(AudioPlayer), ($"MediaRace_AudioService", $"OnError CurrentFileNull"));
				return;
			}

			stateEndedFile = statePausedFile = null;

			Exception e = new Exception(error.ToString());

			// Checks whether the song still exists. A definite no becomes YouTubeSongNotFound, and
			// an offline check becomes NoConnectivity. Otherwise the raw error text is kept, and
			// errors 150 and 5 also log the player origin, with slashes replaced by '|', and the
			// country code.
			var songExists = await YouTubeProvider.SongExists(file);
			if (songExists.Code == ResultCode.Success && !songExists.Result)
			{
				e = new OperationResultException(ResultCode.YouTubeSongNotFound);
				Logger.LogEvent_Message("YouTubeOnError", (e.Message, file.CreatedBy.ToString()));
			}
			else if (songExists.Code == ResultCode.NoConnectivity)
				e = new OperationResultException(ResultCode.NoConnectivity);
			else if (error == YouTubePlayerConstants.PlayerError.VideoNotPlayableInEmbeddedPlayer_150 || error == YouTubePlayerConstants.PlayerError.Html5PlayerError_5)
			{
				var origin = youTubePlayer?.GetPlayerOriginUrl().Replace('/', '|');
				var countryCode = PlatformUtilities.GetTwoLetterCountryCode();
				Logger.LogEvent_Message("YouTubeOnError", (origin, countryCode + " " + e.Message), ($"{file.CreatedBy} {e.Message} {origin}", countryCode + " " + file.UniqueId));
			}

			RaiseOnMediaFailedThenStateStopped(e, file);
		}

		public void OnStateChange(YouTubePlayerConstants.PlayerState state, IPlayerBridge bridge)
		{
			if (IfExoThenDeactivateYouTube()) return;

			var file = currentFile;
			if (file == null)
			{
				Logger.LogEvent(nameof(AudioPlayer), ($"MediaRace_AudioService", $"OnStateChange CurrentFileNull"));
				return;
			}

			Logger.ShowDebugToast($"OnStateChange: {state}", false);

			bool isEnded = state == YouTubePlayerConstants.PlayerState.Ended, isPaused = state == YouTubePlayerConstants.PlayerState.Paused;
			stateEndedFile = isEnded ? file : null;
			statePausedFile = isPaused ? file : null;

			// VideoCued is skipped and causes no status update.
			if (isEnded) MediaFinished?.Invoke(this, file);
			else if (state != YouTubePlayerConstants.PlayerState.VideoCued)
			{
				bool stateUnstarted = state == YouTubePlayerConstants.PlayerState.Unstarted;
				// Unstarted or Paused arriving before the first Playing are ignored, so the status
				// stays Loading. The return also skips the unexpected-pause check and the position
				// loop.
				if (youTubePlayState == YouTubePlayState.PlayNotStarted && (stateUnstarted || isPaused))
				{
					Logger.ShowDebugToast($"__{state}__{youTubePlayState}__", false);
					return;
				}

				if (stateUnstarted && youTubePlayState == YouTubePlayState.PlayStarted) Logger.LogDebugExpectedError(nameof(OnStateChange), "GotUnstartedAfterPlayStarted");
				var compatState = YouTubePlayerConstants.GetCompatValueByYouTubePlayerState(state);
				sessionManager.UpdatePlaybackState(compatState);

				// The first Playing after LoadVideo marks the play as started and logs the start
				// latency in 2000 ms buckets.
				if (youTubePlayState == YouTubePlayState.PlayNotStarted && compatState == MediaPlayerStatus.Playing)
				{
					youTubePlayState = YouTubePlayState.PlayStarted;
					var latency = (DateTimeOffset.UtcNow - youTubePlayRequestedTime).TotalMilliseconds;
					youTubePlayRequestedTime = DateTimeOffset.MinValue;
					Logger.LogEvent(nameof(AudioPlayer), ($"__State_PlayStarted__", CommonUtilities.GetNumberBucket(latency, 2_000)));
				}
			}

			// Every Paused report that gets this far is checked for whether it was requested.
			if (isPaused) HandleUnexpectedPaused(file);

			OnStateChanged_UpdatePlayingStatePeriodically(youTubePlayingState ??= new YouTubePlayingState(this, bridge));
		}

		/// <summary>
		/// A Paused report within 3000 ms of a pause request is expected and only logged.
		/// Otherwise, if the floating window closed, the activity changed or the app's foreground
		/// state changed within 3000 ms of the pause, the player is resumed.
		/// </summary>
		private async void HandleUnexpectedPaused(IMediaFile file)
		{
			var session = currentHandleUnexpectedPausedSession = Guid.NewGuid();
			var playSession = currentPlaySession;
			var pausedTime = DateTimeOffset.UtcNow;

			// With no recorded request the time is MinValue, so the difference is huge and fails
			// the 3000 ms test. The request time is consumed here, so it counts for one Paused
			// report only.
			var youTubeLatencyMsec = (pausedTime - youTubePauseRequested).TotalMilliseconds;
			var havePauseRequestInRange = youTubeLatencyMsec <= 3000;
			youTubePauseRequested = DateTimeOffset.MinValue;

			double? activityChangedMsecDiff = null, foregroundChangedMsecDiff = null, floatingClosedMsecDiff = null;
			string? autoResumeLog = null;
			bool played = false;

			if (!havePauseRequestInRange)
			{
				// Retries until a resume succeeds or races, about 3000 ms pass since the pause, or
				// the situation changes.
				for (int i = 1; ; i++)
				{
					bool? fixFloatingClosedMsecDiff = null, fixActivityChangedMsecDiff = null, fixForegroundChangedMsecDiff = null;

					// The checks short-circuit. Once one window matches, the later ones aren't
					// computed in that pass, and their flags stay null in the log.
					if ((fixFloatingClosedMsecDiff = Math.Abs((floatingClosedMsecDiff = (pausedTime - FloatingViewManager.Instance.LastFloatingClosedTime).TotalMilliseconds).Value) <= 3000) == true
						|| (fixActivityChangedMsecDiff = Math.Abs((activityChangedMsecDiff = (pausedTime - App.Instance.AppLifecycleTracker.LastActivityChangedTime).TotalMilliseconds).Value) <= 3000) == true
						|| (fixForegroundChangedMsecDiff = Math.Abs((foregroundChangedMsecDiff = (pausedTime - App.Instance.AppLifecycleTracker.LastForegroundChangedTime).TotalMilliseconds).Value) <= 3000) == true)
					{
						var showOptions = YouTubeShowOptions.None;
						// A pause right after the floating window closed is resumed without
						// showing the window again, when the setting allows.
						if (fixFloatingClosedMsecDiff == true && AppSettingsData.Store.Instance.AllowYouTubeFloatingOff()) showOptions = YouTubeShowOptions.FromAutoResume_DoNotShowFloating;
						autoResumeLog = $"({i}) Floating({fixFloatingClosedMsecDiff}) Activity({fixActivityChangedMsecDiff}) Foreground({fixForegroundChangedMsecDiff})";
						var resumeResult = await ResumeYouTube(nameof(HandleUnexpectedPaused), null, null, showOptions);
						// Success or SessionRace ends the loop; any other failure is retried.
						if (resumeResult == ResultCode.Success || resumeResult == ResultCode.SessionRace)
						{
							played = resumeResult == ResultCode.Success;
							break;
						}
					}

					// Passes start at roughly 0, 750, 1500 and 2250 ms after the pause. The check
					// after the fourth pass sees more than 3000 ms and stops.
					if ((DateTimeOffset.UtcNow - pausedTime).TotalMilliseconds > 3000) break;

					await Task.Delay(750);
					bool? fixFileChanged = null, fixSessionChanged = null, fixYouTubeSessionChanged = null;
					// Stops early if the status left Paused, the file changed, a newer pause
					// handler started, or a Play started or finished.
					if (Status != MediaPlayerStatus.Paused
					    || (fixFileChanged = currentFile != file) == true
					    || (fixSessionChanged = currentHandleUnexpectedPausedSession != session) == true
					    || (fixYouTubeSessionChanged = currentPlaySession != playSession) == true)
					{
						Logger.LogEvent_Message(nameof(HandleUnexpectedPaused), ($"Race", $"State: {Status} File: {fixFileChanged} Session: {fixSessionChanged} PlaySession: {fixYouTubeSessionChanged}"));
						break;
					}
				}
			}

			// One summary event records whether a pause request matched, the latency in 300 ms
			// buckets, the auto-resume result, each window offset as Before or After in 500 ms
			// buckets, and the floating permission.
			Logger.LogEvent(nameof(HandleUnexpectedPaused),
				($"Paused_PauseRequest_{Android.OS.Build.VERSION.SdkInt}", havePauseRequestInRange.ToString()),
				($"Paused_Latency", CommonUtilities.GetNumberBucket(youTubeLatencyMsec, 300)),
				($"AutoResume_{played}", autoResumeLog),
				($"Paused_{(floatingClosedMsecDiff >= 0 ? "After" : "Before")}FloatingClosed", floatingClosedMsecDiff == null ? null : CommonUtilities.GetNumberBucket(floatingClosedMsecDiff.Value, 500)),
				($"Paused_{(activityChangedMsecDiff >= 0 ? "After" : "Before")}ActivityChanged", activityChangedMsecDiff == null ? null : CommonUtilities.GetNumberBucket(activityChangedMsecDiff.Value, 500)),
				($"Paused_{(foregroundChangedMsecDiff >= 0 ? "After" : "Before")}ForegroundChanged", foregroundChangedMsecDiff == null ? null : CommonUtilities.GetNumberBucket(foregroundChangedMsecDiff.Value, 500)),
				($"Paused_Permission", FloatingViewManager.HasPermission.ToString()));
		}

		private async Task<ResultCode> EnsureYouTubePlayerReady(IMediaFile? fileToNotifyIfFailedOrNull, YouTubeShowOptions showOptions)
		{
			var code = await EnsureYouTubePlayerReady(showOptions);
			// Returns the same code, and also raises MediaFailed for the given file when readiness
			// fails.
			if (code != ResultCode.Success && fileToNotifyIfFailedOrNull != null) RaiseOnMediaFailedThenStateStopped(new OperationResultException(code), fileToNotifyIfFailedOrNull);
			return code;
		}
		private async Task<ResultCode> EnsureYouTubePlayerReady(YouTubeShowOptions showOptions)
		{
			// If the screen check fails, returns YouTubeScreenOff before creating or showing
			// anything.
			if (!await ScreenManager.Instance.IsScreenOnOrAllowScreenOff(true)) return ResultCode.YouTubeScreenOff;

			// The player is created once, and connectivity is required only for that creation. If
			// the task exists while the player is still null, another caller is mid-creation, and
			// this one awaits the same task.
			if (youTubePlayer == null)
			{
				Logger.ShowDebugToast("Initializing YouTubePlayer", false);
				if (await ConnectivityHelper.Instance.GetConnectivityState(true) != ConnectivityState.Online) return ResultCode.NoConnectivity;
				if (youTubePlayerViewManagerTask == null) youTubePlayerViewManagerTask = YouTubePlayerViewManager.Create();
				else Logger.LogEvent(nameof(AudioPlayer), ($"MediaRace_AudioService", $"EnsureYouTubePlayerReady"));

				youTubePlayer = (await youTubePlayerViewManagerTask!)!.YouTubePlayer;
				youTubePlayer!.AddListener(this);
			}

			// Auto-resume after the floating window closed skips showing the view when the setting
			// allows.
			if (showOptions.HasFlag(YouTubeShowOptions.FromAutoResume_DoNotShowFloating) && AppSettingsData.Store.Instance.AllowYouTubeFloatingOff()) return ResultCode.Success;

			var viewManager = (await youTubePlayerViewManagerTask)!;
			var projectorResult = await YouTubeProjector.ShowFromAudioService(viewManager.YouTubePlayerView!, showOptions);

			// In the foreground any projector result counts as success. In the background a
			// permission denial is expected and other failures are logged; the denial is accepted
			// when floating-off is allowed.
			if (App.Instance.AppLifecycleTracker.IsInForeground) projectorResult = ResultCode.Success;
			else
			{
				switch (projectorResult)
				{
					case ResultCode.Success:
					case ResultCode.DisplayOverOtherAppsPermissionDenied:
						break;
					default:
						Logger.LogDebugError(nameof(EnsureYouTubePlayerReady), projectorResult.ToString());
						break;
				}

				if (projectorResult == ResultCode.DisplayOverOtherAppsPermissionDenied && AppSettingsData.Store.Instance.AllowYouTubeFloatingOff()) projectorResult = ResultCode.Success;
			}

			return projectorResult;
		}

		/// <summary>
		/// Returns true when a YouTube item is current, after stopping ExoPlayer; callers then
		/// ignore the ExoPlayer callback.
		/// </summary>
		private bool IfYouTubeThenDeactivateExo()
		{
			if (IsYouTube)
			{
				DeactivateExoPlayer();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true when a non-YouTube file is current, after pausing and hiding YouTube;
		/// callers then ignore the YouTube callback.
		/// </summary>
		private bool IfExoThenDeactivateYouTube()
		{
			if (IsExo)
			{
				DeactivateYouTube();
				return true;
			}
			return false;
		}

		private void DeactivateExoPlayer()
		{
			// ExoPlayer is stopped and its PlayWhenReady cleared, but the instance is kept for the
			// next Play.
			if (mediaPlayer != null)
			{
				mediaPlayer.Stop();
				mediaPlayer.PlayWhenReady = false;
			}
		}

		private void DeactivateYouTube()
		{
			// Stamping the pause time marks the resulting Paused report as requested, so
			// HandleUnexpectedPaused doesn't resume it.
			youTubePauseRequested = DateTimeOffset.UtcNow;
			youTubePlayer?.Pause();
			YouTubeProjector.Hide();
		}

		private void RaiseOnMediaFailedThenStateStopped(Exception e, IMediaFile file)
		{
			// Stopped is reported before MediaFailed is raised, so handlers already see the
			// stopped status.
			sessionManager.UpdatePlaybackState(MediaPlayerStatus.Stopped);
			MediaFailed?.Invoke(this, new MediaFailedEventArgs(file, e));
		}
		#endregion
		#region Play State Update
		private async void OnStateChanged_UpdatePlayingStatePeriodically(IPlayingState playingState)
		{
			var duration = playingState.Duration;
			// When the backend reports no positive duration yet, the file's own duration is used.
			if (duration <= TimeSpan.Zero && currentFile != null) duration = currentFile!.Duration;
			sessionManager.UpdateDuration(duration);

			// The new session stops any older loop at its next check.
			var session = currentStateChangedSession = Guid.NewGuid();
			do
			{
				sessionManager.UpdatePositionAndBuffered(playingState.Position, playingState.Buffered);
				// The position is written at least once even when not playing, so a pause or stop
				// shows the final position.
				if (Status != MediaPlayerStatus.Playing) return;

				// Repeats while Playing, this loop is still the newest, and the other backend
				// hasn't become current.
				await Task.Delay(Constants.DurationBetweenSongPositionUpdate);
			}
			while (Status == MediaPlayerStatus.Playing && session == currentStateChangedSession && !playingState.IfOtherThenDeactivate());
		}

		private class ExoPlayingState : IPlayingState
		{
			private readonly AudioPlayer parent;
			public ExoPlayingState(AudioPlayer parent) => this.parent = parent;

			/// <summary>
			/// ExoPlayer values are in milliseconds. Math.Max clamps negatives to 0, and a missing
			/// player reads as 0.
			/// </summary>
			public TimeSpan Duration => CommonUtilities.FromMilliseconds_NormalizedToNonNegativeSeconds(Math.Max(0, parent.mediaPlayer?.Duration ?? 0));
			public TimeSpan Position => CommonUtilities.FromMilliseconds_NormalizedToNonNegativeSeconds(Math.Max(0, parent.mediaPlayer?.CurrentPosition ?? 0));
			public TimeSpan Buffered => CommonUtilities.FromMilliseconds_NormalizedToNonNegativeSeconds(Math.Max(0, parent.mediaPlayer?.BufferedPosition ?? 0));
			public bool IfOtherThenDeactivate() => parent.IfYouTubeThenDeactivateExo();
		}

		private class YouTubePlayingState : IPlayingState
		{
			private readonly AudioPlayer parent;
			private readonly IPlayerBridge bridge;
			/// <summary>
			/// Keeps the bridge from the first OnStateChange and reads duration, position and
			/// buffered time from it in seconds.
			/// </summary>
			public YouTubePlayingState(AudioPlayer parent, IPlayerBridge bridge)
			{
				this.parent = parent;
				this.bridge = bridge;
			}

			public TimeSpan Duration => CommonUtilities.FromSeconds_NormalizedToNonNegativeSeconds(bridge.DurationSeconds);
			public TimeSpan Position => CommonUtilities.FromSeconds_NormalizedToNonNegativeSeconds(bridge.PositionSeconds);
			public TimeSpan Buffered => CommonUtilities.FromSeconds_NormalizedToNonNegativeSeconds(bridge.BufferedSeconds);
			public bool IfOtherThenDeactivate() => parent.IfExoThenDeactivateYouTube();
		}

		/// <summary>
		/// Common view over both backends, so the position loop needn't know which is playing.
		/// IfOtherThenDeactivate ends the loop once the other backend has become current.
		/// </summary>
		private interface IPlayingState
		{
			TimeSpan Duration { get; }
			TimeSpan Position { get; }
			TimeSpan Buffered { get; }
			bool IfOtherThenDeactivate();
		}
		#endregion
		#region Other Listener Methods

		/// <summary>
		/// The remaining ExoPlayer listener callbacks are required by the interface and are empty;
		/// only errors and state changes are handled.
		/// </summary>
		public void OnAudioAttributesChanged(AudioAttributes? audioAttributes) { }
		public void OnAudioSessionIdChanged(int audioSessionId) { }
		public void OnAvailableCommandsChanged(IPlayer.Commands? availableCommands) { }
		public void OnCues(CueGroup? cueGroup) { }
		public void OnDeviceInfoChanged(DeviceInfo? deviceInfo) { }
		public void OnDeviceVolumeChanged(int volume, bool muted) { }
		public void OnEvents(IPlayer? player, IPlayer.Events? events) { }
		public void OnIsLoadingChanged(bool isLoading) { }
		public void OnIsPlayingChanged(bool isPlaying) { }
		public void OnLoadingChanged(bool isLoading) { }
		public void OnMaxSeekToPreviousPositionChanged(long maxSeekToPreviousPositionMs) { }
		public void OnMediaItemTransition(MediaItem? mediaItem, int reason) { }
		public void OnMediaMetadataChanged(MediaMetadata? mediaMetadata) { }
		public void OnMetadata(Com.Google.Android.Exoplayer2.Metadata.Metadata? metadata) { }
		public void OnPlaybackParametersChanged(PlaybackParameters? playbackParameters) { }
		public void OnPlaybackStateChanged(int playbackState) { }
		public void OnPlaybackSuppressionReasonChanged(int playbackSuppressionReason) { }
		public void OnPlayerErrorChanged(PlaybackException? error) { }
		public void OnPlaylistMetadataChanged(MediaMetadata? mediaMetadata) { }
		public void OnPlayWhenReadyChanged(bool playWhenReady, int reason) { }
		public void OnPositionDiscontinuity(int reason) { }
		public void OnRenderedFirstFrame() { }
		public void OnRepeatModeChanged(int repeatMode) { }
		public void OnSeekBackIncrementChanged(long seekBackIncrementMs) { }
		public void OnSeekForwardIncrementChanged(long seekForwardIncrementMs) { }
		public void OnShuffleModeEnabledChanged(bool shuffleModeEnabled) { }
		public void OnSkipSilenceEnabledChanged(bool skipSilenceEnabled) { }
		public void OnSurfaceSizeChanged(int width, int height) { }
		public void OnTimelineChanged(Timeline? timeline, int reason) { }
		public void OnTrackSelectionParametersChanged(TrackSelectionParameters? parameters) { }
		public void OnTracksChanged(Tracks? tracks) { }
		public void OnVideoSizeChanged(VideoSize? videoSize) { }
		public void OnVolumeChanged(float volume) { }

		#endregion
	}
}

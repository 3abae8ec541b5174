/*
 * Owns the media session, its controller and the bound AudioService, and keeps the session's
 * metadata and playback state in step with the player. Each Update method first makes sure the
 * session exists and is active, then writes to the session only when a value changed. State and
 * position are read back through the controller, so the session itself holds the current playback
 * state. Changes raise StatusChanged or PlayingChanged, the latter with clamped position, duration
 * and buffered values, and foreground start and stop are forwarded to AudioService once binding
 * completes.
 */
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;

using AndroidX.Core.App;

using Android.Support.V4.Media.Session;
using Android.Support.V4.Media;
using Android.Graphics;
using Android.OS;
using Android.Content;

namespace Music.D
{
    public class MediaSessionManager
    {
        /// <summary>
        /// StatusChanged fires from UpdatePlaybackState, PlayingChanged from duration or position
        /// changes, both with the media session as sender.
        /// </summary>
        public event EventHandler<MediaPlayerStatus> StatusChanged = null;
        public event EventHandler<PlayingEventArgs> PlayingChanged = null;

        public IMediaNotificationManager NotificationManager { get; private set; } = null;

        /// <summary>
        /// Read through the controller; before the session exists or has a state, it falls back to
        /// StateNone, which maps to Stopped.
        /// </summary>
        public MediaPlayerStatus MediaPlayerState => GetStatusByCompatValue(mediaController?.PlaybackState?.State ?? PlaybackStateCompat.StateNone);

        public long DurationMsec { get; private set; } = 0L;
        public long PositionMsec => mediaController?.PlaybackState?.Position ?? 0L;
        long BufferedMsec => mediaController?.PlaybackState?.BufferedPosition ?? 0L;

        /// <summary>
        /// The builder is reused, so keys set earlier, such as the duration, stay in every later
        /// metadata build until overwritten.
        /// </summary>
        readonly MediaMetadataCompat.Builder metadataBuilder = new MediaMetadataCompat.Builder();
        readonly PlaybackStateCompat.Builder playbackStateBuilder = new PlaybackStateCompat.Builder().SetActions(PlaybackStateCompat.ActionPlay | PlaybackStateCompat.ActionPause | PlaybackStateCompat.ActionPlayPause | PlaybackStateCompat.ActionSeekTo |
                            PlaybackStateCompat.ActionSkipToNext | PlaybackStateCompat.ActionSkipToPrevious | PlaybackStateCompat.ActionStop);

        MediaSessionCompat mediaSession;
        MediaControllerCompat mediaController;

        IServiceGetter audioServiceGetter;
        /// <summary>
        /// Binds on first use and caches the getter, so every caller awaits the same getter's task.
        /// </summary>
        IServiceGetter AudioServiceGetter => audioServiceGetter ?? (audioServiceGetter = AudioService.BindService());

        public Task EnsureMediaSessionActive()
        {
            // Session, notification manager and controller are created together once; later calls
            // only reactivate the session.
            if (mediaSession == null)
            {
                var context = App.Instance.AppContext;

                mediaSession = new MediaSessionCompat(context, nameof(MediaSessionManager));
                mediaSession.SetCallback(MediaSessionActionHandler.Instance);
                // With these flags the session receives media buttons and transport controls,
                // delivered to MediaSessionActionHandler.
                mediaSession.SetFlags(MediaSessionCompat.FlagHandlesMediaButtons | MediaSessionCompat.FlagHandlesTransportControls);

                NotificationManager = new MediaNotificationManager(this, mediaSession.SessionToken);

                mediaController = new MediaControllerCompat(context, mediaSession.SessionToken);
            }

            mediaSession.Active = true;

            // The returned task completes when AudioService is bound; the Update methods do not
            // wait for it.
            return AudioServiceGetter.GetService();
        }

        public async Task<bool> ServiceForegroundActive()
        {
            // Each foreground call awaits the binding first, so a call made before the service
            // connects runs once it does.
            var audioService = await AudioServiceGetter.GetService();

            return audioService.ServiceForegroundActive;
        }

        public async Task StartForeground_Wake_Wifi(int id, Android.App.Notification notification)
        {
            var audioService = await AudioServiceGetter.GetService();

            audioService.StartForeground_Wake_Wifi(id, notification);
        }

        public async Task StopForeground_Wake_Wifi(bool removeNotification)
        {
            var audioService = await AudioServiceGetter.GetService();

            audioService.StopForeground_Wake_Wifi(removeNotification);
        }

        public void UpdateMetadata(SongItem song, Bitmap bitmap)
        {
            // Runs synchronously up to creating mediaSession, so the field is set below even
            // though the binding task is not awaited.
            EnsureMediaSessionActive().FireAndForget();

            try
            {
                metadataBuilder
                    .PutString(MediaMetadataCompat.MetadataKeyTitle, song.Name)
                    .PutString(MediaMetadataCompat.MetadataKeyArtist, song.ArtistOrUnknown)
                    .PutString(MediaMetadataCompat.MetadataKeyAlbum, song.AlbumOrUnknown)
                    .PutBitmap(MediaMetadataCompat.MetadataKeyAlbumArt, bitmap);

                mediaSession.SetMetadata(metadataBuilder.Build());
            }
            catch (Exception ex)
            {
                Logger.LogException_Event(ex, ("MediaSessionManager", "UpdateMetadata: " + ex.Message));
            }
        }

        public void UpdateDuration(TimeSpan duration)
        {
            EnsureMediaSessionActive().FireAndForget();

            var millis = (long)duration.TotalMilliseconds;
            // An unchanged duration skips the metadata write and the event; DurationMsec is stored
            // only after SetMetadata succeeds, so a failure is retried on the next call.
            var millisEquals = DurationMsec == millis;
            if (!millisEquals)
            {
                try
                {
                    metadataBuilder.PutLong(MediaMetadataCompat.MetadataKeyDuration, millis);
                    mediaSession.SetMetadata(metadataBuilder.Build());

                    DurationMsec = millis;

                    NotifyPlayingChanged();
                }
                catch (Exception ex)
                {
                    Logger.LogException_Event(ex, ("MediaSessionManager", "UpdateDuration: " + ex.Message));
                }
            }
        }

        public void UpdatePositionAndBuffered(TimeSpan position, TimeSpan? buffered = null)
        {
            EnsureMediaSessionActive().FireAndForget();

            var millis = (long)position.TotalMilliseconds;
            // Without a buffered argument the current buffered value is kept, so only a position
            // change can trigger an update.
            var bufferedMillis = BufferedMsec;
            if (buffered.HasValue)
            {
                bufferedMillis = (long)buffered.Value.TotalMilliseconds;
            }

            var millisEquals = PositionMsec == millis;
            var bufferedMillisEquals = BufferedMsec == bufferedMillis;
            if (!millisEquals || !bufferedMillisEquals)
            {
                // The status is read back from the session and written again unchanged, so only
                // position and buffer move; speed stays at 1.0.
                playbackStateBuilder.SetState(GetCompatValue(MediaPlayerState), millis, 1.0f);
                playbackStateBuilder.SetBufferedPosition(bufferedMillis);

                mediaSession.SetPlaybackState(playbackStateBuilder.Build());

                NotifyPlayingChanged();
            }
        }

        public void UpdatePlaybackState(MediaPlayerStatus state)
        {
            EnsureMediaSessionActive().FireAndForget();

            // Comparing with the session's own state avoids repeated StatusChanged events for the
            // same status.
            if (MediaPlayerState != state)
            {
                playbackStateBuilder.SetState(GetCompatValue(state), PositionMsec, 1.0f);

                mediaSession.SetPlaybackState(playbackStateBuilder.Build());

                StatusChanged?.Invoke(mediaSession, state);
            }
        }

        /// <summary>
        /// Maps player status to session state; Stopped and any other status become StateStopped.
        /// </summary>
        static int GetCompatValue(MediaPlayerStatus state)
        {
            switch (state)
            {
                case MediaPlayerStatus.Loading:
                    return PlaybackStateCompat.StateBuffering;
                case MediaPlayerStatus.Playing:
                    return PlaybackStateCompat.StatePlaying;
                case MediaPlayerStatus.Paused:
                    return PlaybackStateCompat.StatePaused;
                default:
                    return PlaybackStateCompat.StateStopped;
            }
        }

        /// <summary>
        /// Inverse mapping; fast-forward, rewind and skip states count as Playing, and Loading
        /// round-trips through StateBuffering.
        /// </summary>
        static MediaPlayerStatus GetStatusByCompatValue(int state)
        {
            switch (state)
            {
                case PlaybackStateCompat.StatePlaying:
                case PlaybackStateCompat.StateFastForwarding:
                case PlaybackStateCompat.StateRewinding:
                case PlaybackStateCompat.StateSkippingToNext:
                case PlaybackStateCompat.StateSkippingToPrevious:
                case PlaybackStateCompat.StateSkippingToQueueItem:
                    return MediaPlayerStatus.Playing;
                case PlaybackStateCompat.StatePaused:
                    return MediaPlayerStatus.Paused;
                case PlaybackStateCompat.StateBuffering:
                case PlaybackStateCompat.StateConnecting:
                    return MediaPlayerStatus.Loading;
                default:
                    return MediaPlayerStatus.Stopped;
            }
        }

        /// <summary>
        /// Values not above zero become zero, and position and buffered are capped at the duration:
        /// a position of 200 s with a duration of 180 s reports 180 s, and a duration of 0 pins
        /// both to 0.
        /// </summary>
        void NotifyPlayingChanged()
        {
            var position = PositionMsec.FromMilliseconds_NormalizedToNonNegativeSeconds();
            var duration = DurationMsec.FromMilliseconds_NormalizedToNonNegativeSeconds();
            var buffered = BufferedMsec.FromMilliseconds_NormalizedToNonNegativeSeconds();

            var normalizedPosition = TimeSpan.Zero;
            var normalizedDuration = TimeSpan.Zero;
            var normalizedBuffered = TimeSpan.Zero;

            if (position > TimeSpan.Zero)
            {
                normalizedPosition = position;
            }
            if (duration > TimeSpan.Zero)
            {
                normalizedDuration = duration;
            }
            if (normalizedPosition > normalizedDuration)
            {
                normalizedPosition = normalizedDuration;
            }
            if (buffered > TimeSpan.Zero)
            {
                normalizedBuffered = buffered;
            }
            if (normalizedBuffered > normalizedDuration)
            {
                normalizedBuffered = normalizedDuration;
            }
            PlayingChanged?.Invoke(mediaSession, new PlayingEventArgs(normalizedPosition, normalizedDuration, normalizedBuffered));
        }
    }
}

using System;
using Android.Graphics;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Plugin.MediaManager.Abstractions;

namespace Plugin.MediaManager.MediaSession
{
    /// <summary>
    /// MediaSessionManager
    /// </summary>
    public class MediaSessionManager
    {
        /// <summary>
        /// Built once with the allowed transport actions; each update only changes the state, so
        /// those actions carry into every published state.
        /// </summary>
        private readonly PlaybackStateCompat.Builder playbackStateBuilder;
        private MediaSessionCompat mediaSession;
        private MediaControllerCompat mediaController;

        /// <summary>
        /// Instantiate MediaSessionManager
        /// </summary>
        public MediaSessionManager()
        {
            // These actions decide which buttons the system media controls and notification may
            // offer.
            playbackStateBuilder = new PlaybackStateCompat.Builder()
                .SetActions(
                    PlaybackStateCompat.ActionPlay
                    | PlaybackStateCompat.ActionPlayPause
                    | PlaybackStateCompat.ActionPause
                    | PlaybackStateCompat.ActionStop
                    | PlaybackStateCompat.ActionSkipToPrevious
                    | PlaybackStateCompat.ActionSkipToNext);
        }

        /// <summary>
        /// On MediaSession state changed event hander
        /// </summary>
        public event EventHandler<int> OnStatusChanged;

        /// <summary>
        /// Gets the NotificationManager for manual updates
        /// </summary>
        public IMediaNotificationManager NotificationManager { get; private set; }


        /// <summary>
        /// Gets the state of the media player
        /// </summary>
        public int MediaPlayerState => (int)(mediaController?.PlaybackState?.State ?? PlaybackStateCompat.StateNone);

        /// <summary>
        /// Create the media session
        /// </summary>
        public void EnsureMediaSessionActive()
        {
            // The session is created only once. Later calls just reactivate it, and after Release
            // the next call builds a new one.
            if (mediaSession == null)
            {
                var context = Music.Droid.App.Instance.AppContext;
                mediaSession = new MediaSessionCompat(context, nameof(MediaSessionManager));
                mediaSession.SetCallback(Music.Droid.MediaSessionActionHandler.Instance);
                mediaSession.SetFlags(MediaSessionCompat.FlagHandlesMediaButtons | MediaSessionCompat.FlagHandlesTransportControls);
                // The notification manager and controller share this session's token, so they
                // follow the state it publishes. The notification manager is replaced only when a
                // new session is created.
                NotificationManager = new Music.Droid.MediaNotificationManagerImpl(mediaSession.SessionToken);
                mediaController = new MediaControllerCompat(context, mediaSession.SessionToken);
            }

            // Set on every call, so a session that was deactivated is made active again.
            mediaSession.Active = true;
        }

        /// <summary>
        /// Release the media session
        /// </summary>
        public void Release()
        {
            mediaSession?.Release();
            mediaSession = null;
            mediaController = null;
        }

        /// <summary>
        /// Handle media session action
        /// </summary>
        /// <param name="action">Action</param>
        public void HandleAction(string action)
        {
            Music.Droid.MediaSessionActionHandler.Instance.HandleNotificationActions(action);
        }

        /// <summary>
        /// Updates the MediaSession playback state
        /// </summary>
        public void UpdatePlaybackState(int state, int position)
        {
            // Creates the session on demand, so a state can be published before any other setup.
            EnsureMediaSessionActive();

            //Setting the SetState in the PlaybackStateBuilder will allow us to launch the NowPlaying Android page
            playbackStateBuilder.SetState(state, position, 0);
            mediaSession.SetPlaybackState(playbackStateBuilder.Build());

            // Listeners receive the session as the sender, not this manager.
            OnStatusChanged?.Invoke(mediaSession, state);
        }

        /// <summary>
        /// Updates the MediaSession metadata
        /// </summary>
        public void UpdateMetadata(string title, string artistOrUnknown, string albumOrEmpty, Bitmap bitmap)
        {
            //Setting the Metadata will allow us to launch the NowPlaying Android page
            var builder = new MediaMetadataCompat.Builder();

            builder = builder.PutString(MediaMetadataCompat.MetadataKeyTitle, title)
                             .PutBitmap(MediaMetadataCompat.MetadataKeyAlbumArt, bitmap);

            // With an album, artist and album go in their own keys. Without one, the artist text
            // is shown in the album slot.
            if (!string.IsNullOrEmpty(albumOrEmpty))
            {
                builder = builder.PutString(MediaMetadataCompat.MetadataKeyArtist, artistOrUnknown)
                                 .PutString(MediaMetadataCompat.MetadataKeyAlbum, albumOrEmpty);
            }
            else
            {
                builder = builder.PutString(MediaMetadataCompat.MetadataKeyAlbum, artistOrUnknown);
            }

            // Unlike UpdatePlaybackState, this does not create the session, so the call does
            // nothing until a session exists.
            mediaSession?.SetMetadata(builder.Build());
        }
    }
}

/*
 * Builds and refreshes the media playback notification tied to a media session. The constructor
 * prepares a builder with four action slots and a pool of prebuilt actions; UpdateNotifications
 * then sets title, text and the action in each slot from the current song, play state and favorite
 * or subscription state, and skips all work when that triple is unchanged. Cover art loads
 * asynchronously and triggers a second notify when it arrives. While playing, the notification
 * goes out through the session manager's foreground start, otherwise through the plain
 * notification manager; StopNotifications leaves the foreground and clears the cached state.
 */
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

using AndroidX.Core.App;
using AndroidX.Media.App;
using Android.Support.V4.Media.Session;
using Android.Support.V4.Media;
using Android.OS;

namespace Music.D
{
    public class MediaNotificationManager : IMediaNotificationManager
    {
        /// <summary>
        /// These action strings are also listed in AudioService's intent filter, and each button's
        /// PendingIntent starts AudioService with one of them.
        /// </summary>
        public const string ActionPlay = "com.xamarin.action.PLAY";
        public const string ActionPause = "com.xamarin.action.PAUSE";
        public const string ActionNext = "com.xamarin.action.NEXT";
        public const string ActionPrevious = "com.xamarin.action.PREVIOUS";
        public const string ActionToggleFavorite = "com.xamarin.action.TOGGLEFAVORITE";
        public const string ActionStop = "com.xamarin.action.STOP";

        /// <summary>
        /// One fixed id, so every notify and foreground start replaces the same notification.
        /// </summary>
        private const int NotificationId = 1;
        private const string PlaybackNotificationChannelId = "PlaybackNotificationChannel";

        readonly MediaSessionManager sessionManager = null;
        readonly AndroidX.Core.App.NotificationCompat.Builder builder = null; 
        readonly AndroidX.Core.App.NotificationCompat.Action playAction = null;
        readonly AndroidX.Core.App.NotificationCompat.Action pauseAction = null;
        readonly AndroidX.Core.App.NotificationCompat.Action previousAction = null, nextAction = null ,backward10Action, forward30Action = null;
        readonly AndroidX.Core.App.NotificationCompat.Action favoriteOnAction = null, favoriteOffAction = null;
        readonly AndroidX.Core.App.NotificationCompat.Action subscribeOnAction = null, subscribeOffAction = null;
        readonly AndroidX.Core.App.NotificationCompat.Action stopAction = null;

        (NowPlayingSongItem, bool, bool) currentSongAndState = (null, false, false); // <file, isPlayingState, isFavorite>
        /// <summary>
        /// URI whose bitmap is currently set as the large icon; empty when none is loaded, so any
        /// differing URI starts a new fetch.
        /// </summary>
        string loadedCoverArtUri;

        public MediaNotificationManager(MediaSessionManager sessionManager, MediaSessionCompat.Token sessionToken)
        {
            this.sessionManager = sessionManager;

            var context = App.Instance.AppContext;

            CreateChannelIfNeeded();

            var mediaStyle = new AndroidX.Media.App.NotificationCompat.MediaStyle();
            mediaStyle.SetMediaSession(sessionToken);
            // The compact view shows slots 1, 2 and 3: play or pause, next or forward, and
            // favorite, subscribe or stop; slot 0 appears only in the expanded layout.
            mediaStyle.SetShowActionsInCompactView(1, 2, 3);

            builder = new AndroidX.Core.App.NotificationCompat.Builder(context, PlaybackNotificationChannelId)
                .SetStyle(mediaStyle)
                .SetSmallIcon(AppResource.Drawable.icon_notification_playing_white)
                .SetShowWhen(false)
                .SetOnlyAlertOnce(true) // Updates
                .SetVisibility((int)NotificationVisibility.Public) // Lock Screen
                .SetContentIntent(MainActivity.CreateLaunchNowPlayingPendingIntent());

            previousAction = CreateAction(AppResource.Drawable.icon_notification_skip_previous, "Previous", ActionPrevious, context);
            backward10Action = CreateAction(AppResource.Drawable.icon_notification_replay_10, "Backword", ActionPrevious, context);

            // Four actions are added in slot order 0 to 3; UpdateNotifications overwrites MActions
            // by index, so it depends on exactly these four entries existing.
            builder.AddAction(previousAction);

            playAction = CreateAction(AppResource.Drawable.exo_icon_play, "Play", ActionPlay, context);
            pauseAction = CreateAction(AppResource.Drawable.exo_icon_pause, "Pause", ActionPause, context);

            builder.AddAction(pauseAction);

            nextAction = CreateAction(AppResource.Drawable.icon_notification_skip_next, "Next", ActionNext, context);
            forward30Action = CreateAction(AppResource.Drawable.icon_notification_forward_30, "Forward", ActionNext, context);

            builder.AddAction(nextAction);

            favoriteOnAction = CreateAction(AppResource.Drawable.music_favorite_on, "FavoriteOn", ActionToggleFavorite, context);
            favoriteOffAction = CreateAction(AppResource.Drawable.music_favorite_off, "FavoriteOff", ActionToggleFavorite, context);
            subscribeOnAction = CreateAction(AppResource.Drawable.label_filled, "SubscribeOn", ActionToggleFavorite, context);
            subscribeOffAction = CreateAction(AppResource.Drawable.label_border_white, "SubscribeOff", ActionToggleFavorite, context);

            builder.AddAction(favoriteOffAction);

            stopAction = CreateAction(AppResource.Drawable.icon_notification_close, "Stop", ActionStop, context);

            // Not awaited, so the constructor returns before the event subscriptions are in place.
            RegisterEventsAsync();
        }

        public async void StopNotifications()
        {
            // Resetting the cached triple and cover URI makes the next UpdateNotifications rebuild
            // everything instead of returning early.
            currentSongAndState = (null, false, false);
            loadedCoverArtUri = string.Empty;

            await sessionManager.StopForeground_Wake_Wifi(removeNotification: true);
        }

        public async void UpdateNotifications(IMediaFile mediaFileNullable, MediaPlayerStatus status)
        {
            if (mediaFileNullable == null)
            {
                return;
            }

            // A Stopped status while the service is not in the foreground means nothing is shown,
            // so no notification is posted.
            var foregroundActive = await sessionManager.ServiceForegroundActive();
            if (status == MediaPlayerStatus.Stopped && !foregroundActive)
            {
                return;
            }

            var song = (NowPlayingSongItem)mediaFileNullable;
            var isFavorite = song.IsPodcast ? PodcastData.Store.Instance.IsSubscribe(song.PodcastFeedUrl) : CollectionData.Store.Instance.IsInFavorites(song);
            // Loading counts as playing, so buffering shows the pause button and goes through the
            // foreground path.
            var isPlaying = status == MediaPlayerStatus.Playing || status == MediaPlayerStatus.Loading;

            var newSongAndState = (song, isPlaying, isFavorite);
            var (s, isp, isf) = currentSongAndState;
            var (ns, isnp, isnf) = newSongAndState;
            // The song is compared with == along with both flags; a pause on the same song changes
            // isPlaying and passes, while a repeated Playing report returns here.
            if (s == ns && isp == isnp && isf == isnf)
            {
                return;
            }
            currentSongAndState = newSongAndState;

            builder.SetContentTitle(song.Name);
            builder.SetContentText(song.ArtistAlbumOrUnknown);

            builder.MActions[0] = song.IsPodcast ? backward10Action : previousAction;
            builder.MActions[1] = isPlaying ? pauseAction : playAction;
            builder.MActions[2] = song.IsPodcast ? forward30Action : nextAction;
            // The stop button takes the last slot only while paused or stopped in the foreground.
            if (foregroundActive && !isPlaying)
            {
                builder.MActions[3] = stopAction;
            }
            else
            {
                // Podcasts use subscribe icons and songs use favorite icons; a subscribed podcast
                // gets subscribeOnAction, a song not in favorites gets favoriteOffAction.
                builder.MActions[3] = song.IsPodcast ? isFavorite ? subscribeOnAction : subscribeOffAction : isFavorite ? favoriteOnAction : favoriteOffAction;
            }

            if (!string.Equals(loadedCoverArtUri, song.CoverArtUri, StringComparison.OrdinalIgnoreCase))
            {
                // Clearing the old icon first keeps the previous song's art from showing beside
                // the new title while the bitmap loads.
                loadedCoverArtUri = string.Empty;
                builder.SetLargeIcon(null);
                GetBitmapAndNotifyAsync(song);
            }

            DoNotify(song, isPlaying);
        }

        static AndroidX.Core.App.NotificationCompat.Action CreateAction(int icon, string title, string intentAction, Context applicationContext)
        {
            var serviceType = typeof(AudioService);
            var intent = new Intent(applicationContext, serviceType);
            intent.SetAction(intentAction);
            // Request code 0 is shared by every action; the intents still differ by their action
            // string.
            var pendingIntent = PendingIntent.GetService(applicationContext, 0, intent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
            return new AndroidX.Core.App.NotificationCompat.Action.Builder(icon, title, pendingIntent).Build();
        }

        static void CreateChannelIfNeeded()
        {
            // Notification channels exist only from API 26 (O); the channel is created once and
            // found by id afterwards.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationManager = App.Instance.GetService<NotificationManager>("notification");

                if (notificationManager.GetNotificationChannel(PlaybackNotificationChannelId) == null)
                {
                    // Low importance shows the notification without sound, and the badge is
                    // hidden.
                    var channel = new NotificationChannel(PlaybackNotificationChannelId, AppResource.String.notification_title_playback, NotificationImportance.Low);
                    channel.SetShowBadge(false);
                    channel.LockscreenVisibility = NotificationVisibility.Public;
                    notificationManager.CreateNotificationChannel(channel);
                }
            }
        }

        async void GetBitmapAndNotifyAsync(NowPlayingSongItem item)
        {
            Bitmap bitmap = await ImageHelper.CreateAvartarBitmap(item.CoverArtUri);
            // The bitmap is applied only if the song is still current, so art arriving late for a
            // previous song is dropped.
            if (bitmap != null && item == currentSongAndState.Item1)
            {
                try
                {
                    builder.SetLargeIcon(bitmap);
                }
                catch (Exception ex)
                {
                    Logger.LogException_Event(ex, ("MediaNotificationManager", "GetBitmapAndNotifyAsync: " + ex.Message));
                }

                loadedCoverArtUri = item.CoverArtUri;

                // Notifies again with the current play state, since the first notify went out
                // without the art.
                DoNotify(item, currentSongAndState.Item2);
            }
        }

        async void DoNotify(NowPlayingSongItem item, bool isPlayingState)
        {
            try
            {
                var notification = builder.Build();

                if (isPlayingState)
                {
                    // Playing goes through StartForeground_Wake_Wifi so the service enters the
                    // foreground; paused updates only repost the notification.
                    await sessionManager.StartForeground_Wake_Wifi(NotificationId, notification);
                }
                else
                {
                    App.Instance.GetService<NotificationManager>("notification").Notify(NotificationId, notification);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException_Event(ex, ("MediaNotificationManager", "DoNotify: " + ex.Message));
            }
        }

        async void RegisterEventsAsync()
        {
            var nowPlayingData = await NowPlayingData.Store.GetInstanceAsync();

            var collectionData = await CollectionData.Store.GetInstanceAsync();
            var podcastData = await PodcastData.Store.GetInstanceAsync();

            // Favorites and podcast subscriptions decide isFavorite, so a change to either
            // refreshes the notification with the current track and status.
            collectionData.FavoritesPlaylistItem.Songs.CollectionChanged += (s, e) =>
            {
                // Update favorite button state here.
                UpdateNotifications(nowPlayingData.CurrentTrack, CrossMediaManager.Current.Status);
            };

            podcastData.FeedAddedOrDeleted += (s, e) =>
            {
                UpdateNotifications(nowPlayingData.CurrentTrack, CrossMediaManager.Current.Status);
            };
        }
    }
}

/*
 * Builds and refreshes the playback notification, whose previous, play/pause, next and favorite
 * buttons send intents to UniversalAudioService. While playing, the notification is posted through
 * the service's StartForeground with a partial wake lock and a Wi-Fi lock held. When not playing,
 * both locks are released and the notification is posted normally. Updates are ignored until
 * StartNotification enables them, and an update with the same song, play state and favorite state
 * does nothing. Changes to favorites and podcast feeds trigger updates through handlers registered
 * in the constructor.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Support.V4.Media.Session;
using Android.Support.V4.App;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using System;
using MediaStyle = Android.Support.V4.Media.App.NotificationCompat.MediaStyle;


namespace Music.Droid
{
    public class MediaNotificationManagerImpl : IMediaNotificationManager
    {
        /// <summary>
        /// StartForeground and Notify use the same id, so both replace one notification.
        /// </summary>
        private const int NotificationId = 1;
        private const string PlaybackNotificationChannelId = "PlaybackNotificationChannel";

        private readonly MediaSessionCompat.Token sessionToken;

        private readonly MediaStyle notificationStyle;
        private readonly NotificationCompat.Builder builder;
        private readonly NotificationCompat.Action playAction;
        private readonly NotificationCompat.Action pauseAction;
        private readonly NotificationCompat.Action previousAction;
        private readonly NotificationCompat.Action nextAction;
        private readonly NotificationCompat.Action backward10Action;
        private readonly NotificationCompat.Action forward30Action;
        private readonly NotificationCompat.Action favoriteOnAction;
        private readonly NotificationCompat.Action favoriteOffAction;
        private readonly NotificationCompat.Action subscribeOnAction;
        private readonly NotificationCompat.Action subscribeOffAction;

        private PowerManager.WakeLock wakeLock;
        private WifiManager.WifiLock wifiLock;
        private bool notificationInForeground;
        private bool playbackChannelCreated;
        /// <summary>
        /// The state last rendered. It is used to skip repeated rebuilds and to detect a newer
        /// update arriving while cover art loads.
        /// </summary>
        private (string UniqueId, bool IsPlayingState, bool IsInFavorite) currentSongUniqueIdAndState;
        /// <summary>
        /// The cover art URI whose bitmap is currently set as the large icon, so the same art is
        /// not loaded again.
        /// </summary>
        private volatile string loadedCoverArtUri;


        public MediaNotificationManagerImpl(MediaSessionCompat.Token sessionToken)
        {
            this.sessionToken = sessionToken;

            Context atx = App.Instance.AppContext;

            // The channel has to exist before anything is posted on it on API 26 and later.
            CreateChannelIfNeeded();

            notificationStyle = new MediaStyle();
            // Compact view shows slots 1, 2 and 3, which are play/pause, next or forward, and
            // favorite or subscribe.
            notificationStyle.SetShowActionsInCompactView(1, 2, 3);

            builder = new NotificationCompat.Builder(atx, PlaybackNotificationChannelId);
            builder.SetStyle(notificationStyle);
            builder.SetSmallIcon(2130903041);
            builder.SetShowWhen(false);
            builder.SetOnlyAlertOnce(true);
            builder.SetVisibility((int)NotificationVisibility.Public);
            builder.SetContentIntent(MainActivity.CreatePendingIntent(MainActivityLaunchType.NowPlaying, atx));

            previousAction = CreateAction(2130837629, "Previous", "com.xamarin.action.PREVIOUS", atx);
            backward10Action = CreateAction(2130837620, "Backword", "com.xamarin.action.PREVIOUS", atx);
            // Only four actions are ever added, in this order, which fixes slots 0 to 3; the other
            // variants are swapped into those slots later.
            builder.AddAction(previousAction);

            playAction = CreateAction(2130837612, "Play", "com.xamarin.action.PLAY", atx);
            pauseAction = CreateAction(2130837611, "Pause", "com.xamarin.action.PAUSE", atx);
            builder.AddAction(pauseAction);

            nextAction = CreateAction(2130837628, "Next", "com.xamarin.action.NEXT", atx);
            forward30Action = CreateAction(2130837604, "Forward", "com.xamarin.action.NEXT", atx);
            builder.AddAction(nextAction);

            // All four favorite and subscribe variants send the same TOGGLEFAVORITE intent, so one
            // service handler deals with both songs and podcasts.
            favoriteOnAction = CreateAction(2130837602, "FavoriteOn", "com.xamarin.action.TOGGLEFAVORITE", atx);
            favoriteOffAction = CreateAction(2130837603, "FavoriteOff", "com.xamarin.action.TOGGLEFAVORITE", atx);
            subscribeOnAction = CreateAction(2130837592, "SubscribeOn", "com.xamarin.action.TOGGLEFAVORITE", atx);
            subscribeOffAction = CreateAction(2130837864, "SubscribeOff", "com.xamarin.action.TOGGLEFAVORITE", atx);
            builder.AddAction(favoriteOffAction);

            // Async void, so the handlers are registered after the constructor has already
            // returned.
            RegisterEventsAsync();
        }

        public void StartNotification(IMediaFile mediaFile)
        {
            // The flag is set before the first update so that update shows the notification.
            this.notificationInForeground = true;
            UpdateNotifications(mediaFile, CrossMediaManager.Current.Status);
        }

        public void StopNotifications()
        {
            // Removes the notification and leaves foreground. Later updates are ignored until
            // StartNotification is called again.
            StopForegroundWakeWifi(true);
            this.notificationInForeground = false;
        }

        public async void UpdateNotifications(IMediaFile mediaFile, MediaPlayerStatus status)
        {
            if (!notificationInForeground)
            {
                return;
            }

            // Only NowPlayingSongItem files are rendered; any other media file leaves the
            // notification unchanged.
            if (!(mediaFile is NowPlayingSongItem nowPlayingSongItem))
            {
                return;
            }

            // For podcasts the "favorite" state means the feed is subscribed.
            bool isInFavorite = !nowPlayingSongItem.IsPodcast ? CollectionData.Store.Instance.IsInFavorites(nowPlayingSongItem) : PodcastData.Store.Instance.IsSubscribe(nowPlayingSongItem.PodcastFeedUrl);
            // Buffering and loading count as playing, so foreground and the locks are kept through
            // them.
            bool isPlayingState = status == MediaPlayerStatus.Playing || status == MediaPlayerStatus.Buffering || status == MediaPlayerStatus.Loading;
            (string UniqueId, bool IsPlayingState, bool IsInFavorite) comparison = (nowPlayingSongItem.UniqueId, isPlayingState, isInFavorite);
            // Tuple equality compares all three fields; a change in any of them rebuilds the
            // notification.
            if (currentSongUniqueIdAndState == comparison)
            {
                return;
            }

            currentSongUniqueIdAndState = comparison;

            (string UniqueId, bool IsPlayingState, bool IsInFavorite) seenComparison = currentSongUniqueIdAndState;
            if (!string.Equals(loadedCoverArtUri, nowPlayingSongItem.CoverArtUri, StringComparison.OrdinalIgnoreCase))
            {
                Bitmap bitmap = await ImageHelper.CreateAvartarBitmap(nowPlayingSongItem.CoverArtUri);
                if (seenComparison != currentSongUniqueIdAndState)
                {
                    return;
                }

                try
                {
                    builder.SetLargeIcon(bitmap);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }

                // Recorded even when SetLargeIcon threw, so that URI is not loaded again.
                loadedCoverArtUri = nowPlayingSongItem.CoverArtUri;
            }

            notificationStyle.SetMediaSession(sessionToken);

            builder.SetContentTitle(nowPlayingSongItem.Name);
            builder.SetContentText(nowPlayingSongItem.ArtistAlbumOrUnknown);
            // Example: a podcast that is playing and subscribed gets backward10, pause, forward30
            // and subscribeOn in slots 0 to 3.
            builder.MActions[0] = nowPlayingSongItem.IsPodcast ? this.backward10Action : this.previousAction;
            builder.MActions[1] = isPlayingState ? pauseAction : playAction;
            builder.MActions[2] = nowPlayingSongItem.IsPodcast ? this.forward30Action : this.nextAction;
            builder.MActions[3] = !nowPlayingSongItem.IsPodcast
                ? (isInFavorite ? favoriteOnAction : favoriteOffAction)
                : (isInFavorite ? subscribeOnAction : subscribeOffAction);

            try
            {
                Notification notification = builder.Build();
                // Playing keeps the service in the foreground with the locks held; otherwise the
                // locks are released and the notification is only updated.
                if (isPlayingState)
                {
                    ToggleWakeAndWifi(true);
                    (await UniversalAudioService.GetInstance()).StartForeground(NotificationId, notification);
                }
                else
                {
                    ToggleWakeAndWifi(false);
                    NotificationManager notificationManager = App.Instance.GetService<NotificationManager>(Context.NotificationService);
                    notificationManager.Notify(NotificationId, notification);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, ("CoverArtUri", nowPlayingSongItem.CoverArtUri));
            }
        }

        public async void StopForegroundWakeWifi(bool removeNotification)
        {
            // Locks are released before the service leaves the foreground; removeNotification
            // decides whether the notification stays visible.
            ToggleWakeAndWifi(false);
            (await UniversalAudioService.GetInstance()).StopForeground(removeNotification);
        }


        private static NotificationCompat.Action CreateAction(int icon, string title, string intentAction, Context applicationContext)
        {
            Type serviceType = typeof(UniversalAudioService);

            Intent intent = new Intent(applicationContext, serviceType);
            intent.SetAction(intentAction);

            // Each button is a PendingIntent that starts UniversalAudioService with the given
            // intent action.
            PendingIntent pendingIntent = PendingIntent.GetService(applicationContext, 0, intent, PendingIntentFlags.UpdateCurrent);

            return new NotificationCompat.Action.Builder(icon, title, pendingIntent)
                .Build();
        }

        private void CreateChannelIfNeeded()
        {
            // Notification channels exist only from API 26; on earlier versions nothing is
            // created.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // The flag keeps one instance from creating the channel twice.
                if (!this.playbackChannelCreated)
                {
                    this.playbackChannelCreated = true;

                    NotificationChannel playbackChannel = new NotificationChannel(
                        PlaybackNotificationChannelId,
                        AppResource.String.TitleNotificationChannelPlayback,
                        NotificationImportance.Default);
                    playbackChannel.SetShowBadge(false);
                    playbackChannel.LockscreenVisibility = NotificationVisibility.Public;

                    NotificationManager notificationManager = App.Instance.GetService<NotificationManager>(Context.NotificationService);
                    notificationManager.CreateNotificationChannel(playbackChannel);
                }
            }
        }

        private async void RegisterEventsAsync()
        {
            NowPlayingData nowPlayingData = await NowPlayingData.Store.GetInstanceAsync();
            CollectionData collectionData = await CollectionData.Store.GetInstanceAsync();
            PodcastData podcastData = await PodcastData.Store.GetInstanceAsync();

            // Both handlers re-render for the current track with the live player status, so the
            // favorite or subscribe button follows changes made elsewhere.
            collectionData.FavoritesPlaylistItem.Songs.CollectionChanged += (s, e) =>
                UpdateNotifications(nowPlayingData.CurrentTrack, CrossMediaManager.Current.Status);

            podcastData.FeedAddedOrDeleted += (s, e) =>
                UpdateNotifications(nowPlayingData.CurrentTrack, CrossMediaManager.Current.Status);
        }

        private void ToggleWakeAndWifi(bool on)
        {
            if (on)
            {
                AcquireWakeLock();
                AcquireWifiLock();
            }
            else
            {
                ReleaseWakeLock();
                ReleaseWifiLock();
            }
        }

        private void AcquireWakeLock()
        {
            try
            {
                // The lock is created once and reused. The IsHeld check keeps repeated plays from
                // acquiring a reference-counted lock several times, which would need as many
                // releases.
                if (this.wakeLock == null)
                {
                    PowerManager powerManager = App.Instance.GetService<PowerManager>(Context.PowerService);
                    this.wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, nameof(MediaNotificationManagerImpl));
                }

                if (!this.wakeLock.IsHeld)
                {
                    this.wakeLock.Acquire();
                }
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }

        private void ReleaseWakeLock()
        {
            try
            {
                // Release happens only when held, so a stop without an earlier play, or a second
                // stop, does nothing.
                if (this.wakeLock?.IsHeld == true)
                {
                    this.wakeLock.Release();
                }
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }

        private void AcquireWifiLock()
        {
            try
            {
                if (this.wifiLock == null)
                {
                    WifiManager wifiManager = App.Instance.GetService<WifiManager>(Context.WifiService);
                    // Full mode keeps the Wi-Fi radio on for streaming while the screen is off.
                    this.wifiLock = wifiManager.CreateWifiLock(WifiMode.Full, nameof(MediaNotificationManagerImpl));
                }

                if (!this.wifiLock.IsHeld)
                {
                    this.wifiLock.Acquire();
                }
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }

        private void ReleaseWifiLock()
        {
            try
            {
                // Same held check as the wake lock, so extra release calls do nothing.
                if (this.wifiLock?.IsHeld == true)
                {
                    this.wifiLock.Release();
                }
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}

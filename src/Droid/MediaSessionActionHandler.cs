/*
 * Routes Android media-session callbacks and notification action strings to the shared now-playing
 * store. The session callbacks map directly onto store operations. HandleNotificationActions
 * matches an action string and, for previous and next, jumps 10 seconds back or 30 seconds forward
 * when a podcast is playing instead of changing track. The favorite action either toggles the
 * podcast feed subscription or toggles the track in the collection favorites.
 */
namespace Music.D
{
    using Android.OS;
    using Android.Support.V4.Media.Session;
    using System;
    using System.Threading.Tasks;

    public class MediaSessionActionHandler : MediaSessionCompat.Callback
    {
        /// <summary>
        /// Single static instance, created when the class is first used.
        /// </summary>
        public static readonly MediaSessionActionHandler Instance = new MediaSessionActionHandler();

        /// <summary>
        /// Play is routed to PlayPause, the same call the PLAY and PAUSE notification actions use.
        /// </summary>
        public override async void OnPlay()
        {
            await NowPlayingData.Store.Instance.PlayPause(fromExternal: false);
        }

        public override async void OnPause()
        {
            await NowPlayingData.Store.Instance.Pause(false, true, nameof(OnPause));
        }

        public override async void OnSkipToNext()
        {
                await NowPlayingData.Store.Instance.PlayNext(fromExternal: false);
        }

        public override async void OnSkipToPrevious()
        {
            await NowPlayingData.Store.Instance.PlayPreviousOrSeekToStart(fromExternal: false);
        }

        public override async void OnStop()
        {
            await NowPlayingData.Store.Instance.Stop();

        }

        public static async void HandleNotificationActions(string action)
        {
            var npd = NowPlayingData.Store.Instance;

            // PLAY and PAUSE share one branch; an action string that matches none of the branches
            // does nothing.
            if ("com.xamarin.action.PLAY".Equals(action) || "com.xamarin.action.PAUSE".Equals(action))
            {
                await npd.PlayPause(fromExternal: false);
            }
            else if ("com.xamarin.action.PREVIOUS".Equals(action))
            {
                // For podcasts, previous and next seek within the episode rather than moving
                // through the queue.
                if (npd.IsPodcast)
                {
                    await npd.Backward10();
                }
                else
                {
                    await npd.PlayPreviousOrSeekToStart(fromExternal: false);
                }
            }
            else if ("com.xamarin.action.NEXT".Equals(action))
            {
                if (npd.IsPodcast)
                {
                    await npd.Forward30();
                }
                else
                {
                    await NowPlayingData.Store.Instance.PlayNext(fromExternal: false);
                }
            }
            else if ("com.xamarin.action.STOP".Equals(action))
            {
                await npd.Stop();
            }
            else if ("com.xamarin.action.TOGGLEFAVORITE".Equals(action))
            {
                // With no current track the action is ignored; a non-empty PodcastFeedUrl marks a
                // podcast episode, whose feed subscription is toggled without the download-delete
                // confirmation popup.
                var item = npd.CurrentTrack;
                if (item != null)
                {
                    if (!string.IsNullOrEmpty(item.PodcastFeedUrl))
                    {
                        await ItemActionHelper.ToggleSubscribe(item.PodcastFeedUrl, popupDeleteDownloadConfirm: false);
                    }
                    else
                    {
                        await CollectionData.Store.Instance.ToggleFavorites_Save(item);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the current track is a YouTube item in the playing state, calling
        /// PlayPause once the floating view closes; any other track or state is left untouched.
        /// </summary>
        public async Task Pause_FloatingViewClosed()
        {
            var npd = NowPlayingData.Store.Instance;
            if (npd.CurrentTrack?.IsYouTube == true)
            {
                if (npd.IsPlayingState)
                {
                    await npd.PlayPause(fromExternal: false);
                }
            }
        }
    }
}

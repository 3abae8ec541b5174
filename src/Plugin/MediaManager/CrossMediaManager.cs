using System;
using Plugin.MediaManager.Abstractions;

namespace Plugin.MediaManager
{
    /// <summary>
    /// Hands out the app's one media manager. The app registers its playback manager (D's
    /// AudioPlayer) and the notification manager of its media session at start.
    /// </summary>
    public static class CrossMediaManager
    {
        private static IMediaManager current;

        public static IMediaManager Current => current ?? throw new InvalidOperationException(nameof(CrossMediaManager) + "." + nameof(Init) + " was not called");

        public static void Init(IPlaybackManager playbackManager, Func<IMediaNotificationManager> notificationManager)
        {
            current = new MediaManagerImplementation(playbackManager, notificationManager);
        }
    }
}

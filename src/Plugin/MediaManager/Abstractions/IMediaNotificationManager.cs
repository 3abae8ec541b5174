/*
 * Contract to stop notifications or to update them from a media file and its player status.
 */
using Plugin.MediaManager.Abstractions.Enums;

namespace Plugin.MediaManager.Abstractions
{
    public interface IMediaNotificationManager
    {
        void StopNotifications();
        void UpdateNotifications(IMediaFile mediaFile, MediaPlayerStatus status);
    }
}

/*
 * Player statuses; Stopped is zero, so an unset status reads as Stopped.
 */
namespace Plugin.MediaManager.Abstractions.Enums
{
    public enum MediaPlayerStatus
    {
        Stopped,
        Paused,
        Playing,
        Loading
    }
}

/*
 * Launch modes for the main activity: normal, now-playing, or now-playing with lock.
 */
namespace Music.Droid
{
    public enum MainActivityLaunchType
    {
        Normal, NowPlaying, NowPlayingAndLock
    }
}

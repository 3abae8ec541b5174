/*
 * Song display states; NoIcon is zero, so it is the default.
 */
namespace Music
{
    public enum SongState
    {
        NoIcon,
        CurrentTrackPlaying,
        CurrentTrackPaused,
        Streaming,
        Downloading,
        Downloaded
    }
}

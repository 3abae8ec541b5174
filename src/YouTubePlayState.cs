/*
 * Play states; ErrorOrStopped is zero, so it is the default value.
 */
namespace Music
{
    public enum YouTubePlayState
    {
        ErrorOrStopped,
        PlayNotStarted,
        PlayStarted
    }
}

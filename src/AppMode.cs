/*
 * Feature bit flags; single-bit values combine with bitwise OR.
 */
namespace Music
{
    [System.Flags]
    public enum AppMode
    {
        OptionalOnlineMusic = 1,
        RequiredCloudMusicLibrary = 2,
        Podcast = 4,

        /// <summary>
        /// Music equals 3, excluding Podcast.
        /// </summary>
        Music = OptionalOnlineMusic | RequiredCloudMusicLibrary,
        All = OptionalOnlineMusic | RequiredCloudMusicLibrary | Podcast
    }
}

/*
 * Song origins; Search is zero, making it the default value.
 */
namespace Music
{
    public enum SongCreatedBy
    {
        Search,
        Local,
        StorageProvider,
        CloudPlaylist,
        MyYouTubePlaylist,
        Protocol,
        YouTubePlaylist,
        SoundCloudPlaylist
    }
}

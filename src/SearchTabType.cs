/*
 * Search tab kinds, ordered from YouTube through online podcasts.
 */
namespace Music
{
    public enum SearchTabType
    {
        YouTube, OnlineMusic, OfflineMusic, MusicLibrary, OnlinePodcasts
    }
}

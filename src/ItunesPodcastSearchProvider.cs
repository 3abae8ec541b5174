/*
 * Podcast search provider that passes each query to the iTunes search helper.
 */
namespace Music;

public class ItunesPodcastSearchProvider : PodcastSearchProvider
{
    public override Task<OperationResult<List<DiscoveredPodcastItem>>> Search(string query)
    {
        return ItunesSearchHelper.PodcastSearch(query);
    }
}

/*
 * Data shapes that the iTunes search response is read into: a results list of items.
 * PodcastSearchInternal keeps only the items with a collectionName and feedUrl and passes them to
 * DiscoveredPodcastItem.Create.
 */
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Music
{
    public partial class ItunesSearchResultJson
    {
        public List<ItunesItem> results { get; set; }
    }

    public partial class ItunesItem
    {
        public string feedUrl { get; set; }
        public long collectionId { get; set; }
        public string collectionName { get; set; }
        public string artistName { get; set; }
        public string artworkUrl100 { get; set; }
        public string releaseDate { get; set; }
        public string primaryGenreName { get; set; }
        public int trackCount { get; set; }
    }
}

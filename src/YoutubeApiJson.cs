/*
 * Data classes holding paging counts, a title and description pair, and a video id whose publish
 * time stays a string.
 */
namespace Music
{
    public class PageInfo
    {
        public int totalResults { get; set; }
        public int resultsPerPage { get; set; }
    }

    public class Localized
    {
        public string title { get; set; }
        public string description { get; set; }
    }

    public class YouTubePlaylistDetailContentDetails
    {
        public string videoId { get; set; }
        public string videoPublishedAt { get; set; }
    }
}

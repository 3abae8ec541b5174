/*
 * One page of YouTube playlist details: each item carries only its snippet, and nextPageToken is
 * used for fetching the following page.
 */
using System.Collections.Generic;

namespace Music
{
    public class YouTubePlaylistDetailItem
    {
        public YouTubePlaylistDetailSnippet snippet { get; set; }
    }

    public class YouTubePlaylistDetailResult
    {
        public string nextPageToken { get; set; }

        public List<YouTubePlaylistDetailItem> items { get; set; }
    }
}

/*
 * One page of playlist results, together with the token for requesting the next page.
 */
using System.Collections.Generic;

namespace Music
{
    public class YouTubePlaylistResult
    {
        public string nextPageToken { get; set; }

        public List<YouTubePlaylistItem> items { get; set; }
    }
}

using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Music
{
    [SongItemImpl(Type = typeof(YouTubeSongItemImpl))]
    public class YouTubeSong
    {
        public VideoId id { get; set; }
        public Snippet snippet { get; set; }
        public ContentDetails contentDetails { get; set; }
        public Statistics statistics { get; set; }

        /// <summary>
        /// Default to empty rather than null so serialized songs always carry these fields.
        /// </summary>
        public string SpotifyTrackId { get; set; } = string.Empty;
        public string SpotifyArtistId { get; set; } = string.Empty;
    }

    // This is the song detail items from the song list items
    public class YouTubeVideoSong
    {
        public string id { get; set; }
        public ContentDetails contentDetails { get; set; }
        public Statistics statistics { get; set; }
        public Snippet snippet { get; set; }
    }

    // This is the playlist items
    public class YouTubeSearchPlaylist
    {
        public VideoId id { get; set; }
        public YouTubePlaylistSnippet snippet { get; set; }
    }

    public class VideoId
    {
        public string kind { get; set; }
        public string videoId { get; set; }
        public string playlistId { get; set; }
    }

    public class ThumbnailUrl
    {
        public string url { get; set; }
    }

    public class Thumbnails
    {
        public ThumbnailUrl @default { get; set; }
        public ThumbnailUrl medium { get; set; }
        public ThumbnailUrl high { get; set; }
        public ThumbnailUrl standard { get; set; }
        public ThumbnailUrl maxres { get; set; }
    }

    public class Snippet
    {
        public string publishedAt { get; set; }
        public string title { get; set; }
        public Thumbnails thumbnails { get; set; }
        public string channelTitle { get; set; }

        /// <summary>
        /// Ignored for XML on the base type, so video snippets do not persist descriptions;
        /// YouTubePlaylistSnippet overrides it without the attribute so playlist descriptions are
        /// kept.
        /// </summary>
        [XmlIgnore]
        public virtual string description { get; set; }
    }

    public class YouTubePlaylistSnippet : Snippet
    {
        /// <summary>
        /// Overridden only to drop the inherited XmlIgnore, keeping playlist descriptions in the
        /// cache file.
        /// </summary>
        public override string description { get; set; }
    }

    public class YouTubePlaylistDetailSnippet : Snippet
    {
        // This is the song id when used in YouTube playlist API
        public VideoId resourceId { get; set; }
    }

    // Only show for YouTubeVideo API
    public class ContentDetails
    {
        public string duration { get; set; }
    }

    // Only show for YouTubeVideo API
    public class Statistics
    {
        /// <summary>
        /// The service sends the count as a JSON string, so the converter parses it into a long.
        /// </summary>
        [JsonConverter(typeof(LongToStringJsonConverter))]
        public long viewCount { get; set; }
    }

    // This is for YouTube Video API because playlist API does not return enough details
    public class YouTubeSongJson
    {
        public List<YouTubeSong> items { get; set; }
    }

    public class YouTubeVideoJson
    {
        public List<YouTubeVideoSong> items { get; set; }
    }

    // This is for YouTube search API
    public class YouTubeSearchPlaylistJson
    {
        public List<YouTubeSearchPlaylist> items { get; set; }
    }

    // These two are for YouTube playlist API
    public class YouTubePlaylistContentDetails
    {
        public int itemCount { get; set; }
    }

    public class YouTubePlaylistItem
    {
        /// <summary>
        /// Sent back on reload so the service can answer that nothing changed.
        /// </summary>
        public string etag { get; set; }
        public string id { get; set; }
        public YouTubePlaylistSnippet snippet { get; set; }
        public YouTubePlaylistContentDetails contentDetails { get; set; }
        public Status status { get; set; }
    }
}

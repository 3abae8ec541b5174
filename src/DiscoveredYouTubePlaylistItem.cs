/*
 * Wraps a YouTube playlist search result as a discovered cloud playlist that can act as a feed and
 * be added to the collection through the YouTube store. Create sanitizes the snippet title into
 * Name and stamps an invariant-culture ordering key once. The XmlIgnore properties are read live
 * from the wrapped YouTubePlaylist each time, so a missing snippet or contentDetails shows up as
 * null or zero rather than as an error.
 */
using System.Globalization;
using System.Xml.Serialization;

namespace Music
{
    [ShortName("y")]
    public class DiscoveredYouTubePlaylistItem : PlaylistItem, IFeedable
    {
        public YouTubePlaylistItem YouTubePlaylist { get; set; }
        public string OrderingKeyInternal { get; set; }

        public ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe)
        {
            return YouTubePlaylistData.Store.Instance.AddToCollection_NoSaveNoSync(this, subscribe);
        }

        public static DiscoveredYouTubePlaylistItem Create(YouTubePlaylistItem youTubePlaylistItem)
        {
            return new DiscoveredYouTubePlaylistItem
            {
                Name = CommonUtilities.Sanitize(youTubePlaylistItem.snippet.title),
                Type = PlaylistType.Cloud,
                YouTubePlaylist = youTubePlaylistItem,
                OrderingKeyInternal = OrderingAware.GetNextOrderingKey().ToString(CultureInfo.InvariantCulture),
            };
        }

        [XmlIgnore]
        public FeedType FeedType => FeedType.YouTubePlaylist;

        /// <summary>
        /// The playlist's id string is used unchanged as the feed URL and, through PlaylistId, as
        /// its identity.
        /// </summary>
        [XmlIgnore]
        public string FeedUrl => YouTubePlaylist.id;

        [XmlIgnore]
        public override string PlaylistId => FeedUrl;

        [XmlIgnore]
        public override string SongExample => CommonUtilities.GetOrDefault(NormalizedHtmlLongDescription, AppResource.String.title_youtube);

        /// <summary>
        /// Only the medium thumbnail is used, and a missing level anywhere in the chain yields
        /// null.
        /// </summary>
        [XmlIgnore]
        public override string CoverArtUri => YouTubePlaylist.snippet?.thumbnails?.medium?.url;

        /// <summary>
        /// This can be null, whereas the SoundCloud counterpart substitutes an empty string.
        /// </summary>
        [XmlIgnore]
        public override string HtmlLongDescription => YouTubePlaylist.snippet?.description;

        [XmlIgnore]
        public override string PlaylistTypeDescription
        {
            get
            {
                var snippet = YouTubePlaylist.snippet;
                if (snippet == null)
                {
                    // Without a snippet there is no channel to name, so no description is given at
                    // all.
                    return null;
                }

                return CommonUtilities.GetOrDefault(snippet.channelTitle, AppResource.String.title_unknown_artist);
            }
        }

        [XmlIgnore]
        public override int DisplaySongCount => YouTubePlaylist.contentDetails?.itemCount ?? 0;

        [XmlIgnore]
        protected override string OrderingKey => OrderingKeyInternal;
    }
}

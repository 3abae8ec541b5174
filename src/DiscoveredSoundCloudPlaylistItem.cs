/*
 * Wraps a SoundCloud playlist found through discovery as a cloud PlaylistItem that can also act as
 * a feed and be added to the collection. Create takes a sanitized copy of the title as Name and
 * stamps an ordering key once, at creation. Every display property is computed on read from the
 * wrapped SoundCloudPlaylist and marked XmlIgnore. As a result, the wrapped playlist and
 * OrderingKeyInternal are the state this class adds for serialization.
 * AddToCollection_NoSaveNoSync hands the item to the SoundCloud store.
 */
using System.Globalization;
using System.Xml.Serialization;

namespace Music
{
    [ShortName("s")]
    public class DiscoveredSoundCloudPlaylistItem : PlaylistItem, IFeedable
    {
        public SoundCloudPlaylist SoundCloudPlaylist { get; set; }
        public string OrderingKeyInternal { get; set; }

        public ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe)
        {
            // The store does the adding. Nothing here saves or syncs, so the caller has to do that
            // afterwards.
            return SoundCloudPlaylistData.Store.Instance.AddToCollection_NoSaveNoSync(this, subscribe);
        }

        public static DiscoveredSoundCloudPlaylistItem Create(SoundCloudPlaylist soundCloudPlaylist)
        {
            return new DiscoveredSoundCloudPlaylistItem
            {
                Name = CommonUtilities.Sanitize(soundCloudPlaylist.title),
                Type = PlaylistType.Cloud,
                SoundCloudPlaylist = soundCloudPlaylist,
                OrderingKeyInternal = OrderingAware.GetNextOrderingKey().ToString(CultureInfo.InvariantCulture),
            };
        }

        [XmlIgnore]
        public FeedType FeedType => FeedType.SoundCloudPlaylist;

        [XmlIgnore]
        public string FeedUrl => SoundCloudPlaylist.id.ToString(CultureInfo.InvariantCulture);

        [XmlIgnore]
        public override string PlaylistId => FeedUrl;

        [XmlIgnore]
        public override string SongExample => CommonUtilities.GetOrDefault(NormalizedHtmlLongDescription, AppSettingsData.SoundCloudTitle);

        [XmlIgnore]
        public override string CoverArtUri
        {
            get
            {
                var artwork_url = SoundCloudPlaylist.artwork_url;
                // A playlist without its own artwork falls back to its owner's avatar. The result
                // is still null when there is no user.
                if (string.IsNullOrEmpty(artwork_url))
                {
                    artwork_url = SoundCloudPlaylist.user?.avatar_url;
                }
                return artwork_url;
            }
        }

        [XmlIgnore]
        public override string HtmlLongDescription => SoundCloudPlaylist.description ?? string.Empty;

        [XmlIgnore]
        public override string PlaylistTypeDescription
        {
            get
            {
                var user = SoundCloudPlaylist.user;
                // A missing user gives null. A user without a username gives the unknown-artist
                // text instead.
                if (user == null)
                {
                    return null;
                }

                return CommonUtilities.GetOrDefault(user.username, AppResource.String.title_unknown_artist);
            }
        }

        [XmlIgnore]
        public override int DisplaySongCount => SoundCloudPlaylist.track_count;

        [XmlIgnore]
        protected override string OrderingKey => OrderingKeyInternal;
    }
}

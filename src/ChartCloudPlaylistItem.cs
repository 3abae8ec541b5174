/*
 * Wraps a CloudPlaylist as a playlist item for charts, feeds and backdrops. Create copies the
 * name, marks the type as Cloud and assigns a fresh ordering key. The XmlIgnore members are
 * computed from the wrapped playlist, so CloudPlaylist must be set before any of them is read.
 * Only CloudPlaylist, OrderingKeyInternal and the base members are serialized.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Music
{
    [ShortName("c")]
    public class ChartCloudPlaylistItem : PlaylistItem, IFeedable, IBackdropItem
    {
        public CloudPlaylist CloudPlaylist { get; set; }
        public string OrderingKeyInternal { get; set; }

        [XmlIgnore]
        public FeedType FeedType => Music.FeedType.CloudPlaylist;
        [XmlIgnore]
        public string FeedUrl => this.CloudPlaylist.BlobName;
        [XmlIgnore]
        public override string PlaylistId => this.FeedUrl;

        [XmlIgnore]
        public override string SongExample => this.CloudPlaylist.SongExample;

        [XmlIgnore]
        public override string CoverArtUri
        {
            get
            {
                // When Spotify cover art is not allowed, the processed ImageUrl is used; otherwise
                // the OriginalImageUrl is used.
                return AppSettingsData.AllowSpotifyCoverArt == false ? this.CloudPlaylist.ImageUrl : this.CloudPlaylist.OriginalImageUrl;
            }
        }

        [XmlIgnore]
        public override int DisplaySongCount => this.CloudPlaylist.SongCount;

        /// <summary>
        /// The ordering key is stored as a settable string so that it survives serialization; the
        /// computed override just reads it back.
        /// </summary>
        [XmlIgnore]
        protected override string OrderingKey => this.OrderingKeyInternal;

        public static ChartCloudPlaylistItem Create(CloudPlaylist playlist)
        {
            return new ChartCloudPlaylistItem()
            {
                Name = playlist.Name,
                Type = PlaylistType.Cloud,
                CloudPlaylist = playlist,
                OrderingKeyInternal = OrderingAware.GetNextOrderingKey().ToString(CultureInfo.InvariantCulture)
            };
        }

        public ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe)
        {
            // Delegates to the cloud-playlist store singleton, passing this item and the optional
            // subscribe flag unchanged.
            return CloudPlaylistData.Store.Instance.AddToCollection_NoSaveNoSync(this, subscribe);
        }

        public string GetImageUrl()
        {
            return this.CoverArtUri;
        }

        public bool ShouldShowCenterWithBlurBackground()
        {
            return true;
        }

        /// <summary>
        /// Opens the playlist detail page with PlayType.None; the caller cannot await it.
        /// </summary>
        public async void OnClick()
        {
            await ItemActionHelper.ShowPlaylistDetailPage(this, PlayType.None);
        }
    }
}

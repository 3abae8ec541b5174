/*
 * Keeps a followed curated playlist from the app's blob store up to date with its blob. Create
 * either reuses an item already in the collection, turns a chart entry into one, or builds one
 * from a blob name and loads it without its songs. HttpGetToBytes fetches the decompressed blob,
 * and ReloadFromBytes_NotSave parses it, caches it under CacheFileName, and updates the name, the
 * shown fields and the two song views. Saving and subscribing both go through the shared
 * CloudPlaylistData store.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// Persisted subscribable curated playlist from the app's blob store; only CloudPlaylist,
    /// LastReloadUtcTicks, Subscribed and base fields are serialized. Its songs come from the
    /// ".cloudplaylist.xml" cache of the playlist blob.
    /// </summary>
    [ShortName(ShortNameAttribute.CloudPlaylistItemShortName)]
    public class CollectionCloudPlaylistItem : CollectionFeedPlaylistItemBase, ISubscribableItem, IFeedable, IRecentlyPlayedItem
    {
        #region Properties
        /// <summary>
        /// The suffix of CacheFileName; the file holds the raw XML of the last blob that parsed.
        /// </summary>
        public const string CacheFileExtension = ".cloudplaylist.xml";

        public CloudPlaylist CloudPlaylist { get; set; }

        [XmlIgnore]
        public FeedType FeedType => FeedType.CloudPlaylist;

        /// <summary>
        /// The blob name serves as the feed URL, the playlist id and the cache file name seed.
        /// </summary>
        [XmlIgnore]
        public override string FeedUrl => CloudPlaylist.BlobName;

        /// <summary>
        /// The playlist's tracks as YouTube songs (its SongsView) and as Online music songs, shown
        /// on separate pages.
        /// </summary>
        [XmlIgnore]
        public SortedSetObservableCollection<PlaylistSongItem> YouTubeSongsView => SongsView;

        [XmlIgnore]
        public SortedSetObservableCollection<PlaylistSongItem> OnlineMusicSongsView { get; } = new SortedSetObservableCollection<PlaylistSongItem>();

        [XmlIgnore]
        public override string SongExample => CommonUtilities.GetOrDefault(CloudPlaylist.SongExample, base.SongExample);

        /// <summary>
        /// AllowSpotifyCoverArt is true only in Root self-host mode, so the public release shows
        /// ImageUrl and Root mode shows OriginalImageUrl.
        /// </summary>
        [XmlIgnore]
        public override string CoverArtUri => AppSettingsData.AllowSpotifyCoverArt == false ? CloudPlaylist.ImageUrl : CloudPlaylist.OriginalImageUrl;

        [XmlIgnore]
        public override string HtmlLongDescription => CloudPlaylist.Description;

        /// <summary>
        /// Until songs are loaded (Create by feed URL passes populateSongs false), the count the
        /// blob states is shown instead.
        /// </summary>
        [XmlIgnore]
        public override int DisplaySongCount => Songs.Count > 0 ? Songs.Count : CloudPlaylist.SongCount;
        #endregion

        #region ISubscribable

        /// <summary>
        /// The name is built from the blob name, so each followed playlist gets its own cache file.
        /// </summary>
        [XmlIgnore]
        public string CacheFileName => CommonUtilities.GetDigitLowerLetterHyphen(FeedUrl) + CacheFileExtension;

        #region Constructor

        public static CollectionCloudPlaylistItem Create(IFeedable playlistItem)
        {
            // An item already in the collection is returned as is, not copied, so its songs and
            // subscription state stay.
            if (playlistItem is CollectionCloudPlaylistItem result)
            {
                return result;
            }

            if (playlistItem is ChartCloudPlaylistItem chartItem)
            {
                // The chart entry's CloudPlaylist object is shared with the new item, not copied;
                // LastReloadUtcTicks starts at 0.
                return new CollectionCloudPlaylistItem
                {
                    Name = chartItem.Name,
                    Type = PlaylistType.Cloud,
                    CloudPlaylist = chartItem.CloudPlaylist
                };
            }

            // Only already-collected items or chart playlists can be converted.
            throw new ArgumentException("playlistItem");
        }

        public static async Task<OperationResult<CollectionCloudPlaylistItem>> Create(string feedUrl)
        {
            // Only BlobName is known here; the reload fills the rest of CloudPlaylist from the
            // blob or its cache.
            var item = new CollectionCloudPlaylistItem
            {
                Type = PlaylistType.Cloud,
                CloudPlaylist = new CloudPlaylist { BlobName = feedUrl }
            };

            // Without songs, only the playlist's details are loaded; the song views stay empty
            // until a later reload fills them.
            var reloadResult = await item.ReloadFromSource_CacheFile_NotSave(populateSongs: false);
            if (reloadResult.Code != ResultCode.Success)
            {
                // The failing code is passed on with no item, so a playlist that cannot be loaded
                // is never returned.
                return new OperationResult<CollectionCloudPlaylistItem>(reloadResult.Code);
            }

            return new OperationResult<CollectionCloudPlaylistItem>(ResultCode.Success, item);
        }
        #endregion
        #endregion

        #region Method

        public Task SaveData()
        {
            // Saves the whole CloudPlaylistData store, not just this item.
            return CloudPlaylistData.Store.SaveAsync();
        }

        public Task<OperationResult<byte[]>> HttpGetToBytes(string url, DateTimeOffset ifModifiedSince)
        {
            // GetPlaylist takes a blob name and builds the storage address itself, so url here is
            // a blob name, not a full address.
            return CloudPlaylistManager.GetPlaylist(url, ifModifiedSince);
        }

        static CloudPlaylist DeserializeFromBytes(byte[] xml, bool cacheXmlToFile, string cacheFileName)
        {
            var result = CommonUtilities.Deserialize_NoThrow<CloudPlaylist>(xml, cacheFileName);

            // The cache file is written only after a successful parse.
            if (result != null && cacheXmlToFile)
            {
                StorageFileManager.WriteAllBytes_NoThrow(cacheFileName, xml);
            }

            return result;
        }

        public async Task<bool?> ReloadFromBytes_NotSave(byte[] xml, bool cacheXmlToFile, bool populateSongs)
        {
            // Parsing and the cache write run on the thread pool, off the calling thread.
            var result = await Task.Run(() => DeserializeFromBytes(xml, cacheXmlToFile, CacheFileName));

            if (result == null)
            {
                Logger.LogEvent_Message("ParseError", ("CloudPlaylist", FeedUrl));
                // Null tells the caller that parsing failed, as distinct from false for an
                // unchanged playlist.
                return null;
            }

            // The blob name is kept, so a blob that names itself otherwise cannot move the feed.
            result.BlobName = FeedUrl;

            bool isModified = false;
            // An empty name in the blob keeps the current name.
            if (!string.IsNullOrEmpty(result.Name) && Name != result.Name)
            {
                isModified = true;
                Name = result.Name;
                // Only an item already in the store's FeedItems has its place in the ordering
                // fixed; an item just made by Create(feedUrl) is not there yet.
                if (CloudPlaylistData.Store.Instance.FeedItems.ContainsKey(FeedUrl))
                {
                    CloudPlaylistData.Store.Instance.EnsureOrdering_NotSave(this);
                }
            }

            // Compares against the old CloudPlaylist, which stays in place until the new one is
            // assigned below.
            if (CloudPlaylist.Description != result.Description || CloudPlaylist.SongExample != result.SongExample ||
                CloudPlaylist.ImageUrl != result.ImageUrl || CloudPlaylist.OriginalImageUrl != result.OriginalImageUrl || CloudPlaylist.SongCount != result.SongCount)
            {
                isModified = true;
                QueueInvalidateProperty(nameof(HtmlLongDescription));
                QueueInvalidateProperty(nameof(NormalizedHtmlLongDescription));
                QueueInvalidateProperty(nameof(SongExample));
                QueueInvalidateProperty(nameof(CoverArtUri));
                QueueInvalidateProperty(nameof(DisplaySongCountString));
            }

            // Filling the songs always counts as a change, even when they are the same as before.
            if (populateSongs)
            {
                isModified = true;
                // A song list missing from the blob is treated as empty.
                var youTubeSongs = (result.YouTubeSongs ?? []).Select(k => PlaylistSongItem.Create(DiscoveredSongItem.Create(k, SongCreatedBy.CloudPlaylist), this)).ToArray();
                var onlineMusicSongs = (result.SoundCloudSongs ?? []).Select(k => PlaylistSongItem.Create(DiscoveredSongItem.Create(k, SongCreatedBy.CloudPlaylist), this)).ToArray();
                SongsView.AddRangeInOrder(youTubeSongs, freezeCache: true, remove: _ => true);
                OnlineMusicSongsView.AddRangeInOrder(onlineMusicSongs, freezeCache: true, remove: _ => true);
            }

            CloudPlaylist = result;
            // Queued invalidations are raised only after CloudPlaylist holds the new data.
            CommitInvalidateProperty();

            // This method never saves; the caller saves when it needs to.
            return isModified;
        }

        public Task ReloadFeed(ReloadOption reloadOption)
        {
            return this.DoReload(reloadOption);
        }

        public Task<OperationResult<bool>> ReloadFromSource_CacheFile_NotSave(bool populateSongs)
        {
            return this.DoReloadFromSource_CacheFile_NotSave(populateSongs);
        }

        /// <summary>
        /// Call this function when subscribe or unsubscribe. It will handle add/remove from collection.
        /// </summary>
        public void ToggleSubscribe_SaveSync(bool undo)
        {
            // Both subscription calls hand the item to the shared store, which keeps the
            // collection.
            CloudPlaylistData.Store.Instance.ToggleSubscribe_SaveSync(this, undo);
        }

        public ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe)
        {
            return CloudPlaylistData.Store.Instance.AddToCollection_NoSaveNoSync(this, subscribe);
        }
        #endregion
    }
}

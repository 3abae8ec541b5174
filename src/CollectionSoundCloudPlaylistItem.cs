/*
 * Keeps a SoundCloud playlist in the collection and refreshes it from its detail. The detail comes
 * in as JSON through HttpGetToBytes and is turned into XML bytes. ReloadFromBytes_NotSave parses
 * those bytes, writes the cache file, updates the name and queues property invalidations. It can
 * also rebuild the song list, then stores the parsed detail in SoundCloudPlaylist, which most
 * display properties read. Name changes go through SoundCloudPlaylistData.Store, which also keeps
 * the subscription state and saves the data.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// Persisted subscribable SoundCloud playlist; only SoundCloudPlaylist, LastReloadUtcTicks,
    /// Subscribed and base fields are serialized. Its tracks come from the ".soundcloudplaylist.xml"
    /// cache of the playlist detail.
    /// </summary>
    [ShortName(ShortNameAttribute.SoundCloudPlaylistItemShortName)]
    public class CollectionSoundCloudPlaylistItem : CollectionFeedPlaylistItemBase, ISubscribableItem, IFeedable, IRecentlyPlayedItem
    {
        #region Properties
        public const string CacheFileExtension = ".soundcloudplaylist.xml";

        /// <summary>
        /// FeedUrl, CoverArtUri, HtmlLongDescription and the other display properties dereference
        /// this without a null check, so it must be set before any of them is read; both Create
        /// methods set it.
        /// </summary>
        public SoundCloudPlaylist SoundCloudPlaylist { get; set; }

        [XmlIgnore]
        public FeedType FeedType => FeedType.SoundCloudPlaylist;

        /// <summary>
        /// The numeric playlist id, formatted invariantly, serves as the feed URL and playlist id.
        /// </summary>
        [XmlIgnore]
        public override string FeedUrl => SoundCloudPlaylist.id.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// With no loaded songs and a zero track_count, the SoundCloud title stands in for the
        /// example line.
        /// </summary>
        [XmlIgnore]
        public override string SongExample => DisplaySongCount > 0 ? base.SongExample : AppSettingsData.SoundCloudTitle;

        /// <summary>
        /// The playlist artwork is used unless it is null or whitespace; the uploader's avatar is
        /// the fallback.
        /// </summary>
        [XmlIgnore]
        public override string CoverArtUri => CommonUtilities.GetOrDefault(SoundCloudPlaylist.artwork_url, SoundCloudPlaylist.user?.avatar_url);

        [XmlIgnore]
        public override string HtmlLongDescription => SoundCloudPlaylist.description ?? string.Empty;

        [XmlIgnore]
        public override string PlaylistTypeDescription
        {
            get
            {
                var user = SoundCloudPlaylist.user;
                // With no user, null is returned; only a present user with a blank username gets
                // the unknown-artist label.
                if (user == null) return null;

                return CommonUtilities.GetOrDefault(user.username, AppResource.String.title_unknown_artist);
            }
        }

        /// <summary>
        /// Loaded songs win over the detail's count, e.g. 0 loaded songs with track_count 25 shows
        /// 25, while 12 loaded songs shows 12.
        /// </summary>
        [XmlIgnore]
        public override int DisplaySongCount => Songs.Count > 0 ? Songs.Count : SoundCloudPlaylist.track_count;
        #endregion

        #region ISubscribable

        /// <summary>
        /// FeedUrl holds only digits, so the name is the id plus the extension, e.g. id 12345 gives
        /// "12345.soundcloudplaylist.xml".
        /// </summary>
        [XmlIgnore]
        public string CacheFileName => CommonUtilities.GetDigitLowerLetterHyphen(FeedUrl) + CacheFileExtension;

        #region Constructor

        public static CollectionSoundCloudPlaylistItem Create(IFeedable playlistItem)
        {
            if (playlistItem is CollectionSoundCloudPlaylistItem result)
            {
                return result;
            }

            // The new item holds the same SoundCloudPlaylist reference as the discovered playlist.
            if (playlistItem is DiscoveredSoundCloudPlaylistItem soundCloudCandidate)
            {
                return new CollectionSoundCloudPlaylistItem
                {
                    Name = soundCloudCandidate.Name,
                    Type = PlaylistType.Cloud,
                    SoundCloudPlaylist = soundCloudCandidate.SoundCloudPlaylist
                };
            }

            // Only already-collected items or discovered playlists can be converted.
            throw new ArgumentException("playlistItem");
        }

        public static async Task<OperationResult<CollectionSoundCloudPlaylistItem>> Create(string feedUrl)
        {
            var item = new CollectionSoundCloudPlaylistItem
            {
                Type = PlaylistType.Cloud,
                SoundCloudPlaylist = new SoundCloudPlaylist { id = long.Parse(feedUrl, NumberStyles.None, CultureInfo.InvariantCulture) }
            };

            // Only the detail is read here; the song list stays empty and nothing is saved.
            var reloadResult = await item.ReloadFromSource_CacheFile_NotSave(populateSongs: false);
            if (reloadResult.Code != ResultCode.Success)
            {
                return new OperationResult<CollectionSoundCloudPlaylistItem>(reloadResult.Code);
            }

            return new OperationResult<CollectionSoundCloudPlaylistItem>(ResultCode.Success, item);
        }
        #endregion
        #endregion

        #region Method

        public Task SaveData()
        {
            return SoundCloudPlaylistData.Store.SaveAsync();
        }

        /// <summary>
        /// The detail comes as JSON and is cached as XML, like the other playlist caches; there is
        /// no conditional request, so ifModifiedSince is not used.
        /// </summary>
        public async Task<OperationResult<byte[]>> HttpGetToBytes(string url, DateTimeOffset ifModifiedSince)
        {
            var result = await SoundCloudProvider.LoadSinglePlaylistDetail(url);
            // A failed request leaves playlist null without parsing the response.
            var playlist = result.Code == ResultCode.Success ? CommonUtilities.ReadToObject<SoundCloudPlaylist>(result.Result, url) : null;
            if (playlist == null)
            {
                // Failed request codes pass through as they are; a successful request whose JSON
                // does not parse becomes Error. Both carry an empty byte array.
                return new OperationResult<byte[]>(result.Code == ResultCode.Success ? ResultCode.Error : result.Code, Array.Empty<byte>());
            }

            using (var stream = new MemoryStream())
            {
                // The detail is re-serialized as XML, so fresh downloads and the cache file are
                // read by the same XML deserializer.
                CommonUtilities.Serialize_Throwable(playlist, typeof(SoundCloudPlaylist), stream);
                return new OperationResult<byte[]>(ResultCode.Success, stream.ToArray());
            }
        }

        static SoundCloudPlaylist DeserializeFromBytes(byte[] xml, bool cacheXmlToFile, string cacheFileName)
        {
            var result = CommonUtilities.Deserialize_NoThrow<SoundCloudPlaylist>(xml, cacheFileName);

            // The cache file is written only after a successful parse.
            if (result != null && cacheXmlToFile)
            {
                StorageFileManager.WriteAllBytes_NoThrow(cacheFileName, xml);
            }

            return result;
        }

        public async Task<bool?> ReloadFromBytes_NotSave(byte[] xml, bool cacheXmlToFile, bool populateSongs)
        {
            // Parsing and the cache file write run on the thread pool.
            var result = await Task.Run(() => DeserializeFromBytes(xml, cacheXmlToFile, CacheFileName));

            if (result == null)
            {
                Logger.LogEvent_Message("ParseError", ("SoundCloudPlaylist", FeedUrl));
                // Null means a parse failure, as opposed to false, which means nothing changed.
                return null;
            }

            bool isModified = false;
            var newName = CommonUtilities.Sanitize(result.title);
            // Empty sanitized titles are ignored, so a partial detail cannot clear the name.
            if (!string.IsNullOrEmpty(newName) && Name != newName)
            {
                isModified = true;
                Name = newName;
                // Reordering only applies when the store already lists this playlist under its
                // FeedUrl.
                if (SoundCloudPlaylistData.Store.Instance.FeedItems.ContainsKey(FeedUrl))
                {
                    SoundCloudPlaylistData.Store.Instance.EnsureOrdering_NotSave(this);
                }
            }

            // The old detail is compared with the new one before the assignment below replaces it;
            // if the assignment moved above this check, both sides would be the same and no change
            // would be seen.
            if (SoundCloudPlaylist.description != result.description || SoundCloudPlaylist.artwork_url != result.artwork_url ||
                SoundCloudPlaylist.user?.username != result.user?.username || SoundCloudPlaylist.track_count != result.track_count)
            {
                isModified = true;
                QueueInvalidateProperty(nameof(HtmlLongDescription));
                QueueInvalidateProperty(nameof(NormalizedHtmlLongDescription));
                QueueInvalidateProperty(nameof(CoverArtUri));
                QueueInvalidateProperty(nameof(PlaylistTypeDescription));
                QueueInvalidateProperty(nameof(DisplaySongCountString));
            }

            // The song list is refilled only on request. Null tracks count as none, and the remove
            // predicate accepts every existing entry.
            if (populateSongs)
            {
                isModified = true;
                SongsView.AddRangeInOrder(
                    (result.tracks ?? []).Select(k => PlaylistSongItem.Create(DiscoveredSongItem.Create(k, SongCreatedBy.SoundCloudPlaylist), this)),
                    freezeCache: true,
                    remove: _ => true);
            }

            // The invalidations are committed after the new detail is stored, so the properties
            // they name read the new values.
            SoundCloudPlaylist = result;
            CommitInvalidateProperty();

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
            SoundCloudPlaylistData.Store.Instance.ToggleSubscribe_SaveSync(this, undo);
        }

        public ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe)
        {
            return SoundCloudPlaylistData.Store.Instance.AddToCollection_NoSaveNoSync(this, subscribe);
        }
        #endregion
    }
}

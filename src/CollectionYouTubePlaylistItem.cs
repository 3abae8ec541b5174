/*
 * Wraps a YouTube playlist record from the API as a collection playlist that can be subscribed to,
 * reloaded as a feed and shown with its songs. HttpGetToBytes fetches the playlist detail and
 * serializes it to XML bytes of the type that ReloadFromBytes_NotSave deserializes, optionally
 * caches to disk and merges into this item. The merge compares the incoming metadata with the
 * current YouTubePlaylist, queues change notifications for each differing field, and only then
 * swaps in the new record and commits the notifications. SongsView and the derived properties are
 * marked XmlIgnore. Saving, subscription and collection membership are delegated to
 * YouTubePlaylistData.Store.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    [ShortName("y")]
    public class CollectionYouTubePlaylistItem : PlaylistItem, ISubscribableItem, IFeedable, IRecentlyPlayedItem
    {
        #region Properties
        /// <summary>
        /// Appended to the sanitized playlist id in CacheFileName, so each playlist gets its own
        /// cached XML file.
        /// </summary>
        public const string CacheFileExtension = ".youtubeplaylist.xml";

        public YouTubePlaylistItem YouTubePlaylist { get; set; }
        public long LastReloadUtcTicks { get; set; }

        private bool subscribed;
        public bool Subscribed
        {
            get
            {
                return subscribed;
            }
            set
            {
                // The change notification is raised only on a real change, so assigning the
                // current value again causes no update.
                if (value != subscribed)
                {
                    subscribed = value;
                    NotifyPropertyChanged(nameof(Subscribed));
                }
            }
        }

        [XmlIgnore]
        public FeedType FeedType
        {
            get
            {
                return FeedType.YouTubePlaylist;
            }
        }

        [XmlIgnore]
        public string FeedUrl
        {
            get
            {
                // The playlist id doubles as the feed URL; Create(string) stores its argument
                // here. YouTubePlaylist must be set before this is read.
                return YouTubePlaylist.id;
            }
        }

        [XmlIgnore]
        public override string PlaylistId
        {
            get
            {
                return FeedUrl;
            }
        }

        [XmlIgnore]
        public SortedSetObservableCollection<PlaylistSongItem> SongsView { get; } = new SortedSetObservableCollection<PlaylistSongItem>();

        [XmlIgnore]
        public override SortedSetObservableCollection<PlaylistSongItem> Songs
        {
            get
            {
                // Always the same SongsView instance, so IsSongCollectionEmpty, DisplaySongCount
                // and ReloadFromBytes_NotSave all work on one collection.
                return SongsView;
            }

            set
            {
                // Cannot set. Just ignore for now
            }
        }

        [XmlIgnore]
        public override string SongExample
        {
            get
            {
                // With no loaded songs and an item count of zero or missing, the localized YouTube
                // title is shown instead of an example song.
                if (base.DisplaySongCount > 0)
                {
                    return base.SongExample;
                }
                return AppResource.String.title_youtube;
            }
        }

        [XmlIgnore]
        public override string CoverArtUri
        {
            get
            {
                // Any missing level yields null, but YouTubePlaylist itself must not be null.
                return YouTubePlaylist.snippet?.thumbnails?.medium?.url;
            }
        }

        [XmlIgnore]
        public override string HtmlLongDescription
        {
            get
            {
                return YouTubePlaylist.snippet?.description;
            }
        }

        [XmlIgnore]
        public override string PlaylistTypeDescription
        {
            get
            {
                var snippet = YouTubePlaylist.snippet;
                // A missing snippet gives null; an existing snippet goes through GetOrDefault with
                // the unknown-artist text as the fallback.
                if (snippet == null) return null;

                return CommonUtilities.GetOrDefault(snippet.channelTitle, AppResource.String.title_unknown_artist);
            }
        }

        // When reload from source, this is a task that can be awaited.
        // We use this to avoid both playing and reloading at the same time
        TaskCompletionSource<object> loading;
        [XmlIgnore]
        public TaskCompletionSource<object> Loading
        {
            get
            {
                return loading;
            }
            set
            {
                // As with Subscribed, the notification fires only when a different task source is
                // assigned.
                if (value != loading)
                {
                    loading = value;
                    NotifyPropertyChanged(nameof(Loading));
                }
            }
        }
        #endregion

        #region ISubscribable

        [XmlIgnore]
        public string SubscribableName
        {
            get
            {
                return Name;
            }
        }

        [XmlIgnore]
        public string CacheFileName
        {
            get
            {
                // HttpGetToBytes checks whether this file exists to decide whether to send the
                // stored etag.
                return CommonUtilities.GetDigitLowerLetterHyphen(FeedUrl) + CacheFileExtension;
            }
        }

        [XmlIgnore]
        public bool IsSongCollectionEmpty
        {
            get
            {
                return Songs.Count == 0;
            }
        }

        [XmlIgnore]
        public TimeSpan DurationBetweenShortUpdate
        {
            get
            {
                // Short and long update intervals use the same constant.
                return Constants.DurationBetweenCloudPlaylistUpdate;
            }
        }

        [XmlIgnore]
        public TimeSpan DurationBetweenLongUpdate
        {
            get
            {
                return Constants.DurationBetweenCloudPlaylistUpdate;
            }
        }

        [XmlIgnore]
        public override int DisplaySongCount
        {
            get
            {
                // Loaded songs win; otherwise the API item count is used. Example: no songs and
                // itemCount 25 gives 25; no songs and no contentDetails gives 0.
                if (Songs.Count > 0) return Songs.Count;

                // This is an estimated value that will be wrong. The available songs can be less than this value
                return YouTubePlaylist.contentDetails?.itemCount ?? 0;
            }
        }

        #region Constructor

        public static CollectionYouTubePlaylistItem Create(IFeedable playlistItem)
        {
            // An item that is already a collection playlist is returned as is, not copied.
            var result = playlistItem as CollectionYouTubePlaylistItem;
            if (result != null)
            {
                return result;
            }

            var youTubeCandidate = playlistItem as DiscoveredYouTubePlaylistItem;
            if (youTubeCandidate != null)
            {
                // The new item shares the discovered item's YouTubePlaylist object rather than a
                // copy of it.
                return new CollectionYouTubePlaylistItem
                {
                    Name = youTubeCandidate.Name,
                    Type = PlaylistType.Cloud,
                    YouTubePlaylist = youTubeCandidate.YouTubePlaylist
                };
            }

            // Any other IFeedable type is rejected.
            throw new ArgumentException("playlistItem");
        }

        public static async Task<OperationResult<CollectionYouTubePlaylistItem>> Create(string feedUrl)
        {
            CollectionYouTubePlaylistItem item = new CollectionYouTubePlaylistItem();
            item.Type = PlaylistType.Cloud;
            // Only the id is known at this point; the reload fills in the rest of the record.
            item.YouTubePlaylist = new YouTubePlaylistItem { id = feedUrl };

            // Metadata only: songs are not populated, and the item is neither saved nor added to
            // the collection here.
            var saveResult = await item.ReloadFromSource_CacheFile_NotSave(populateSongs: false);
            if (saveResult.Code != ResultCode.Success)
            {
                return new OperationResult<CollectionYouTubePlaylistItem>(saveResult.Code);
            }
            else
            {
                return new OperationResult<CollectionYouTubePlaylistItem>(ResultCode.Success, item);
            }
        }
        #endregion
        #endregion

        #region Method

        public async Task SaveData()
        {
            // Saves the whole store, not just this playlist.
            await YouTubePlaylistData.Store.SaveAsync();
        }

        public async Task<OperationResult<byte[]>> HttpGetToBytes(string url, DateTimeOffset ifModifiedSince)
        {
            // Stays Error when the fetch succeeded but serialization failed, so the caller still
            // sees a failure.
            ResultCode resultCode = ResultCode.Error;
            string etag = String.Empty;
            // The stored etag is passed only when a cache file exists; otherwise the request goes
            // out with an empty etag.
            if (StorageFileManager.FileExists_NoThrow(CacheFileName))
            {
                etag = YouTubePlaylist?.etag ?? String.Empty;
            }

            OperationResult<YouTubeProvider.LoadPlaylistDetailResult> result = await YouTubeProvider.LoadSinglePlaylistDetail(url, etag);
            if (result.Code != ResultCode.Success)
            {
                resultCode = result.Code;
            }
            else
            {
                // Serialization runs on the thread pool; any exception is logged and turned into
                // null bytes.
                byte[] bytes = await Task.Run(() =>
                {
                    try
                    {
                        using (var stream = new MemoryStream())
                        {
                            CommonUtilities.Serialize_Throwable(result.Result, typeof(YouTubeProvider.LoadPlaylistDetailResult), stream);
                            return stream.ToArray();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e,
                            ("url", url));
                        return null; // Cannot serialize the user data
                    }
                });

                if (bytes != null)
                {
                    // Success after parsing
                    return new OperationResult<byte[]>(ResultCode.Success, bytes);
                }
            }

            // Every failure path returns an empty array, never null, together with the fetch code
            // or Error.
            return new OperationResult<byte[]>(resultCode, Array.Empty<byte>());
        }

        static private YouTubeProvider.LoadPlaylistDetailResult DeserializeFromBytes(byte[] xml, bool cacheXmlToFile, string cacheFileName)
        {
            // A null result skips the cache write, so only bytes that parsed are written to
            // cacheFileName.
            YouTubeProvider.LoadPlaylistDetailResult result = CommonUtilities.Deserialize_NoThrow<YouTubeProvider.LoadPlaylistDetailResult>(xml, cacheFileName);

            if (result != null && cacheXmlToFile)
            {
                StorageFileManager.WriteAllBytes_NoThrow(cacheFileName, xml);
            }

            return result;
        }

        public async Task<bool?> ReloadFromBytes_NotSave(byte[] xml, bool cacheXmlToFile, bool populateSongs)
        {
            var result = await Task.Run(() =>
            {
                // Deserialization and the optional cache write run off the calling thread.
                return DeserializeFromBytes(xml, cacheXmlToFile, CacheFileName);
            });

            if (result == null)
            {
                Logger.LogEvent_Message("ParseError", ("YouTubePlaylist", FeedUrl));
                // Null means the bytes could not be parsed; true or false report whether anything
                // changed.
                return null;
            }

            bool isModified = false;
            var newName = result.Playlist.snippet?.title;
            // Empty or missing values in the new data never clear existing metadata; each field is
            // only compared when the new value is present.
            if (!string.IsNullOrEmpty(newName))
            {
                if (Name != newName)
                {
                    isModified = true;
                    Name = newName;
                    // The store re-checks this item's ordering because the name changed.
                    YouTubePlaylistData.Store.Instance.EnsureOrdering_NotSave(this);
                }
            }

            var newDescription = result.Playlist.snippet?.channelTitle;
            if (!string.IsNullOrEmpty(newDescription))
            {
                // Compared against the old record, which stays in place until the new one is
                // assigned below.
                if (YouTubePlaylist.snippet?.channelTitle != newDescription)
                {
                    isModified = true;
                    QueueInvalidateProperty(nameof(PlaylistTypeDescription));
                }
            }

            var newImageUrl = result.Playlist.snippet?.thumbnails?.medium?.url;
            if (!string.IsNullOrEmpty(newImageUrl))
            {
                if (CoverArtUri != newImageUrl)
                {
                    isModified = true;
                    QueueInvalidateProperty(nameof(CoverArtUri));
                }
            }

            var newSongCount = result.Playlist.contentDetails?.itemCount;
            // newSongCount is nullable, and a null compared with 0 is false, so a missing or zero
            // count is skipped. Example: old 10 and new 12 marks the item modified.
            if (newSongCount > 0)
            {
                if (YouTubePlaylist.contentDetails?.itemCount != newSongCount)
                {
                    isModified = true;
                    QueueInvalidateProperty(nameof(DisplaySongCountString));
                }
            }

            var newRichDescription = result.Playlist.snippet?.description;
            if (!string.IsNullOrEmpty(newRichDescription))
            {
                if (HtmlLongDescription != newRichDescription)
                {
                    isModified = true;
                    QueueInvalidateProperty(nameof(HtmlLongDescription));
                    QueueInvalidateProperty(nameof(NormalizedHtmlLongDescription));
                    // A new description also invalidates SongExample, which depends on the display
                    // song count.
                    QueueInvalidateProperty(nameof(SongExample));
                }
            }

            if (populateSongs)
            {
                // Populating songs always reports a modification, even if the same songs arrive.
                isModified = true;
                // Songs from one of the user's own playlists are tagged differently from other
                // YouTube playlists.
                var createdBy = YouTubePlaylistData.Store.Instance.AllMyYouTubePlaylistIds.Contains(FeedUrl) ? SongCreatedBy.MyYouTubePlaylist : SongCreatedBy.YouTubePlaylist;
                SongsView.AddRangeInOrder(
                    result.Songs.Reverse<YouTubeSong>().Select(k => PlaylistSongItem.Create(DiscoveredSongItem.Create(k, createdBy), this)),
                    freezeCache: true);
            }

            // Assigned after all comparisons so they saw the old values; CommitInvalidateProperty
            // then raises the queued notifications against the new record.
            YouTubePlaylist = result.Playlist;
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
            YouTubePlaylistData.Store.Instance.ToggleSubscribe_SaveSync(this, undo);
        }

        public ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe)
        {
            // Returns whatever item the store places in the collection, which may not be this
            // instance.
            return YouTubePlaylistData.Store.Instance.AddToCollection_NoSaveNoSync(this, subscribe);
        }
        #endregion
    }
}

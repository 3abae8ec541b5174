using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// Persisted subscribable podcast backed by its RSS feed; the raw feed is cached in a
    /// ".podcast.xml" file and the episodes are rebuilt from it, so Songs is not serialized.
    /// </summary>
    [ShortName(ShortNameAttribute.PodcastItemShortName)]
    public class CollectionPodcastItem : PodcastItem, ISubscribableItem, IComparable<CollectionPodcastItem>
    {
        #region Properties
        public const string CacheFileExtension = ".podcast.xml";

        public override string FeedUrl { get; set; }
        public override string Name { get; set; }
        public override string Artist { get; set; }
        public override string CoverArtUri { get; set; }
        public override string CoverArtUriLarge { get; set; }
        public override string PrimaryGenreName { get; set; }
        public override int TrackCount { get; set; }
        public override long PubDateUtcTicks { get; set; }
        public string Summary { get; set; }
        public long LastReloadUtcTicks { get; set; }

        /// <summary>
        /// Downloaded episodes by unique id, kept even after they leave the feed, so downloads can
        /// be reconciled without loading the feed.
        /// </summary>
        public OrdinalIgnoreCaseDictionary<CollectionPodcastSongItem> DownloadedSongs { get; set; } = new OrdinalIgnoreCaseDictionary<CollectionPodcastSongItem>();

        private bool subscribed;
        public bool Subscribed
        {
            get
            {
                return subscribed;
            }
            set
            {
                if (value != subscribed)
                {
                    subscribed = value;
                    NotifyPropertyChanged(nameof(Subscribed));
                }
            }
        }

        [XmlIgnore]
        public SortedSetObservableCollection<CollectionPodcastSongItem> Songs { get; } = new SortedSetObservableCollection<CollectionPodcastSongItem>();

        [XmlIgnore]
        public string NormalizedSummary
        {
            get
            {
                if (!CachedPropertyBag.TryGetValue(nameof(NormalizedSummary), out var value))
                {
                    value = Summary?.NormalizeHtml() ?? string.Empty;
                    CachedPropertyBag[nameof(NormalizedSummary)] = value;
                }

                return (string)value;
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
        public string CacheFileName => CommonUtilities.GetDigitLowerLetterHyphen(FeedUrl) + CacheFileExtension;

        [XmlIgnore]
        public bool IsSongCollectionEmpty => Songs.Count == 0;

        /// <summary>
        /// Opening the page reloads after the short interval, so new episodes show up sooner than
        /// the background refresh brings them.
        /// </summary>
        [XmlIgnore]
        public TimeSpan DurationBetweenShortUpdate => Constants.DurationBetweenNonCriticalRefresh;

        [XmlIgnore]
        public TimeSpan DurationBetweenLongUpdate => Constants.DurationBetweenCloudPlaylistUpdate;

        #region Constructor

        public static CollectionPodcastItem Create(PodcastItem podcastItem)
        {
            if (podcastItem is CollectionPodcastItem result)
            {
                return result;
            }

            return new CollectionPodcastItem
            {
                FeedUrl = podcastItem.FeedUrl,
                Name = podcastItem.Name,
                Artist = podcastItem.Artist,
                CoverArtUri = podcastItem.CoverArtUri,
                CoverArtUriLarge = podcastItem.CoverArtUriLarge,
                PrimaryGenreName = podcastItem.PrimaryGenreName,
                TrackCount = podcastItem.TrackCount,
                PubDateUtcTicks = podcastItem.PubDateUtcTicks,
            };
        }

        public static async Task<OperationResult<CollectionPodcastItem>> Create(string feedUrl)
        {
            var item = new CollectionPodcastItem { FeedUrl = feedUrl };

            // Only the show details are read here; episodes are left unpopulated, and nothing is
            // saved.
            var reloadResult = await item.ReloadFromSource_CacheFile_NotSave(populateSongs: false);
            if (reloadResult.Code != ResultCode.Success)
            {
                return new OperationResult<CollectionPodcastItem>(reloadResult.Code);
            }

            return new OperationResult<CollectionPodcastItem>(ResultCode.Success, item);
        }
        #endregion
        #endregion

        #region Method

        public int CompareTo(CollectionPodcastItem other)
        {
            int result = StringComparer.CurrentCultureIgnoreCase.Compare(Name, other.Name);
            return result != 0 ? result : StringComparer.OrdinalIgnoreCase.Compare(FeedUrl, other.FeedUrl);
        }

        public Task SaveData()
        {
            return PodcastData.Store.SaveAsync();
        }

        public Task<OperationResult<byte[]>> HttpGetToBytes(string url, DateTimeOffset ifModifiedSince)
        {
            return HttpHelper.HttpGet(new HttpHelper.HttpRequest(url, "GET", null, ifModifiedSince), nameof(CollectionPodcastItem), async stream =>
            {
                using (var memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream);
                    return memoryStream.ToArray();
                }
            });
        }

        static rss DeserializeFromBytes(byte[] xml, bool cacheXmlToFile, string cacheFileName)
        {
            var result = CommonUtilities.Deserialize_NoThrow<rss>(xml, cacheFileName);

            // A feed without a channel is not cached, so a bad payload never replaces a good cache.
            if (result?.channel != null && cacheXmlToFile)
            {
                StorageFileManager.WriteAllBytes_NoThrow(cacheFileName, xml);
            }

            return result;
        }

        /// <summary>
        /// Returns null on parse failure, otherwise whether anything visible changed; the caller is
        /// responsible for saving.
        /// </summary>
        public async Task<bool?> ReloadFromBytes_NotSave(byte[] xml, bool cacheXmlToFile, bool populateSongs)
        {
            var result = await Task.Run(() => DeserializeFromBytes(xml, cacheXmlToFile, CacheFileName));

            var channel = result?.channel;
            if (channel == null)
            {
                Logger.LogEvent_Message("ParseError", ("Podcast", FeedUrl));
                return null;
            }

            var items = channel.item ?? Array.Empty<PodcastSong>();
            bool isModified = false;

            // Empty values from the feed are ignored, so a partial feed cannot clear known details.
            void Update<TValue>(TValue oldValue, TValue newValue, Action<TValue> setter, params string[] propertyNames)
            {
                if (Equals(newValue, default(TValue)) || Equals(newValue, string.Empty) || Equals(oldValue, newValue))
                {
                    return;
                }

                isModified = true;
                setter(newValue);
                foreach (var propertyName in propertyNames)
                {
                    QueueInvalidateProperty(propertyName);
                }
            }

            var oldName = Name;
            Update(Name, CommonUtilities.Sanitize(channel.title), v => Name = v, nameof(Name));
            Update(Artist, CommonUtilities.Sanitize(channel.itunesauthor), v => Artist = v, nameof(Artist), nameof(ArtistOrUnknown));
            Update(Summary, CommonUtilities.Sanitize(string.IsNullOrWhiteSpace(channel.itunessummary) ? channel.description : channel.itunessummary), v => Summary = v, nameof(Summary), nameof(NormalizedSummary));
            Update(CoverArtUri, CommonUtilities.Sanitize(channel.itunesimage?.href), v => CoverArtUri = CoverArtUriLarge = v, nameof(CoverArtUri), nameof(CoverArtUriLarge));
            Update(PrimaryGenreName, CommonUtilities.Sanitize(channel.itunescategory?.FirstOrDefault()?.text), v => PrimaryGenreName = v, nameof(PrimaryGenreName), nameof(TrackCountAndGenreOrLonely));
            Update(TrackCount, items.Length, v => TrackCount = v, nameof(TrackCount), nameof(TrackCountAndGenreOrLonely));
            Update(PubDateUtcTicks, items.Select(k => DateTimeFormatHelper.ParseInternetDateTime(k.pubDate).UtcTicks).DefaultIfEmpty().Max(), v => PubDateUtcTicks = v, nameof(PubDateUtcTicks), nameof(PubDateDescription));

            // A new name can change the item's place among the subscribed podcasts.
            if (oldName != Name && PodcastData.Store.Instance.FeedItems.ContainsKey(FeedUrl))
            {
                PodcastData.Store.Instance.EnsureOrdering_NotSave(this);
            }

            // Episodes already listed are kept current, so a refresh shows new episodes on an open page.
            if (populateSongs || !IsSongCollectionEmpty)
            {
                isModified = true;
                Songs.AddRangeInOrder(items.Where(k => !string.IsNullOrEmpty(k.enclosure?.url)).Select(k => CollectionPodcastSongItem.Create(k, this)), freezeCache: true, remove: _ => true);
            }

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
        /// Preloads the newest episode after subscribing; it counts as a preload, so reconcile may
        /// delete it again once newer episodes are downloaded.
        /// </summary>
        public async void EnqueueDownloadPodcast()
        {
            await ReloadFeed(ReloadOption.PopulateSongs);

            var newestSong = Songs.FirstOrDefault();
            if (newestSong != null)
            {
                await DownloadManager.Instance.Enqueue(newestSong, explicitDownload: false);
            }
        }

        /// <summary>
        /// Keeps a copy of a downloaded episode so it outlives the feed listing; an id not among
        /// the loaded episodes is ignored.
        /// </summary>
        public async Task EnsureDownloadedSongItemIsStored_Save(string songUniqueId)
        {
            if (DownloadedSongs.ContainsKey(songUniqueId))
            {
                return;
            }

            var song = Songs.FirstOrDefault(k => k.UniqueId.EqualsIgnoreCase(songUniqueId));
            if (song != null)
            {
                DownloadedSongs[songUniqueId] = song;
                await PodcastData.Store.SaveAsync();
            }
        }

        /// <summary>
        /// Call this function when subscribe or unsubscribe. It will handle add/remove from collection.
        /// </summary>
        public void ToggleSubscribe_SaveSync(bool undo)
        {
            PodcastData.Store.Instance.ToggleSubscribe_SaveSync(this, undo);
        }

        public override ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe)
        {
            return PodcastData.Store.Instance.AddToCollection_NoSaveNoSync(this, subscribe);
        }
        #endregion
    }
}

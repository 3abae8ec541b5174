/*
 * Caches metadata fetched for songs, keyed case-insensitively by song unique id, and fetches
 * missing fields in the background. OnBeforeBind decides whether a song needs a request, pushes it
 * onto a small bounded stack and starts a worker when none is running. The worker waits briefly,
 * drains the stack three songs at a time and saves the store once the stack is empty. Each fetch
 * writes its result into SongMetadata on the UI thread and raises SongMetadataChanged when it
 * succeeded.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;
namespace Music
{
    public class SongMetadataData
    {
        public static readonly StorageInstance<SongMetadataData> Store = new StorageInstance<SongMetadataData>(OnLoaded);

        public event EventHandler<string> SongMetadataChanged;

        public OrdinalIgnoreCaseDictionary<SongMetadata> SongMetadata { get; set; }

        /// <summary>
        /// Holds at most 12 pending requests; both OnBeforeBind and the worker lock it.
        /// </summary>
        readonly CircularStack<(SongItem songItem, SongMetadata songMetadata)> requestQueue = new CircularStack<(SongItem songItem, SongMetadata songMetadata)>(12);
        /// <summary>
        /// The last worker started; a new one is launched only after this one has completed.
        /// </summary>
        Task workerTask = Task.CompletedTask;

        public SongMetadata GetSongMetadata_Nullable(SongItem songItem)
        {
            if (SongMetadata.TryGetValue(songItem.UniqueId, out var metadata))
            {
                return metadata;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Songs with no missing metadata return at once. Cached metadata is applied to the song
        /// right away, even when a new request is also queued.
        /// </summary>
        public void OnBeforeBind(SongItem songItem, bool forceEvenNotExpired = false)
        {
            var metadataToExtract = songItem.SongItemImpl.MissingMetadata;
            if (metadataToExtract == MetadataType.None)
            {
                return;
            }

            bool requestQueued = false;

            ShouldRequest_UI(songItem, forceEvenNotExpired, out bool shouldRequest, out var metadata);

            if (shouldRequest)
            {
                // TryEnter does not wait: if the worker holds the lock at this moment, the request
                // is not queued for this bind.
                if (Monitor.TryEnter(requestQueue))
                {
                    try
                    {
                        requestQueue.Push((songItem, metadata));
                        requestQueued = true;
                    }
                    finally
                    {
                        Monitor.Exit(requestQueue);
                    }
                }
            }

            if (metadata != null)
            {
                songItem.InvalidateIfSongMetadataChanged(metadata);
            }

            // A worker is started only if this call queued something and the previous worker has
            // finished.
            if (requestQueued && workerTask.IsCompleted)
            {
                Logger.ShowDebugToast("Metadata task started");
                workerTask = MetadataRetrieverWorker();
            }
        }

        /// <summary>
        /// A song with no cached entry always asks, with null metadata. A succeeded entry never
        /// asks, and neither does one where every missing field is already filled. Otherwise it
        /// asks when forced or when the last attempt is older than
        /// DurationBetweenMetadataRequestAttempt. For example, missing Title and Duration, with
        /// Title set but DurationMsec 0, goes on to the time check.
        /// </summary>
        void ShouldRequest_UI(SongItem songItem, bool forceEvenNotExpired, out bool shouldRequest, out SongMetadata metadata)
        {
            var metadataToExtract = songItem.SongItemImpl.MissingMetadata;

            if (!SongMetadata.TryGetValue(songItem.UniqueId, out metadata))
            {
                shouldRequest = true;
                return;
            }

            if (metadata.IsSucceeded)
            {
                shouldRequest = false;
                return;
            }

            if (((metadataToExtract & MetadataType.Title) != MetadataType.Title || !string.IsNullOrEmpty(metadata.Title))
                && ((metadataToExtract & MetadataType.Artist) != MetadataType.Artist || !string.IsNullOrEmpty(metadata.Artist))
                && ((metadataToExtract & MetadataType.Album) != MetadataType.Album || !string.IsNullOrEmpty(metadata.Album))
                && ((metadataToExtract & MetadataType.CoverArtUri) != MetadataType.CoverArtUri || !string.IsNullOrEmpty(metadata.CoverArtUri))
                && ((metadataToExtract & MetadataType.Duration) != MetadataType.Duration || metadata.DurationMsec != 0))
            {
                shouldRequest = false;
                return;
            }

            shouldRequest = forceEvenNotExpired || CommonUtilities.TimePassThan(metadata.LastUpdateTimeUtcTicks, Constants.DurationBetweenMetadataRequestAttempt);
        }

        Task MetadataRetrieverWorker()
        {
            return Task.Run(async () =>
            {
                // The delay lets more binds queue songs before the first batch is taken.
                await Task.Delay(600).ConfigureAwait(false);

                var processedSongUniqueIds = new OrdinalIgnoreCaseStringSet();

                var popResults = new List<(SongItem songItem, SongMetadata metadata)>(3);
                var tasks = new List<Task>(3);

                while (true)
                {
                    popResults.Clear();
                    tasks.Clear();

                    lock (requestQueue)
                    {
                        requestQueue.TryPop(3, popResults);
                        if (popResults.Count == 0)
                        {
                            break;
                        }
                    }

                    // Each song is fetched at most once per worker run, so repeated requests for
                    // the same id are dropped; up to three fetches in a batch run concurrently.
                    foreach (var (songItem, metadata) in popResults)
                    {
                        if (processedSongUniqueIds.Add(songItem.UniqueId))
                        {
                            var m = metadata ?? new SongMetadata();
                            tasks.Add(UpdateMetadata(songItem, m));
                        }
                    }

                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }

                Logger.ShowDebugToast("Metadata task completed");

                await Store.SaveAsync();
            });
        }

        /// <summary>
        /// Skips songs that need the network while offline. Cover art is not requested if the song
        /// or the cached entry already has it.
        /// </summary>
        async Task UpdateMetadata(SongItem songItem, SongMetadata songMetadata)
        {
            if (!songItem.IsAvailableOffline)
            {
                if (await ConnectivityHelper.Instance.GetConnectivityState(false) == ConnectivityState.Offline)
                {
                    Logger.ShowDebugToast($"Skip metadata offline: {songItem.Name}");
                    return;
                }
            }

            Logger.ShowDebugToast($"Getting metadata: {songItem.Name}");

            var metadataToExtract = songItem.SongItemImpl.MissingMetadata;
            if (!string.IsNullOrEmpty(songItem.SongItemImpl.CoverArtUri) || !string.IsNullOrEmpty(songMetadata.CoverArtUri))
            {
                metadataToExtract &= ~MetadataType.CoverArtUri;
            }

            await MetadataRetriever.Instance.UpdateMetadata(songMetadata, songItem, metadataToExtract);

            // Captured before the cover art search, so a song whose metadata succeeded is still
            // reported even if the search finds nothing and clears IsSucceeded.
            bool notify = songMetadata.IsSucceeded;

            if (songMetadata.IsSucceeded
                && metadataToExtract.HasFlag(MetadataType.CoverArtUri)
                && string.IsNullOrEmpty(songItem.SongItemImpl.CoverArtUri)
                && string.IsNullOrEmpty(songMetadata.CoverArtUri))
            {
                var titleForSearch = songMetadata.Title;
                if (string.IsNullOrEmpty(titleForSearch))
                {
                    titleForSearch = songItem.SongItemImpl.Name;
                }

                var artistForSearch = songMetadata.GetArtist();
                if (string.IsNullOrEmpty(artistForSearch))
                {
                    artistForSearch = songItem.SongItemImpl.Artist;
                }

                songMetadata.CoverArtUri = await AzureHelper.HttpGetCoverArtAzureFunction(titleForSearch, artistForSearch);
                songMetadata.IsSucceeded = !string.IsNullOrEmpty(songMetadata.CoverArtUri);
            }

            // Stamped on every attempt, which paces the retry check in ShouldRequest_UI.
            songMetadata.LastUpdateTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;

            // add
            _ = UIManager.InvokeUIAsync(() =>
            {
                // The dictionary write and the event are moved to the UI thread instead of running
                // on the worker.
                SongMetadata[songItem.UniqueId] = songMetadata;

                if (notify)
                {
                    SongMetadataChanged?.Invoke(this, songItem.UniqueId);
                }
            });
        }

        /// <summary>
        /// Gives a new or loaded store an empty dictionary, which the lookups need.
        /// </summary>
        static void OnLoaded(SongMetadataData instance)
        {
            if (instance.SongMetadata == null)
            {
                instance.SongMetadata = new OrdinalIgnoreCaseDictionary<SongMetadata>();
            }
        }
    }
}

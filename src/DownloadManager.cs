/*
 * Tracks each song's download state by combining an in-memory set of songs whose enqueue is still
 * in progress with a persisted store of downloading, downloaded, preloaded and not-found items.
 * Enqueue resolves a URL and hands the song to a platform subclass, which later reports progress
 * and completion through the protected callbacks. Reconcile brings the store back in line with the
 * disk, the play queue and podcast data. Every state change raises DownloadStateChanged with the
 * song's unique id, and store changes are saved through DownloadData.Store.SaveAsync.
 */
#nullable enable
using System.Globalization;

namespace Music;

public abstract class DownloadManager
{
    public static DownloadManager Instance { get; }
        = new D.AndroidDownloadManager();

    /// <summary>
    /// GetDownloadState checks these in a fixed order: OnDevice, then Downloading, then Downloaded,
    /// falling back to Streaming.
    /// </summary>
    public enum DownloadState
    {
        Streaming,
        Downloading,
        Downloaded,
        OnDevice
    }

    /// <summary>
    /// Holds the ids between the start of Enqueue and its finally block, so a song reports
    /// Downloading before any platform reference exists, and so preloaded cleanup treats it as
    /// active.
    /// </summary>
    private readonly OrdinalIgnoreCaseStringSet enquingSongUniqueIds = [];
    /// <summary>
    /// Re-entry guard: a call that arrives while another Reconcile is suspended at an await returns
    /// at once and does none of its requested steps.
    /// </summary>
    private bool reconciling;

    #region Interfaces/Abstract

    /// <summary>
    /// The returned reference is stored in DownloadingItems and later matched against
    /// GetDownloadingReferences_NoThrow; Enqueue catches any exception thrown here.
    /// </summary>
    protected abstract Task<string> EnqueueThrowableInternal(
        SongItem songItem,
        string url,
        bool explicitDownload);

    /// <summary>
    /// Reconcile drops DownloadingItems entries whose reference is not in this set.
    /// </summary>
    protected abstract Task<OrdinalIgnoreCaseStringSet> GetDownloadingReferences_NoThrow();

    protected abstract Task<string> GetDownloadFolderPath();

    /// <summary>
    /// Must yield the same URI form as the DownloadedItems values, because dangling-file cleanup
    /// compares the two as strings.
    /// </summary>
    protected abstract string GetUriFromFilePath(string filePath);

    #endregion

    protected DownloadManager()
    {
    }

    public event EventHandler<string>? DownloadStateChanged;

    /// <summary>
    /// With addOrRemove true the id is added, otherwise removed; saving and notifying happen only
    /// when the set actually changed, so adding an id that is already present does nothing.
    /// </summary>
    public async Task RegisterNotFound_Notify(string songUniqueId, bool addOrRemove)
    {
        var data = DownloadData.Store.Instance;
        if ((addOrRemove && data.NotFoundItems.Add(songUniqueId)) ||
            (!addOrRemove && data.NotFoundItems.Remove(songUniqueId)))
        {
            Logger.ShowDebugMessageBox($"{nameof(RegisterNotFound_Notify)} {nameof(addOrRemove)}: {addOrRemove}");
            await DownloadData.Store.SaveAsync();
            NotifyDownloadStateChanged(songUniqueId);
        }
    }

    /// <summary>
    /// With notify false the store is still saved when something was deleted; only the events are
    /// suppressed.
    /// </summary>
    public async Task DeleteIfDownloaded_Notify(IEnumerable<string> songUniqueIds, bool notify = true)
    {
        var deletedSongUniqueIds = await DeleteDownloadedItems_NotSaveNotNotify(songUniqueIds);
        if (deletedSongUniqueIds.Count > 0)
        {
            await DownloadData.Store.SaveAsync();
            if (notify)
            {
                foreach (var s in deletedSongUniqueIds)
                {
                    NotifyDownloadStateChanged(s);
                }
            }
        }
    }

    /// <summary>
    /// The flag steps run in a fixed order, and later steps see what earlier ones removed. Store
    /// changes are saved once at the end, and only when some id was collected for notification.
    /// </summary>
    public async Task Reconcile(ReconcileDownloadOptions option)
    {
        if (reconciling)
        {
            return;
        }

        reconciling = true;
        try
        {
            // ReSharper disable once InlineTemporaryVariable
            var downloadData = DownloadData.Store.Instance;
            OrdinalIgnoreCaseStringSet songUniqueIdToNotify = [];
            if (option.HasFlag(ReconcileDownloadOptions.CheckFileExists_OnBeforePlay) &&
                downloadData.DownloadedItems.Count > 0)
            {
                // Iterates a snapshot, because removing entries while enumerating the dictionary
                // itself would throw.
                foreach (var pair in downloadData.DownloadedItems.ToArray())
                {
                    if (await StorageManager.Instance.ContentExists(pair.Value) != ResultCode.Success)
                    {
                        var songUniqueId = pair.Key;
                        downloadData.DownloadedItems.Remove(songUniqueId);
                        songUniqueIdToNotify.Add(songUniqueId);
                    }
                }
            }

            if (option.HasFlag(ReconcileDownloadOptions.DeletePreloadedSongs_NowPlaying) &&
                downloadData.PreloadedItems.Count > 0)
            {
                var songUniqueIdsInPlayQueue =
                    new OrdinalIgnoreCaseStringSet(NowPlayingData.Store.Instance.PlayQueue.Select(k => ((NowPlayingSongItem)k).UniqueId));
                // Only preloaded ids that also have a downloaded URI are actually removed, because
                // the delete helper skips ids without one; preloaded songs that are still
                // downloading are left for a later step.
                var songUniqueIdsToDelete = downloadData.PreloadedItems
                    .Where(k => !songUniqueIdsInPlayQueue.Contains(k) && !SongItem.IsPodcastSongItem(k))
                    .ToList();
                songUniqueIdToNotify.UnionWith(await DeleteDownloadedItems_NotSaveNotNotify(songUniqueIdsToDelete));
            }

            if (option.HasFlag(ReconcileDownloadOptions.ReconcilePodcastDownloadedItems_OnStartUp))
            {
                var podcastData = PodcastData.Store.Instance;

                List<string> songUniqueIdsToDelete = [];
                // Ids whose feed is still subscribed are only re-registered in the background. Ids
                // whose feed is gone are collected, and the deletion is deferred because the
                // dictionary being enumerated must not change.
                foreach (var songUniqueId in downloadData.DownloadedItems.Keys)
                {
                    if (SongItem.TryGetFeedUrl(songUniqueId, out var feedUrl))
                    {
                        if (podcastData.FeedItems.TryGetValue(feedUrl, out var podcastItem))
                        {
                            // ReSharper disable once InlineTemporaryVariable, LocalVariableHidesMember
                            var songUniqueId1 = songUniqueId;
                            CommonUtilities.FireAndForget(podcastItem.EnsureDownloadedSongItemIsStored_Save(songUniqueId1));
                        }
                        else
                        {
                            songUniqueIdsToDelete.Add(songUniqueId);
                        }
                    }
                }

                var podcastDataModified = false;
                foreach (var podcastItem in podcastData.FeedItems.Values)
                {
                    // i is the episode's rank within its feed, newest first, so the two newest
                    // episodes are never dropped for being preloaded. For example, with
                    // newest-first A, B, C where C is preloaded and has no playing record, only C
                    // is deleted.
                    var i = -1;
                    foreach (var podcastSongItem in podcastItem.DownloadedSongs.Values
                                 .OrderByDescending(k => k.PubDate)
                                 .ToArray())
                    {
                        i++;

                        var deleteSong = false;


                        // An episode whose id is no longer in DownloadedItems is dropped from the
                        // feed record whatever its rank.
                        if (!downloadData.DownloadedItems.ContainsKey(podcastSongItem.UniqueId))
                        {
                            deleteSong = true;
                        }

                        if (i >= 2)
                        {
                            if (downloadData.PreloadedItems.Contains(podcastSongItem.UniqueId))
                            {
                                // A preloaded older episode is kept only if it has a playing
                                // record whose last play is within
                                // Constants.DurationForPlayedPreloadedPodcast.
                                if (!PodcastPlayingData.Store.Instance.PlayingItems.TryGetValue(
                                        podcastSongItem.UniqueId,
                                        out var playItem) ||
                                    CommonUtilities.TimePassThan(
                                        playItem.LastPlayedTimeUtcTicks,
                                        Constants.DurationForPlayedPreloadedPodcast))
                                {
                                    deleteSong = true;
                                }
                            }
                        }

                        if (deleteSong)
                        {
                            podcastItem.DownloadedSongs.Remove(podcastSongItem.UniqueId);
                            // If the id is already gone from DownloadedItems, the delete helper
                            // skips it, so only the podcast record changes.
                            songUniqueIdsToDelete.Add(podcastSongItem.UniqueId);
                            podcastDataModified = true;
                        }
                    }
                }

                if (podcastDataModified)
                {
                    await PodcastData.Store.SaveAsync();
                }

                songUniqueIdToNotify.UnionWith(await DeleteDownloadedItems_NotSaveNotNotify(songUniqueIdsToDelete));
            }

            if (option.HasFlag(ReconcileDownloadOptions.DeleteDanglingFiles_OnStartUp))
            {
                // Files in the download folder whose URI matches no DownloadedItems value are
                // deleted. The store is not touched here, so this step alone triggers no save or
                // notification.
                var downloadUris = await GetDownloadedUrisFromDisk();
                if (downloadUris.Count > 0)
                {
                    OrdinalIgnoreCaseStringSet localUris = [];
                    foreach (var pair in downloadData.DownloadedItems)
                    {
                        if (TryGetDownloadedSongUri(pair.Key, out var uri))
                        {
                            localUris.Add(uri);
                        }
                    }

                    foreach (var dUri in downloadUris.Where(k => !localUris.Contains(k)))
                    {
                        await StorageManager.Instance.ContentDelete(dUri);
                    }
                }
            }

            if (option.HasFlag(ReconcileDownloadOptions.CleanUpDanglingDownoadingAndPreloaded_OnStartUp))
            {
                // clean up downloading songs
                if (downloadData.DownloadingItems.Count > 0)
                {
                    // Drops entries whose platform reference is no longer reported as active.
                    var downloadingReferences = await GetDownloadingReferences_NoThrow();

                    foreach (var songUniqueId in downloadData.DownloadingItems
                                 .Where(k => !downloadingReferences.Contains(k.Value.downloadReference))
                                 .Select(k => k.Key).ToList()
                            )
                    {
                        downloadData.DownloadingItems.Remove(songUniqueId);
                        songUniqueIdToNotify.Add(songUniqueId);
                    }
                }

                // clean up preloaded songs
                if (downloadData.PreloadedItems.Count > 0)
                {
                    // This runs after the downloading cleanup, so ids just removed there already
                    // count as inactive and lose their preloaded marker too.
                    var activeDownloads =
                        new OrdinalIgnoreCaseStringSet(
                            enquingSongUniqueIds.Union(downloadData.DownloadingItems.Keys)
                                .Union(downloadData.DownloadedItems.Keys));
                    foreach (var s in downloadData.PreloadedItems.Where(k => !activeDownloads.Contains(k)).ToList())
                    {
                        downloadData.PreloadedItems.Remove(s);
                        songUniqueIdToNotify.Add(s);
                    }
                }
            }

            // Events fire before the save, so handlers see the updated in-memory store.
            foreach (var s in songUniqueIdToNotify)
            {
                NotifyDownloadStateChanged(s);
            }

            if (songUniqueIdToNotify.Count > 0)
            {
                await DownloadData.Store.SaveAsync();
            }
        }
        finally
        {
            // Resetting in finally keeps an exception from blocking every later Reconcile.
            reconciling = false;
        }
    }

    /// <summary>
    /// Returns Success at once for a song that is not Streaming. Otherwise it marks the song as
    /// enqueuing, marks implicit downloads as preloaded, resolves the URI and asks the platform to
    /// enqueue it. A failed URI lookup or a platform exception leaves the result as Error.
    /// </summary>
    public async Task<ResultCode> Enqueue(SongItem songItem, bool explicitDownload)
    {
        var data = DownloadData.Store.Instance;

        var downloadDataModified = false;
        var result = ResultCode.Error;
        var addedToEnqueuing = false;
        try
        {
            if (GetDownloadState(songItem) != DownloadState.Streaming)
            {
                result = ResultCode.Success;
                return result;
            }

            enquingSongUniqueIds.Add(songItem.UniqueId);
            addedToEnqueuing = true;

            if (!explicitDownload)
            {
                data.PreloadedItems.Add(songItem.UniqueId);
                downloadDataModified = true;
            }

            NotifyDownloadStateChanged(songItem.UniqueId);

            var getUriResult = await songItem.GetUri(explicitDownload, true);

            if (getUriResult.Code == ResultCode.Success)
            {
                // ReSharper disable once InlineTemporaryVariable
                var url = getUriResult.Result;
                try
                {
                    var downloadReference = await EnqueueThrowableInternal(
                        songItem,
                        url,
                        explicitDownload);

                    // Stores the reference with progress 0 and total bytes 0; OnProgressChanged
                    // fills in the real values later.
                    data.DownloadingItems[songItem.UniqueId] = (downloadReference, 0, 0);
                    downloadDataModified = true;
                    result = ResultCode.Success;
                }
                catch (Exception enqueueException)
                {
                    Logger.LogException(enqueueException, ("url", url));
                    // ignored
                }
            }

            Logger.LogEvent(
                nameof(DownloadManager),
                ("GetUriResult", getUriResult.Code.ToString()),
                ("ExplicitDownload", explicitDownload.ToString(CultureInfo.InvariantCulture)),
                ("SongItemImpl", songItem.SongItemImpl.GetType().Name));
        }
        finally
        {
            // The preloaded marker survives only for an implicit download that succeeded; explicit
            // or failed enqueues never keep it.
            if (explicitDownload || result != ResultCode.Success)
            {
                data.PreloadedItems.Remove(songItem.UniqueId);
                downloadDataModified = true;
            }

            // The id is removed only if this call added it. An early return caused by another
            // in-flight enqueue of the same song therefore leaves that call's entry in place.
            if (addedToEnqueuing)
            {
                enquingSongUniqueIds.Remove(songItem.UniqueId);
            }

            // Fires even on the early return, so listeners always receive a final event.
            NotifyDownloadStateChanged(songItem.UniqueId);

            if (downloadDataModified)
            {
                await DownloadData.Store.SaveAsync();
            }
        }

        return result;
    }

    public DownloadState GetDownloadState(SongItem songItem)
    {
        if (songItem.IsOnDevice)
        {
            return DownloadState.OnDevice;
        }

        // Checked before the store so that a song whose URI is still being resolved already shows
        // as Downloading.
        if (enquingSongUniqueIds.Contains(songItem.UniqueId))
        {
            return DownloadState.Downloading;
        }

        var data = DownloadData.Store.Instance;

        if (data.DownloadingItems.ContainsKey(songItem.UniqueId))
        {
            return DownloadState.Downloading;
        }

        if (data.DownloadedItems.ContainsKey(songItem.UniqueId))
        {
            return DownloadState.Downloaded;
        }

        return DownloadState.Streaming;
    }

    public virtual bool TryGetDownloadedSongUri(string songUniqueId, out string uri)
    {
        return DownloadData.Store.Instance.DownloadedItems.TryGetValue(songUniqueId, out uri!);
    }

    /// <summary>
    /// Progress is bytesDownloaded divided by bytesTotal; for example, 250 of 1000 gives 0.25.
    /// Entries with a total of zero are skipped, which avoids a division by zero. Ids not in
    /// DownloadingItems are ignored, and nothing is saved here.
    /// </summary>
    protected void OnProgressChanged(
        ICollection<KeyValuePair<string, (long bytesDownloaded, long bytesTotal)>> songsUniqueIdToProgresses)
    {
        var downloadData = DownloadData.Store.Instance;

        foreach (var pair in songsUniqueIdToProgresses)
        {
            if (pair.Value.bytesTotal > 0)
            {
                var progress = (double)pair.Value.bytesDownloaded / pair.Value.bytesTotal;
                var songUniqueId = pair.Key;
                if (downloadData.DownloadingItems.TryGetValue(songUniqueId, out var item))
                {
                    if (item.progress != progress)
                    {
                        downloadData.DownloadingItems[songUniqueId] =
                            (item.downloadReference, progress, pair.Value.bytesTotal);
                        NotifyDownloadStateChanged(songUniqueId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A non-empty local URI records the song as downloaded, while an empty one counts as canceled
    /// or failed and removes its preloaded marker. The downloading entry is removed in both cases,
    /// and one save covers the whole batch.
    /// </summary>
    protected async Task OnDownloadCanceledFailedOrFinished(
        ICollection<KeyValuePair<string, string>> songUniqueIdToLocalUris)
    {
        var modified = false;
        var downloadData = DownloadData.Store.Instance;
        foreach (var pair in songUniqueIdToLocalUris)
        {
            var downloadDataModified = false;
            if (!string.IsNullOrEmpty(pair.Value))
            {
                downloadData.DownloadedItems[pair.Key] = pair.Value;
                downloadDataModified = true;
            }
            else if (downloadData.PreloadedItems.Remove(pair.Key))
            {
                downloadDataModified = true;
            }

            if (downloadData.DownloadingItems.Remove(pair.Key))
            {
                downloadDataModified = true;
            }

            if (downloadDataModified)
            {
                NotifyDownloadStateChanged(pair.Key);
                modified = true;
            }
        }

        if (modified)
        {
            await DownloadData.Store.SaveAsync();
        }
    }

    /// <summary>
    /// Acts only on ids that have a downloaded URI, removing their store entries before deleting
    /// the file. Because ContentDelete swallows errors, the entries are gone even if the file
    /// remains. The returned ids let callers save and notify.
    /// </summary>
    private async Task<ICollection<string>> DeleteDownloadedItems_NotSaveNotNotify(
        IEnumerable<string> songUniqueIdsToDelete)
    {
        var downloadData = DownloadData.Store.Instance;

        List<string> deletedSongUniqueIds = [];

        foreach (var songUniqueId in songUniqueIdsToDelete)
        {
            if (TryGetDownloadedSongUri(songUniqueId, out var uri))
            {
                deletedSongUniqueIds.Add(songUniqueId);
                downloadData.PreloadedItems.Remove(songUniqueId);
                downloadData.DownloadedItems.Remove(songUniqueId);
                await StorageManager.Instance.ContentDelete(uri);
            }
        }

        return deletedSongUniqueIds;
    }

    private Task<ICollection<string>> GetDownloadedUrisFromDisk()
    {
        // Runs on the thread pool. A missing folder or a logged error yields an empty list, so
        // Reconcile then deletes nothing.
        return Task.Run<ICollection<string>>(async () =>
        {
            string[] files = [];
            try
            {
                var downloadFolderPath = await GetDownloadFolderPath();
                if (Directory.Exists(downloadFolderPath))
                {
                    files = Directory.GetFiles(downloadFolderPath);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }

            return files.Select(k => GetUriFromFilePath(k)).ToList();
        });
    }

    private void NotifyDownloadStateChanged(string songUniqueId)
    {
        // Handlers run synchronously on the calling thread, with this instance as the sender.
        DownloadStateChanged?.Invoke(this, songUniqueId);
    }
}

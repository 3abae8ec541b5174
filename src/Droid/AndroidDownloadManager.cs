/*
 * Wraps the Android system download service to fetch songs and turns its results into
 * download-store updates. A download is handed to the system service and a 1.5-second polling
 * timer starts. Each tick queries every system download, matches each one by id to an entry in
 * DownloadingItems, and moves finished files into the app's Downloads folder. It removes finished,
 * failed and unmatched system entries and collects progress for the rest. Results reach the UI
 * thread through OnDownloadCanceledFailedOrFinished and OnProgressChanged, and the timer is then
 * kept or killed depending on whether anything is still downloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;


namespace Music.Droid
{
    public class AndroidDownloadManager : DownloadManager
    {
        /// <summary>
        /// The one polling timer, or null when not polling. Creation checks for null first, so
        /// repeated create calls keep the existing timer.
        /// </summary>
        private Timer pollingTimer;
        /// <summary>
        /// Set while a poll runs so that a timer tick arriving during a slow poll returns at once
        /// instead of querying and moving files a second time. It is a plain bool, not a lock.
        /// </summary>
        private bool invalidating;


        /// <summary>
        /// Polling resumes on activation only when the store still has downloads in flight; with
        /// none, no timer is created.
        /// </summary>
        public void OnAppActivated()
        {
            if (DownloadData.Store.Instance.DownloadingItems.Count > 0)
            {
                CreatePollingTimerIfNeeded();
            }
        }

        /// <summary>
        /// Polling stops in the background, while the system service keeps downloading. The next
        /// activation resumes polling if items remain.
        /// </summary>
        public void OnAppDeactivated()
        {
            KillPollingTimerIfNeeded();
        }

        /// <summary>
        /// Returns the system-assigned download id as a string. The store keeps that string, and
        /// the poller later turns it back into a long with long.Parse to match cursor rows.
        /// </summary>
        protected override string EnqueueThrowableInternal(SongItem songItem, string url, bool explicitDownload)
        {
            Android.App.DownloadManager.Request request = new Android.App.DownloadManager.Request(AndroidHelper.ParseUriNullable(url));
            Activity activity = App.Instance.CurrentActivity;
            request.SetTitle(songItem.Name);
            request.SetDescription(activity.Resources.GetString(2131427426));
            // The destination is set only when the external files directory is available;
            // otherwise the request keeps the service's default location.
            if (activity.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads) != null)
            {
                request.SetDestinationInExternalFilesDir(activity, Android.OS.Environment.DirectoryDownloads, string.Empty);
            }

            // Downloads that were not started explicitly run without a visible system
            // notification.
            if (!explicitDownload)
            {
                request.SetNotificationVisibility(DownloadVisibility.Hidden);
            }

            // The Wi-Fi-only setting becomes a ban on metered networks, so with it on the service
            // waits for an unmetered connection.
            request.SetAllowedOverMetered(!AppSettingsData.Store.Instance.OnlyDownloadSongsOverWiFi);

            Android.App.DownloadManager downloadManager = App.Instance.GetService<Android.App.DownloadManager>(Context.DownloadService);
            string id = downloadManager.Enqueue(request).ToString();

            // Polling starts after the enqueue so the new download is seen on the next tick.
            CreatePollingTimerIfNeeded();

            return id;
        }

        // This might call a disk access.
        protected override Task<OrdinalIgnoreCaseStringSet> GetDownloadingReferences_NoThrow()
        {
            // The blocking query runs on the thread pool. Any exception is logged and yields an
            // empty set, so callers never receive an exception from here.
            return Task.Run(() =>
            {
                try
                {
                    // Only paused, running and pending downloads count; successful and failed ones
                    // are left out. Keys are system ids as strings, the same form
                    // EnqueueThrowableInternal returns.
                    return new OrdinalIgnoreCaseStringSet(GetDownloadReferenceItems_Blocking().
                        Where(k => k.Value.Status == DownloadStatus.Paused ||
                                   k.Value.Status == DownloadStatus.Running ||
                                   k.Value.Status == DownloadStatus.Pending).Select(k => k.Key.ToString()));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);

                    return new OrdinalIgnoreCaseStringSet();
                }
            });
        }

        protected override async Task<string> GetDownloadFolderPath()
        {
            // Awaits an already completed task, so the path is computed synchronously on the
            // caller's thread.
            await Task.CompletedTask;

            return GetDownloadFolderPathInternal();
        }

        protected override string GetUriFromFilePath(string filePath)
        {
            return CommonUtilities.AppendFileProtocol(filePath);
        }


        private static string GetDownloadFolderPathInternal()
        {
            // Finished songs end up in a "Downloads" folder under the Personal special folder, not
            // in the system download location.
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Downloads");
        }

        // This might call DownloadManager.Query() that might call Binder.Transact().
        private static Dictionary<long, DownloadReferenceItem> GetDownloadReferenceItems_Blocking()
        {
            Android.App.DownloadManager downloadManager = App.Instance.GetService<Android.App.DownloadManager>(Context.DownloadService);
            Dictionary<long, DownloadReferenceItem> result = new Dictionary<long, DownloadReferenceItem>();
            // An empty Query applies no filter, so every download the service holds for the app
            // comes back.
            ICursor c = downloadManager.InvokeQuery(new Android.App.DownloadManager.Query());
            // A null cursor or an empty result leaves the dictionary empty.
            if (c?.MoveToFirst() == true)
            {
                // Column indexes are looked up once and reused for every row.
                int idColumnIndex = c.GetColumnIndex(Android.App.DownloadManager.ColumnId);
                int statusColumnIndex = c.GetColumnIndex(Android.App.DownloadManager.ColumnStatus);
                int reasonColumnIndex = c.GetColumnIndex(Android.App.DownloadManager.ColumnReason);
                int bytesSofarColumnIndex = c.GetColumnIndex(Android.App.DownloadManager.ColumnBytesDownloadedSoFar);
                int totalSizeColumnIndex = c.GetColumnIndex(Android.App.DownloadManager.ColumnTotalSizeBytes);
                int localUriColumnIndex = c.GetColumnIndex(Android.App.DownloadManager.ColumnLocalUri);
                do
                {
                    long id = c.GetLong(idColumnIndex);
                    // Assigned by indexer, so if the same id appeared twice the later row would
                    // win instead of throwing.
                    result[id] = new DownloadReferenceItem
                    {
                        Id = id,
                        Status = (DownloadStatus)c.GetInt(statusColumnIndex),
                        Reason = c.GetInt(reasonColumnIndex),
                        BytesSofar = c.GetInt(bytesSofarColumnIndex),
                        BytesTotal = c.GetInt(totalSizeColumnIndex),
                        LocalUri = c.GetString(localUriColumnIndex),
                        ContentUri = downloadManager.GetUriForDownloadedFile(id)?.ToString() ?? string.Empty,
                    };
                } while (c.MoveToNext());
            }

            // The cursor is closed whether or not any rows were read.
            c?.Close();

            return result;
        }

        // This might do a disk access.
        private static bool MoveFile_Blocking(DownloadReferenceItem item, string destinationFilePath)
        {
            // A file: URI is first moved directly. If that move fails, or the URI is not a file
            // URI, the code falls through to copying the stream from the content URI.
            if (item.LocalUri.StartsWith("file:", StringComparison.OrdinalIgnoreCase) &&
                StorageFileManager.MoveFile_RetryNoThrow(item.LocalUri, destinationFilePath))
            {
                return true;
            }

            if (item.ContentUri.StartsWith("content:", StringComparison.OrdinalIgnoreCase))
            {
                // The stream is opened through the content resolver. The log entry removes digits
                // from the URI.
                OperationResult<Stream> res = AndroidStorageManager.OpenFileStream_Blocking(item.ContentUri);
                Logger.LogEventNoMessage(
                    "DownloadManager",
                    ("OpenFileStream_Blocking", $"{res.Code}: {CommonUtilities.RemoveDigit(item.ContentUri)}"));

                if (res.Code == ResultCode.Success)
                {
                    try
                    {
                        // Both streams are disposed before the method returns true, so the
                        // destination file is complete and closed.
                        using (Stream sourceStream = res.Result)
                        {
                            using (FileStream destStream = File.Create(destinationFilePath))
                            {
                                sourceStream.CopyTo(destStream);
                            }
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
            }

            // When either URI lacks its expected scheme, both are logged with digits removed to
            // show why neither copy path applied.
            if (!item.LocalUri.StartsWith("file:") || !item.ContentUri.StartsWith("content:"))
            {
                Logger.LogEvent(
                    "DownloadManager",
                    ("ProtocolIncorrect", $"{CommonUtilities.RemoveDigit(item.LocalUri)} {CommonUtilities.RemoveDigit(item.ContentUri)}"));
            }

            // False means nothing reached the destination; the caller records an empty path for
            // the song.
            return false;
        }

        // This might call DownloadManager.Query() that might call Binder.Transact().
        private async Task InvalidateDownloadItems_NonUI_NotifyChanged()
        {
            // Returns at once if an earlier tick is still running.
            if (invalidating)
            {
                return;
            }

            // The store is awaited before the flag is set, so a tick can pass the check and be
            // awaiting here when the flag is raised.
            DownloadData downloadList = await DownloadData.Store.GetInstanceAsync();
            // Both maps stay null when nothing is downloading or an exception is thrown before
            // they are created; the UI callback tests them with ?. for that reason.
            OrdinalIgnoreCaseDictionary<string> songsCanceledFailedOrFinished = null;
            OrdinalIgnoreCaseDictionary<(long, long)> songsProgressChanged = null;
            invalidating = true;
            try
            {
                DownloadData.Store.Instance.DownloadedItems.ToArray();
                if (downloadList.DownloadingItems.Count > 0)
                {
                    Android.App.DownloadManager downloadManager = App.Instance.GetService<Android.App.DownloadManager>(Context.DownloadService);
                    Dictionary<long, DownloadReferenceItem> downloadReferenceItems = GetDownloadReferenceItems_Blocking();
                    songsCanceledFailedOrFinished = new OrdinalIgnoreCaseDictionary<string>();
                    songsProgressChanged = new OrdinalIgnoreCaseDictionary<(long, long)>();
                    // Iterates over a snapshot array, so changes to the store during the awaits
                    // below cannot break enumeration. Item1 of each value is the system download
                    // id string.
                    foreach (KeyValuePair<string, (string, double, long)> elementsInSnapshotDownloadItems in downloadList.DownloadingItems.ToArray())
                    {
                        string songUniqueId = elementsInSnapshotDownloadItems.Key;
                        long downloadReferenceItemId = long.Parse(elementsInSnapshotDownloadItems.Value.Item1);
                        // Remove takes each matched entry out, so whatever is left afterwards is a
                        // system download that no store item refers to.
                        if (downloadReferenceItems.Remove(downloadReferenceItemId, out DownloadReferenceItem item))
                        {
                            // Example: system id 42 finished for song "abc" whose hint name is
                            // "song.mp3". The file goes to Personal/Downloads/song.mp3, and "abc"
                            // maps to that path with the file protocol added.
                            if (item.Status == DownloadStatus.Successful)
                            {
                                string fileName = await CollectionData.Store.Instance.GetSongHintFileNameWithExtension(songUniqueId);
                                string destDir = GetDownloadFolderPathInternal();
                                string destFilePath = Path.Combine(destDir, fileName);
                                // The folder is created before the move because the destination
                                // file is created directly inside it.
                                Directory.CreateDirectory(destDir);
                                bool success = MoveFile_Blocking(item, destFilePath);
                                if (!success)
                                {
                                    Logger.LogEvent("DownloadManager", ("DownloadError", "MoveFile_Blocking"));
                                }
                                // An empty string tells the finished-handler that the download
                                // failed.
                                songsCanceledFailedOrFinished[songUniqueId] = success ? CommonUtilities.AppendFileProtocol(destFilePath) : string.Empty;
                                Logger.LogEventNoMessage("DownloadManager", ("Result", success ? "Success" : "Failure"));
                                // Remove returns the number of entries deleted; 0 means the system
                                // entry stayed and is only logged.
                                if (downloadManager.Remove(item.Id) == 0)
                                {
                                    Logger.LogEvent("DownloadManager", ("CannotRemoveDownload", "On success"));
                                }
                            }
                            else if (item.Status == DownloadStatus.Failed)
                            {
                                songsCanceledFailedOrFinished[songUniqueId] = string.Empty;
                                string downloadError = item.Reason.ToString();
                                // A reason code that matches a DownloadError member is logged by
                                // name; any other code is logged as its number.
                                if (Enum.IsDefined(typeof(DownloadError), item.Reason))
                                {
                                    downloadError = ((DownloadError)item.Reason).ToString();
                                }
                                Logger.LogEventNoMessage(
                                    "DownloadManager",
                                    ("Result", "Failure"),
                                    ("DownloadError", downloadError));
                                if (downloadManager.Remove(item.Id) == 0)
                                {
                                    Logger.LogEvent("DownloadManager", ("CannotRemoveDownload", "On failure"));
                                }
                            }
                            else
                            {
                                // Any status other than successful or failed is reported as
                                // progress in bytes so far and total bytes.
                                songsProgressChanged[songUniqueId] = (item.BytesSofar, item.BytesTotal);
                            }
                        }
                        else
                        {
                            // A store item with no matching system download is treated as
                            // canceled, for example after the user removed it from the system
                            // downloads list.
                            songsCanceledFailedOrFinished[songUniqueId] = string.Empty;
                            Logger.LogEvent("DownloadManager", ("Result", "Canceled"));
                        }

                        item = default(DownloadReferenceItem);
                    }

                    // System downloads not tied to any store item are removed so they do not come
                    // back on every poll.
                    if (downloadReferenceItems.Count > 0)
                    {
                        foreach (KeyValuePair<long, DownloadReferenceItem> kv in downloadReferenceItems)
                        {
                            if (downloadManager.Remove(kv.Key) == 0)
                            {
                                Logger.LogEvent("DownloadManager", ("CannotRemoveDownload", "On cleanup"));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // The flag is cleared in finally so that one failed poll cannot block all later
                // ones.
                invalidating = false;
            }

            // Finished results are delivered before progress. The timer decision then uses the
            // store count at that moment, after the handlers may have removed items, so polling
            // ends once nothing remains.
            UIManager.InvokeUIAsync(async () =>
            {
                if (songsCanceledFailedOrFinished?.Count > 0)
                {
                    await OnDownloadCanceledFailedOrFinished(songsCanceledFailedOrFinished);
                }

                if (songsProgressChanged?.Count > 0)
                {
                    await OnProgressChanged(songsProgressChanged);
                }

                if (downloadList.DownloadingItems.Count > 0)
                {
                    CreatePollingTimerIfNeeded();
                }
                else
                {
                    KillPollingTimerIfNeeded();
                }
            });
        }


        private void CreatePollingTimerIfNeeded()
        {
            if (pollingTimer == null)
            {
                Logger.ShowSelfhostToast("Creating PollingTimer...");
                // First tick after 1500 ms, then every 1500 ms on a thread-pool thread.
                // Overlapping ticks are held off only by the invalidating flag.
                pollingTimer = new Timer(
                    async o => await InvalidateDownloadItems_NonUI_NotifyChanged(),
                    null,
                    1500,
                    1500);
            }
        }

        private void KillPollingTimerIfNeeded()
        {
            if (pollingTimer != null)
            {
                // The field is cleared before the timer is disposed, so a create call made
                // afterwards sees null and builds a new one.
                Timer timer = pollingTimer;
                pollingTimer = null;
                timer.Dispose();
                Logger.ShowSelfhostToast("Killing PollingTimer...");
            }
        }

        /// <summary>
        /// Holds one cursor row. Byte counts are read as int from the cursor.
        /// </summary>
        private struct DownloadReferenceItem
        {
            public long Id { get; set; }
            public DownloadStatus Status { get; set; }
            public int Reason { get; set; }
            public int BytesSofar { get; set; }
            public int BytesTotal { get; set; }
            public string LocalUri { get; set; }
            public string ContentUri { get; set; }
        }
    }
}

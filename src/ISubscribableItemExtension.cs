/*
 * Reload logic for subscribable feeds. DoReload lets only one reload per item run at a time by
 * using the item's Loading completion source as a shared slot, then runs DoReloadImpl.
 * DoReloadImpl may first fill an empty song collection from the cache file. It then refreshes from
 * the source through the item's ReloadFromSource_CacheFile_NotSave when forced or when the last
 * reload is too old, and saves only if that refresh reports a change.
 * DoReloadFromSource_CacheFile_NotSave downloads the feed, sending LastReloadUtcTicks as a
 * last-modified value, and parses the bytes without saving.
 */
using System.Threading.Tasks;

namespace Music
{
    public static class ISubscribableItemExtension
    {
        public static ISubscribableItem GetISubscribableItemTypeOrNull(this PlaylistItem item)
        {
            return item as ISubscribableItem;
        }

        public static async Task DoReload(this ISubscribableItem item, ReloadOption reloadOption)
        {
            // This loops instead of waiting once. When one reload ends, another waiter may already
            // have claimed the slot, so the check repeats until Loading is clear.
            while (item.Loading != null)
            {
                await item.Loading.Task;
            }

            // The slot is claimed before any work starts. The local tcs is captured so the
            // continuation completes this exact source even if Loading is later replaced.
            var tcs = item.Loading = new TaskCompletionSource<object>();

            // Clearing Loading and releasing waiters happen in a continuation on the UI thread
            // after DoReloadImpl's task ends.
            CommonUtilities.ContinueWithUIThread(DoReloadImpl(item, reloadOption), t =>
            {
                item.Loading = null;
                tcs.TrySetResult(null);
            });

            await item.Loading.Task;
        }

        public static async Task<OperationResult<bool>> DoReloadFromSource_CacheFile_NotSave(this ISubscribableItem item, bool populateSongs)
        {
            var changed = false;
            var resultCode = ResultCode.Error;

            // Start download
            var lastModifiedPossibleValue = System.DateTimeOffset.MinValue;

            // A conditional request is sent only when an earlier reload happened and its cache
            // file still exists. Otherwise MinValue is passed.
            if (item.LastReloadUtcTicks > 0 && StorageFileManager.FileExists_NoThrow(item.CacheFileName))
            {
                // The stored ticks are read as UTC with zero offset, matching how they are written
                // below from UtcNow.UtcTicks.
                lastModifiedPossibleValue = new System.DateTimeOffset(item.LastReloadUtcTicks, System.TimeSpan.Zero);
            }
            var feedRedowndLoadResult = await item.HttpGetToBytes(item.FeedUrl, lastModifiedPossibleValue);
            // Both a fresh body and a 304 count as a completed contact. Either one sets changed to
            // true and moves the reload time forward.
            if (feedRedowndLoadResult.Code == ResultCode.Success || feedRedowndLoadResult.Code == ResultCode.NotModified_304)
            {
                changed = true;
                item.LastReloadUtcTicks = System.DateTimeOffset.UtcNow.UtcTicks;
            }

            // In this branch changed stays true for a 304, so callers see "changed" even though
            // nothing was parsed.
            if (feedRedowndLoadResult.Code != ResultCode.Success)
            {
                // Possibly 304 (Not Modified)
                resultCode = feedRedowndLoadResult.Code;
            }
            else
            {
                // Only a full success is parsed. If parsing returns null, resultCode stays Error
                // while changed keeps the true set above.
                var reloadResult = await item.ReloadFromBytes_NotSave(feedRedowndLoadResult.Result, true, populateSongs);
                if (reloadResult != null)
                {
                    resultCode = ResultCode.Success;
                    changed = reloadResult.Value;
                }
            }

            return new OperationResult<bool>(resultCode, changed, string.Empty);
        }

        private static async Task DoReloadImpl(this ISubscribableItem item, ReloadOption reloadOption)
        {
            // fromSource is true in four cases: a forced reload; the short-duration flag is set
            // and the short interval has passed; the long interval has passed, whatever the flags;
            // or the cache file is missing.
            var fromSource = reloadOption.HasFlag(ReloadOption.ForceReloadFromSource) ||
                    (reloadOption.HasFlag(ReloadOption.ForceReloadFromSourceIfMoreThanShortDuration) && CommonUtilities.TimePassThan(item.LastReloadUtcTicks, item.DurationBetweenShortUpdate)) ||
                    CommonUtilities.TimePassThan(item.LastReloadUtcTicks, item.DurationBetweenLongUpdate) ||
                    (!StorageFileManager.FileExists_NoThrow(item.CacheFileName));

            // The disk cache only fills an empty collection, and the
            // DoNotReloadFromDiskIfNotExpired flag skips it entirely.
            if (item.IsSongCollectionEmpty && !reloadOption.HasFlag(ReloadOption.DoNotReloadFromDiskIfNotExpired))
            {
                // The file is read on a worker thread. An empty array means there is nothing to
                // load.
                var bytes = await Task.Run(() => StorageFileManager.ReadAllBytes_NoThrow(item.CacheFileName));
                if (bytes.Length > 0)
                {
                    await item.ReloadFromBytes_NotSave(bytes, false, reloadOption.HasFlag(ReloadOption.PopulateSongs));
                }
            }

            if (fromSource)
            {
                var redownloadResult = await item.ReloadFromSource_CacheFile_NotSave(reloadOption.HasFlag(ReloadOption.PopulateSongs));

                if (redownloadResult.Code == ResultCode.Success || redownloadResult.Code == ResultCode.NotModified_304)
                {
                    // The item is saved only when the source reload reports a change. This
                    // includes a 304 that reports true.
                    if (redownloadResult.Result)
                    {
                        await item.SaveData();
                    }
                }
            }
        }
    }
}

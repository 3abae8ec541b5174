/*
 * Reads songs from the device's own storage and reconciles them with the stored collection. Fetch
 * queries the device, adds songs whose unique ids are not yet known, removes known ids the scan no
 * longer reports, and saves only if either step changed something. A song's unique id is its
 * retriever key unchanged, so one string serves as id, play URI and delete target. ScanResultList
 * lets a query report an incomplete scan so that the delete pass is skipped.
 */
using System.Threading.Tasks;

namespace Music
{
    public abstract class DeviceStorageProvider : StorageProvider
    {
        /// <summary>
        /// Built once, when the type initializes, by calling Create.
        /// </summary>
        public static readonly DeviceStorageProvider Instance = Create();

        public override string GetSongUniqueId(string uriRetrieverKey)
        {
            return uriRetrieverKey;
        }

        public static DeviceStorageProvider Create()
        {
            return new Music.D.AndroidDeviceStorageProvider();
        }

        public abstract bool ReadPermissionGranted { get; }

        public abstract Task<bool> RequestWritePermission(string uriRetriverKey, bool fromUser);

        public override async Task Fetch(bool fromUser, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds)
        {
            var discoveredSongItems = await QueryDeviceSongs();

            // Taken before any songs are added. An empty set makes the second argument false.
            var storageProviderSongUniqueIds_HadZeroUniqueIds = storageProviderSongUniqueIds.Count == 0;

            var hasPopulated = await CollectionData.Store.Instance.AddToCollection_Notify_NotSave_NotSync
            (
                discoveredSongItems.Where(k => !storageProviderSongUniqueIds.Contains(k.UniqueId)).ToArray(),
                !storageProviderSongUniqueIds_HadZeroUniqueIds
            );

            // Delete pass

            var hasScanned = (discoveredSongItems as IScanCompleteness)?.ScanComplete ?? true;

            // A result that doesn't implement IScanCompleteness counts as complete. A
            // ScanResultList with ScanComplete false skips deletion, so songs missing only from a
            // partial scan are kept.
            var hasDeleted = hasScanned &&
                DeleteTheNoLongerThere(storageProviderSongUniqueIds, new OrdinalIgnoreCaseStringSet(discoveredSongItems.Select(k => k.UniqueId)));

            // Population and deletion are held in memory, and this single save runs only if either
            // one reported a change.
            if (hasPopulated || hasDeleted)
                await CollectionData.Save(true, false);
        }

        protected abstract Task<ICollection<SongItem>> QueryDeviceSongs();

        public override async Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download)
        {
            string uri = string.Empty;
            // The key itself becomes the play URI, but only when ContentExists returns Success.
            // Any other code is passed through with an empty URI.
            var resultCode = await StorageManager.Instance.ContentExists(uriRetrieverKey);

            if (resultCode == ResultCode.Success)
                uri = uriRetrieverKey;

            return new OperationResult<string>(resultCode, uri);
        }

        public override Task Delete(string uriRetriverKey, bool fromUser)
        {
            return StorageManager.Instance.ContentDelete(uriRetriverKey);
        }
    }

    public class ScanResultList : List<SongItem>, IScanCompleteness
    {
        #region IScanCompleteness Implementation

        /// <summary>
        /// Defaults to true, so a list counts as a full scan unless the query clears the flag.
        /// </summary>
        public bool ScanComplete { get; set; } = true;

        #endregion
    }
}

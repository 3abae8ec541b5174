/*
 * Base for the device and cloud song sources and the static coordinator that refreshes them.
 * Refresh reads the collection once, sorts the stored song ids into one set per source, and passes
 * each set to its provider's ShouldFetch and Fetch. The device provider is fetched first, then the
 * cloud providers' fetches run together. A static flag keeps refreshes from overlapping, and
 * DeleteTheNoLongerThere lets a provider drop stored songs it no longer finds without saving,
 * leaving the save to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions;


namespace Music
{
    public abstract class StorageProvider : IPlayableProvider
    {
        /// <summary>
        /// Set for the whole of one Refresh; a call made meanwhile returns at once without waiting
        /// for the running refresh.
        /// </summary>
        static bool refreshing;

        /// <summary>
        /// True only for the three cloud-drive data types, so device songs give false.
        /// </summary>
        public static bool IsDriveSong(SongItem songItem)
        {
            return songItem.Data is OneDriveSong || songItem.Data is GoogleDriveSong || songItem.Data is DropboxSong;
        }

        public abstract string GetSongUniqueId(string uriRetrieverKey);

        public abstract Task Fetch(bool fromUser, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds);
        public abstract Task<OperationResult<string?>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download);
        public abstract Task Delete(string uriRetriverKey, bool fromUser);
        protected abstract Task<bool> ShouldFetch(bool fromUser, OrdinalIgnoreCaseStringSet currentStorageSongUniqueIds);

        /// <summary>
        /// Device songs are shown only while read permission is granted; songs of every other kind
        /// are always shown.
        /// </summary>
        public static bool ShouldShowInSongsView(SongItem song)
        {
            bool good = song.Data switch
            {
                DeviceSong => DeviceStorageProvider.Instance.ReadPermissionGranted,
                _ => true
            };

            return good;
        }


        /// <summary>
        /// The order matters: Refresh takes index 0 as the device provider and skips it to reach
        /// the cloud providers.
        /// </summary>
        private static readonly StorageProvider[] AllProviders = new StorageProvider[] { DeviceStorageProvider.Create(), new OneDriveStorageProvider(), new GoogleDriveStorageProvider(), new DropboxStorageProvider() };

        public static Task RefreshDevice(bool fromUser)
        {
            return Refresh(fromUser, true, false);
        }

        public static Task RefreshCloudProgramatically()
        {
            return Refresh(fromUser: false, deviceSongs: false, cloudStorage: true);
        }

        public static Task RefreshAllProgramatically()
        {
            return Refresh(fromUser: false, deviceSongs: true, cloudStorage: true);
        }

        private static async Task Refresh(bool fromUser, bool deviceSongs, bool cloudStorage)
        {
            // An overlapping call is dropped rather than queued, even if it asks for a different
            // mix of sources.
            if(refreshing)
            {
                return;
            }
            refreshing = true;

            try
            {
                OrdinalIgnoreCaseStringSet deviceSongUniqueIds = new OrdinalIgnoreCaseStringSet();
                OrdinalIgnoreCaseStringSet oneDriveSongUniqueIds = new OrdinalIgnoreCaseStringSet();
                OrdinalIgnoreCaseStringSet googleDriveSongUniqueIds = new OrdinalIgnoreCaseStringSet();
                OrdinalIgnoreCaseStringSet dropboxSongUniqueIds = new OrdinalIgnoreCaseStringSet();

                // A song lands in a set only if its kind of source is being refreshed; sets for
                // sources left out stay empty and are never used.
                foreach (var songItem in await CollectionData.GetSongs())
                {
                    if (deviceSongs && songItem.Data is DeviceSong)
                    {
                        deviceSongUniqueIds.Add(songItem.UniqueId);
                    }
                    else if (cloudStorage && songItem.Data is OneDriveSong)
                    {
                        oneDriveSongUniqueIds.Add(songItem.UniqueId);
                    }
                    else if (cloudStorage && songItem.Data is GoogleDriveSong)
                    {
                        googleDriveSongUniqueIds.Add(songItem.UniqueId);
                    }
                    else if (cloudStorage && songItem.Data is DropboxSong)
                    {
                        dropboxSongUniqueIds.Add(songItem.UniqueId);
                    }
                }

                if (deviceSongs)
                {
                    StorageProvider deviceProvider = AllProviders[0];

                    // The device provider is fetched only when ShouldFetch agrees, even if it has
                    // no stored songs.
                    if (await deviceProvider.ShouldFetch(fromUser, deviceSongUniqueIds))
                    {
                        await deviceProvider.Fetch(fromUser, deviceSongUniqueIds);
                    }
                }

                if (cloudStorage)
                {
                    var tasks = new System.Collections.Generic.List<Task>(AllProviders.Length);

                    foreach (StorageProvider provider in AllProviders.Skip(1))
                    {
                        switch (provider)
                        {
                            case OneDriveStorageProvider:
                                // With no stored songs for this cloud, the short-circuit skips
                                // ShouldFetch and always fetches. The ShouldFetch checks are
                                // awaited one after another, while the fetches they start run
                                // concurrently.
                                if (oneDriveSongUniqueIds.Count == 0 || await provider.ShouldFetch(fromUser, oneDriveSongUniqueIds))
                                {
                                    tasks.Add(provider.Fetch(fromUser, oneDriveSongUniqueIds));
                                }
                                break;
                            case GoogleDriveStorageProvider:
                                if (googleDriveSongUniqueIds.Count == 0 || await provider.ShouldFetch(fromUser, googleDriveSongUniqueIds))
                                {
                                    tasks.Add(provider.Fetch(fromUser, googleDriveSongUniqueIds));
                                }
                                break;
                            case DropboxStorageProvider:
                                if (dropboxSongUniqueIds.Count == 0 || await provider.ShouldFetch(fromUser, dropboxSongUniqueIds))
                                {
                                    tasks.Add(provider.Fetch(fromUser, dropboxSongUniqueIds));
                                }
                                break;
                        }
                    }

                    // Waits for every started cloud fetch; if one throws, the exception surfaces
                    // here after the others finish.
                    await Task.WhenAll(tasks);
                }
            }
            finally
            {
                // Cleared even when a fetch throws, so a failed refresh does not block later ones.
                refreshing = false;
            }
        }

        /// <summary>
        /// Returns null when the song is not from the device provider, otherwise whether write
        /// permission was granted.
        /// </summary>
        public static async Task<bool?> RequestWritePermissionIfDeviceStorageProvider(CollectionSongItem songItem, bool fromUser)
        {
            if (songItem.SongItemImpl.Provider is DeviceStorageProvider deviceStorageProvider)
            {
                bool granted = await deviceStorageProvider.RequestWritePermission(songItem.SongItemImpl.UriRetrieverKey, fromUser);

                return granted;
            }

            return null;
        }

        /// <summary>
        /// Deletes one song at a time, each awaited before the next, and skips songs whose provider
        /// is not a StorageProvider.
        /// </summary>
        public static async Task DeleteIfStorageProvider(System.Collections.Generic.ICollection<CollectionSongItem> songItems, bool fromUser)
        {
            foreach(var songItem in songItems)
            {
                if (songItem.SongItemImpl.Provider is StorageProvider storageProvider)
                {
                    await storageProvider.Delete(songItem.SongItemImpl.UriRetrieverKey, fromUser);
                }
            }
        }


        protected static bool DeleteTheNoLongerThere(OrdinalIgnoreCaseStringSet currentStorageProviderSongUniqueIds, OrdinalIgnoreCaseStringSet allDiscoveredSongUniqueIds)
        {
            // Set difference: stored {a, b, c} with discovered {a, c} leaves {b} to delete.
            OrdinalIgnoreCaseStringSet? toDeleteSongUniqueIds = new OrdinalIgnoreCaseStringSet(currentStorageProviderSongUniqueIds.Where(k => !allDiscoveredSongUniqueIds.Contains(k)));

            if (toDeleteSongUniqueIds.Count > 0)
            {
                // Removes the songs from the collection only, with no delete at the storage
                // provider and no save, sync or undo entry; the caller saves when this returns
                // true.
                CollectionData.Store.Instance.DeleteFromCollection_Save(key => toDeleteSongUniqueIds.Contains(key.UniqueId), DeleteIfStorageProviderOption.DoNotDelete, SaveOption.DoNotSave | SaveOption.DoNotSync | SaveOption.DoNotCreateUndo);
            }

            return toDeleteSongUniqueIds.Count > 0;
        }
    }
}

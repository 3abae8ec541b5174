/*
 * Gates the shared storage provider's fetch, play-URI lookup and delete behind Android runtime
 * storage permissions, and supplies the MediaStore queries it needs. Fetch, GetPlayUri and
 * ShouldFetch all go through RequestReadPermission. That method stores the read-permission outcome
 * in app settings and saves them only when the state changes. It invalidates collection views when
 * the granted status flips. QueryDeviceSongs runs two queries in a fixed order: audio rows grouped
 * by album id, then album rows that attach cover art to each group. Delete asks for write
 * permission on its own, outside the stored-state bookkeeping.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Music.AppResource;

namespace Music.Droid
{
    public class AndroidDeviceStorageProvider : DeviceStorageProvider
    {
        /// <summary>
        /// Reports the current grant state only; unlike RequestReadPermission it never prompts,
        /// saves settings or invalidates views.
        /// </summary>
        public override bool ReadPermissionGranted
        {
            get
            {
                return ActivityBase.IsPermissionGranted(Android.Manifest.Permission.ReadExternalStorage);
            }
        }

        /// <summary>
        /// Delegates to the base fetch only when read permission is granted; otherwise it returns
        /// without fetching, and a denied user-initiated call has already shown the settings prompt
        /// inside RequestReadPermission.
        /// </summary>
        public override async Task Fetch(bool fromUser, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds)
        {
            if (await RequestReadPermission(fromUser))
            {
                await base.Fetch(fromUser, storageProviderSongUniqueIds);
            }
        }

        /// <summary>
        /// Denial is reported as a DeviceStoragePermissionDenied result with an empty string rather
        /// than an exception, so callers must check the result code before using the value.
        /// </summary>
        public override async Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser)
        {
            if (await RequestReadPermission(fromUser))
            {
                return await base.GetPlayUri(uriRetrieverKey, fromUser);
            }
            else
            {
                return new OperationResult<string>(ResultCode.DeviceStoragePermissionDenied,
                    string.Empty);
            }
        }

        public override async Task Delete(string uriRetriverKey, bool fromUser)
        {
            bool? storageWritePermissionGranted;

            // Write permission is requested directly here, so its outcome is neither stored in
            // AppSettingsData nor used to invalidate views.
            storageWritePermissionGranted = await ActivityBase.RequestPermission(
                Android.Manifest.Permission.WriteExternalStorage, fromUser);
            // A null permission result ends the call silently: nothing is deleted and no message
            // box appears.
            if (storageWritePermissionGranted == null)
            {
                return;
            }

            if (storageWritePermissionGranted == true)
            {
                await base.Delete(uriRetriverKey, fromUser);
                return;
            }

            // Refused write permission only leads to the settings prompt when the user started the
            // delete.
            if (fromUser)
            {
                await ShowStoragePermissionMessageBox();
            }
        }

        /// <summary>
        /// Decides on a refetch by comparing counts only. For example, 120 MediaStore rows against
        /// 120 known ids returns false even if one song was swapped for another.
        /// </summary>
        protected override async Task<bool> ShouldFetch(bool fromUser,
            OrdinalIgnoreCaseStringSet currentStorageSongUniqueIds)
        {
            if (!await RequestReadPermission(fromUser))
            {
                return false;
            }

            // The content resolver query runs on the thread pool, off the calling thread.
            return await Task.Run(() =>
            {
                Android.Content.ContentResolver cr;

                cr = App.Instance.CurrentActivity.ContentResolver;
                try
                {
                    using (ICursor cursor = cr.Query(Android.Provider.MediaStore.Audio.Media.ExternalContentUri,
                        null, null, null, null))
                    {
                        // A null cursor and a Java RuntimeException from the resolver both fall
                        // through to false, so a failed query means "do not fetch".
                        if (cursor != null)
                        {
                            return cursor.Count != currentStorageSongUniqueIds.Count;
                        }
                    }
                }
                catch (Java.Lang.RuntimeException e)
                {
                    Logger.LogException(e);
                }
                return false;
            });
        }

        /// <summary>
        /// Builds the song list from two MediaStore queries on a background thread. Songs are
        /// grouped by album id first so that the second query can set cover art once per album.
        /// </summary>
        protected override Task<ICollection<SongItem>> QueryDeviceSongs()
        {
            return Task.Run(() =>
            {
                Android.Content.ContentResolver cr;
                // Maps a MediaStore album id to every song row carrying that id.
                Dictionary<long, List<DeviceSong>> deviceSongSetPerAlbumDictionary;

                cr = App.Instance.CurrentActivity.ContentResolver;
                deviceSongSetPerAlbumDictionary = new Dictionary<long, List<DeviceSong>>();
                {
                    string[] projection;

                    // Order matters: the column indexes below are looked up by position,
                    // projection[0] through projection[7].
                    projection = new string[]{
                        MediaStore.Audio.Media.InterfaceConsts.Id,
                        MediaStore.Audio.Media.InterfaceConsts.Title,
                        MediaStore.Audio.Media.InterfaceConsts.Artist,
                        MediaStore.Audio.Media.InterfaceConsts.Album,
                        MediaStore.Audio.Media.InterfaceConsts.AlbumId,
                        MediaStore.Audio.Media.InterfaceConsts.Duration,
                        MediaStore.Audio.Media.InterfaceConsts.DisplayName,
                        MediaStore.Audio.Media.InterfaceConsts.MimeType
                    };
                    using (ICursor cursor = cr.Query(MediaStore.Audio.Media.ExternalContentUri,
                        projection, null, null, null))
                    {
                        // An empty or null result skips the loop, leaving the dictionary empty, so
                        // the method returns an empty list.
                        if ((cursor != null) && cursor.MoveToFirst())
                        {
                            int idColumnIndex;
                            int titleColumnIndex;
                            int artistColumnIndex;
                            int albumColumnIndex;
                            int albumIdColumnIndex;
                            int durationColumnIndex;
                            int displayNameColumnIndex;
                            int mimeTypeColumnIndex;

                            idColumnIndex = cursor.GetColumnIndex(projection[0]);
                            titleColumnIndex = cursor.GetColumnIndex(projection[1]);
                            artistColumnIndex = cursor.GetColumnIndex(projection[2]);
                            albumColumnIndex = cursor.GetColumnIndex(projection[3]);
                            albumIdColumnIndex = cursor.GetColumnIndex(projection[4]);
                            durationColumnIndex = cursor.GetColumnIndex(projection[5]);
                            displayNameColumnIndex = cursor.GetColumnIndex(projection[6]);
                            mimeTypeColumnIndex = cursor.GetColumnIndex(projection[7]);
                            do
                            {
                                long id;
                                string artist;
                                string album;

                                id = cursor.GetLong(idColumnIndex);
                                artist = cursor.GetString(artistColumnIndex);
                                album = cursor.GetString(albumColumnIndex);
                                // An artist or album equal to "<unknown>", ignoring case, is
                                // stored as an empty string. ContentUri appends the row id to the
                                // external audio URI, so id 42 gives that URI followed by "/42".
                                DeviceSong deviceSong = new DeviceSong
                                {
                                    Title = cursor.GetString(titleColumnIndex),
                                    Artist = !CommonUtilities.EqualsIgnoreCase("<unknown>", artist) ?
                                        artist : string.Empty,
                                    Album = !CommonUtilities.EqualsIgnoreCase("<unknown>", album) ?
                                        album : string.Empty,
                                    Duration = cursor.GetInt(durationColumnIndex),
                                    OriginalFileNameWithExtension =
                                        cursor.GetString(displayNameColumnIndex),
                                    ContentUri = ContentUris.WithAppendedId(MediaStore.Audio.Media.ExternalContentUri, id)
                                    .ToString(),
                                };
                                long albumId;
                                List<DeviceSong> deviceSongSet;

                                // Songs with the same album id share one list, which lets the
                                // album pass below update all of them together.
                                albumId = cursor.GetLong(albumIdColumnIndex);
                                if (!deviceSongSetPerAlbumDictionary.TryGetValue(albumId,
                                    out deviceSongSet))
                                {
                                    deviceSongSet = new List<DeviceSong>();
                                    deviceSongSetPerAlbumDictionary[albumId] = deviceSongSet;
                                }
                                deviceSongSet.Add(deviceSong);
                            }
                            while (cursor.MoveToNext());
                        }
                    }
                    // The projection variable is reassigned because the album query again reads
                    // column indexes by position, projection[0] and projection[1].
                    projection = new string[]
                    {
                        MediaStore.Audio.Albums.InterfaceConsts.Id,
                        MediaStore.Audio.Albums.InterfaceConsts.AlbumArt,
                    };
                    using (ICursor cursor = cr.Query(MediaStore.Audio.Albums.ExternalContentUri,
                        projection, null, null, null))
                    {
                        if ((cursor != null) && cursor.MoveToFirst())
                        {
                            int idColumnIndex;
                            int albumColumnIndex;

                            idColumnIndex = cursor.GetColumnIndex(projection[0]);
                            albumColumnIndex = cursor.GetColumnIndex(projection[1]);
                            do
                            {
                                long id;
                                List<DeviceSong> deviceSongSet;

                                id = cursor.GetLong(idColumnIndex);
                                // Album rows with no matching songs are ignored. Songs whose album
                                // id has no album row keep CoverArtUri unset.
                                if (deviceSongSetPerAlbumDictionary.TryGetValue(id, out deviceSongSet))
                                {
                                    string coverArtUri;

                                    // One converted art path is computed per album and assigned to
                                    // every song in that album's list.
                                    coverArtUri = CommonUtilities.AppendFileProtocol(cursor.GetString(albumColumnIndex));
                                    foreach (DeviceSong deviceSong in deviceSongSet)
                                    {
                                        deviceSong.CoverArtUri = coverArtUri;
                                    }
                                }
                            }
                            while (cursor.MoveToNext());
                        }
                    }
                }
                // Flattens the per-album lists in dictionary enumeration order, not cursor order,
                // and wraps each song as a locally created DiscoveredSongItem.
                return (ICollection<SongItem>)deviceSongSetPerAlbumDictionary.Values
                    .SelectMany(deviceSongSet =>
                    {
                        return deviceSongSet;
                    })
                    .Select(deviceSong => (SongItem)DiscoveredSongItem
                    .Create(deviceSong, SongCreatedBy.Local))
                    .ToList();
            });
        }

        /// <summary>
        /// Only an explicit true result, meaning the Enable button was chosen, opens the system
        /// settings page; false or null does nothing.
        /// </summary>
        private static async Task ShowStoragePermissionMessageBox()
        {
            bool? goSettings;

            goSettings = await UIManager.ShowRetailMessageBox(
                resourceMessageId: AppResource.String.StoragePermissionMessage,
                resourceOk1: AppResource.String.ButtonEnable,
                resourceCancel: AppResource.String.ButtonLater);
            if (goSettings == true)
            {
                var activity = App.Instance.CurrentActivity;
                var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                // The "package" scheme with this app's package name aims the details-settings
                // intent at this app's own page.
                var uri = Android.Net.Uri.FromParts("package", activity.PackageName, null);
                intent.SetData(uri);
                activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// Shared read-permission gate. It returns true only when the permission is granted, keeps
        /// the stored permission state current, and shows the settings prompt on a user-initiated
        /// denial.
        /// </summary>
        private async Task<bool> RequestReadPermission(bool fromUser)
        {
            AppSettingsData data;
            PermissionState beforeState;
            bool? permissionGrantedNullable;

            data = AppSettingsData.Store.Instance;
            beforeState = data.DeviceReadPermissionState;
            permissionGrantedNullable = await ActivityBase.RequestPermission(
                Android.Manifest.Permission.ReadExternalStorage, fromUser);
            // A null result returns false before anything else happens: the stored state is not
            // touched, no views are invalidated and no prompt is shown.
            if (permissionGrantedNullable == null)
            {
                return false;
            }

            bool permissionGranted = permissionGrantedNullable ?? false;
            data.DeviceReadPermissionState = permissionGranted ? PermissionState.Granted : PermissionState.Denied;
            // Settings are saved only on a change. For example, Denied to Granted saves, while
            // Granted to Granted does not.
            if (beforeState != data.DeviceReadPermissionState)
            {
                await AppSettingsData.Store.SaveAsync();
            }

            // Any stored state other than Granted counts as "not granted" here. A move from such a
            // state to Denied therefore saves settings but leaves views alone, whereas a move to
            // Granted invalidates them.
            if ((beforeState == PermissionState.Granted) != permissionGranted)
            {
                CollectionData.Store.Instance.InvalidateViews(true, true);
            }
            if (!permissionGranted)
            {
                // Background calls fail quietly; only user-initiated calls show the prompt.
                if (fromUser)
                {
                    await ShowStoragePermissionMessageBox();
                }
            }
            return permissionGranted;
        }
    }
}

/*
 * Reads audio entries from the Android media store and makes the inherited fetch and play-uri
 * flows depend on the storage read permission. Each public entry point first calls
 * RequestReadPermission. That method asks for the permission, saves the granted or denied state in
 * app settings when it changes, invalidates collection views when access flips, and may offer to
 * open the app's settings page. ShouldFetch compares the media store row count with the number of
 * known song ids to decide whether a full fetch is needed. QueryDeviceSongs then runs the full
 * query through ContentResolverQuery. Write permission is requested separately and its result is
 * not stored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using Android.Provider;

namespace Music.D
{
	public class AndroidDeviceStorageProvider : DeviceStorageProvider
	{
		#region Properties

		public override bool ReadPermissionGranted => ActivityBase.IsPermissionGranted(ReadPermission);

		private static string ReadPermission
		{
			get
			{
				// Below API 33 (Tiramisu) the general external storage read permission applies;
				// from API 33 on, the media-audio permission is asked for instead.
				if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
				{
					return Android.Manifest.Permission.ReadExternalStorage;
				}

				return Android.Manifest.Permission.ReadMediaAudio;
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// Runs the query on a thread-pool task and turns each cursor row into a DeviceSong,
		/// wrapped as a discovered song item. Column indexes are looked up by position in
		/// AllColumnsProjection, so the array order and these lookups must stay in step. An
		/// exception ends the loop, but the rows already gathered are still returned, with
		/// ScanComplete set to false to mark the list as partial.
		/// </summary>
		public static Task<ICollection<SongItem>> ContentResolverQuery(Android.Net.Uri uri, SongCreatedBy songCreatedBy)
		{
			return Task.Run<ICollection<SongItem>>(() =>
			{
				ScanResultList list = new ScanResultList();
				try
				{
					using (Android.Database.ICursor cursor = App.Instance.AppContext.ContentResolver.Query(uri, AllColumnsProjection, null, null, null))
					{
						// A null cursor or an empty result returns an empty list, and ScanComplete
						// is not touched.
						if (cursor != null && cursor.MoveToFirst())
						{
							int idIndex = cursor.GetColumnIndex(AllColumnsProjection[0]);
							int titleIndex = cursor.GetColumnIndex(AllColumnsProjection[1]);
							int artistIndex = cursor.GetColumnIndex(AllColumnsProjection[2]);
							int albumIndex = cursor.GetColumnIndex(AllColumnsProjection[3]);
							int durationIndex = cursor.GetColumnIndex(AllColumnsProjection[4]);
							int fileNameWithExtensionIndex = cursor.GetColumnIndex(AllColumnsProjection[5]);
							int fileUriIndex = cursor.GetColumnIndex(AllColumnsProjection[6]);

							do
							{
								long id = cursor.GetLong(idIndex);
								string artist = cursor.GetString(artistIndex);
								string album = cursor.GetString(albumIndex);

								// The "<unknown>" placeholder for artist and album is matched
								// without regard to case and stored as an empty string. ContentUri
								// is the external audio content uri with the row id appended, so
								// id 42 gives that uri followed by "/42". FileUri is the Data
								// column path with the file protocol added in front.
								DeviceSong deviceSong = new DeviceSong
								{
									Title = cursor.GetString(titleIndex),
									Artist = CommonUtilities.EqualsIgnoreCase("<unknown>", artist) ? string.Empty : artist,
									Album = CommonUtilities.EqualsIgnoreCase("<unknown>", album) ? string.Empty : album,
									Duration = cursor.GetInt(durationIndex),
									OriginalFileNameWithExtension = cursor.GetString(fileNameWithExtensionIndex),
									ContentUri = Android.Content.ContentUris.WithAppendedId(Android.Provider.MediaStore.Audio.Media.ExternalContentUri, id).ToString(),
									FileUri = CommonUtilities.AppendFileProtocol(cursor.GetString(fileUriIndex))
								};

								list.Add(DiscoveredSongItem.Create(deviceSong, songCreatedBy));
							}
							while (cursor.MoveToNext());
						}
					}
				}
				catch (System.Exception e)
				{
					list.ScanComplete = false;
					Logger.LogException(e);
				}

				return list;
			});
		}

		/// <summary>
		/// The base fetch runs only when read permission is granted; otherwise nothing happens.
		/// </summary>
		public override async Task Fetch(bool fromUser, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds)
		{
			if (await RequestReadPermission(fromUser))
			{
				await base.Fetch(fromUser, storageProviderSongUniqueIds);
			}
		}

		public override async Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download)
		{
			if (await RequestReadPermission(fromUser))
			{
				return await base.GetPlayUri(uriRetrieverKey, fromUser, download);
			}

			// When read permission is refused, callers get DeviceStoragePermissionDenied and an
			// empty uri instead of the base result.
			return new OperationResult<string>(ResultCode.DeviceStoragePermissionDenied, string.Empty);
		}

		/// <summary>
		/// Quick change check that queries only the id column and compares the row count with the
		/// number of known ids. For example, 120 rows against 118 ids returns true. Equal counts
		/// return false even if songs were swapped one for one.
		/// </summary>
		protected override async Task<bool> ShouldFetch(bool fromUser, OrdinalIgnoreCaseStringSet currentStorageSongUniqueIds)
		{
			if (!await RequestReadPermission(fromUser))
			{
				return false;
			}

			return await Task.Run(() =>
			{
				try
				{
					using (Android.Database.ICursor cursor = App.Instance.AppContext.ContentResolver.Query(MediaStore.Audio.Media.ExternalContentUri, OnlyIdProjection, null, null, null))
					{
						if (cursor != null)
						{
							Logger.ShowDebugToast($"ShouldFetch_Device Count({cursor.Count}) Current({currentStorageSongUniqueIds.Count})");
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

		protected override Task<ICollection<SongItem>> QueryDeviceSongs()
		{
			return ContentResolverQuery(MediaStore.Audio.Media.ExternalContentUri, SongCreatedBy.Local);
		}

		/// <summary>
		/// A null request result means no decision was made: nothing is deleted and no message is
		/// shown.
		/// </summary>
		public override async Task<bool> RequestWritePermission(string uriRetriverKey, bool fromUser)
		{
			bool? storageWritePermissionGranted = await ActivityBase.RequestPermission(Android.Manifest.Permission.WriteExternalStorage, fromUser);
			// The message is shown only for an explicit denial during a user action; a null result
			// (no decision) shows nothing.
			if (storageWritePermissionGranted == false && fromUser)
			{
				await ShowStoragePermissionMessageBox();
			}

			return storageWritePermissionGranted == true;
		}

		private static async Task ShowStoragePermissionMessageBox()
		{
			bool? askResult = await UIManager.ShowRetailMessageBox(AppResource.String.message_storage_permission, string.Empty, AppResource.String.button_enable, string.Empty, AppResource.String.button_later);

			// Only a true answer opens the settings page; false or null does nothing.
			if (askResult is not null && askResult.GetValueOrDefault())
			{
				// setup intent to launch application settings
				Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
				// A "package" uri with this app's package name sends the settings action to this
				// app's own details page.
				Android.Net.Uri uri = Android.Net.Uri.FromParts("package", App.Instance.CurrentActivity.PackageName, null);
				intent.SetData(uri);
				App.Instance.CurrentActivity.StartActivity(intent);
			}
		}

		private static async Task<bool> RequestReadPermission(bool fromUser)
		{
			AppSettingsData data = AppSettingsData.Store.Instance;
			// The state is captured before the request so that a change can be detected
			// afterwards.
			PermissionState beforeState = data.DeviceReadPermissionState;

			bool? requestResult = await ActivityBase.RequestPermission(ReadPermission, fromUser);

			// With no decision, the method returns false without updating the stored state, saving
			// settings, invalidating views or showing a message.
			if (!requestResult.HasValue)
			{
				return false;
			}

			bool granted = requestResult.GetValueOrDefault();
			data.DeviceReadPermissionState = granted ? PermissionState.Granted : PermissionState.Denied;

			// Settings are saved only when the stored state actually changed, which avoids a write
			// on every call.
			if (beforeState != data.DeviceReadPermissionState)
			{
				await AppSettingsData.Store.SaveAsync();
			}

			// Views are invalidated only when access flips between granted and not granted. A
			// change from NeverAsk (not asked yet) to Denied does not invalidate them.
			if (beforeState == PermissionState.Granted != granted)
			{
				CollectionData.Store.Instance.InvalidateViews(true, true);
			}

			// A prompt appears only if the user was asked before, is denied now, and the call came
			// from a user action. Denied to Denied from the user shows the message; NeverAsk to
			// Denied does not.
			if (beforeState != PermissionState.NeverAsk && granted == false && fromUser)
			{
				await ShowStoragePermissionMessageBox();
			}

			return granted;
		}
		#endregion



		#region Variables

		/// <summary>
		/// ShouldFetch uses this projection to count rows cheaply.
		/// </summary>
		private static readonly string[] OnlyIdProjection = [MediaStore.Audio.Media.InterfaceConsts.Id];

		/// <summary>
		/// ContentResolverQuery reads this array by position 0 to 6: id, title, artist, album,
		/// duration, display name and data path. Reordering it changes which column each field
		/// gets.
		/// </summary>
		private static readonly string[] AllColumnsProjection = new[] { MediaStore.Audio.Media.InterfaceConsts.Id,
																		MediaStore.Audio.Media.InterfaceConsts.Title,
																		MediaStore.Audio.Media.InterfaceConsts.Artist,
																		MediaStore.Audio.Media.InterfaceConsts.Album,
																		MediaStore.Audio.Media.InterfaceConsts.Duration,
																		MediaStore.Audio.Media.InterfaceConsts.DisplayName,
																		MediaStore.Audio.Media.InterfaceConsts.Data };


		#endregion
	}
}

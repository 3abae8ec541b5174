/*
 * Queues song downloads with the Android system download manager and polls it to find out when
 * they finish. EnqueueThrowableInternal builds a request, queues it, returns the system download
 * id as an invariant string, and makes sure a 1.5 second polling timer is running. On each tick,
 * InvalidateDownloadItems_NonUI_NotifyChanged reads all system downloads and matches them to
 * DownloadData.DownloadingItems by id. It moves finished files into the app's private Downloads
 * folder and removes finished, failed and unmatched entries from the system. It then posts results
 * and progress to the UI thread, where the timer is kept or stopped depending on whether items are
 * still downloading. App activation and deactivation start and stop the same timer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.Content;
using Android.Database;
using Android.OS;

namespace Music.D
{
	public class AndroidDownloadManager : DownloadManager
	{
		#region Methods

		/// <summary>
		/// Polling resumes on activation only when items are still downloading.
		/// </summary>
		public void OnAppActivated()
		{
			if (DownloadData.Store.Instance.DownloadingItems.Count > 0)
			{
				CreatePollingTimerIfNeeded();
			}
		}

		/// <summary>
		/// While the app is inactive, finished downloads are not processed until OnAppActivated
		/// restarts the timer.
		/// </summary>
		public void OnAppDeactivated()
		{
			KillPollingTimerIfNeeded();
		}

		protected override Task<string> EnqueueThrowableInternal(SongItem songItem, string url, bool explicitDownload)
		{
			Android.App.DownloadManager.Request request;

			// Google Drive urls carry a bearer token. The request goes to the rewritten url and
			// sends the token as an Authorization header.
			if (GoogleDriveStorageProvider.TryGetUrlAndBearer(url, out string urlToUpdate, out string bearer))
			{
				request = new Android.App.DownloadManager.Request(AndroidHelper.ParseUriNullable(urlToUpdate));
				request.AddRequestHeader("Authorization", bearer);
			}
			else
			{
				request = new Android.App.DownloadManager.Request(AndroidHelper.ParseUriNullable(url));
			}

			Context appContext = App.Instance.AppContext;
			request.SetTitle(songItem.Name);
			request.SetDescription(AppResource.String.message_downloading);

			// The destination is set only when the app-specific external downloads directory
			// exists; otherwise the system's default location is kept. A Java runtime exception is
			// logged and the request is still queued.
			try
			{
				if (appContext.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads) != null)
				{
					request.SetDestinationInExternalFilesDir(appContext, Android.OS.Environment.DirectoryDownloads, string.Empty);
				}
			}
			catch (Java.Lang.RuntimeException ex)
			{
				Logger.LogException(ex);
			}

			if (!explicitDownload)
			{
				// https://developer.android.com/reference/android/app/DownloadManager.Request#setNotificationVisibility(int)
				// If your app does not need to open or otherwise interact with the file you are downloading, you can instruct the system to hide the download notification
				request.SetNotificationVisibility(Android.App.DownloadVisibility.Hidden);
			}

			// Metered networks are allowed unless the user setting limits downloads to WiFi.
			request.SetAllowedOverMetered(!AppSettingsData.Store.Instance.OnlyDownloadSongsOverWiFi);

			// The long id from Enqueue becomes the reference the base class stores. Polling parses
			// it back with long.Parse, so the invariant formatting here must match that parse.
			string encodedLong = App.Instance.GetService<Android.App.DownloadManager>(Context.DownloadService)
				.Enqueue(request).ToString(CultureInfo.InvariantCulture);

			// The timer is started after every enqueue; if one already exists,
			// CreatePollingTimerIfNeeded leaves it alone.
			CreatePollingTimerIfNeeded();
			return Task.FromResult(encodedLong);
		}

		/// <summary>
		/// Runs the blocking query on a thread-pool task and returns the ids of pending, paused and
		/// running downloads as strings. Any exception is logged and an empty set is returned.
		/// </summary>
		protected override Task<OrdinalIgnoreCaseStringSet> GetDownloadingReferences_NoThrow()
		{
			static OrdinalIgnoreCaseStringSet? GetDownloadingReferences()
			{
				try
				{
					return [.. GetDownloadReferenceItems_Blocking()
						.Where(k => k.Value.Status == Android.App.DownloadStatus.Pending || k.Value.Status == Android.App.DownloadStatus.Paused
							|| k.Value.Status == Android.App.DownloadStatus.Running)
						.Select(k => k.Key.ToString(CultureInfo.InvariantCulture))
					];
				}
				catch (Exception e)
				{
					Logger.LogException(e);
					return OrdinalIgnoreCaseStringSet.Empty;
				}
			}

			return Task.Run(GetDownloadingReferences)!;
		}

		protected override Task<string> GetDownloadFolderPath()
		{
			return Task.FromResult(GetDownloadFolderPathInternal());
		}

		protected override string GetUriFromFilePath(string filePath)
		{
			// not following the play path
			return CommonUtilities.AppendFileProtocol(filePath);
		}

		/// <summary>
		/// Completed files are moved into this folder under internal storage. It is separate from
		/// the external downloads directory that the system writes into.
		/// </summary>
		private static string GetDownloadFolderPathInternal()
		{
			return Path.Combine(App.Instance.AppContext.FilesDir!.Path, "Downloads");
		}

		/// <summary>
		/// Reads every row returned by the system download manager into a dictionary keyed by
		/// download id. A null or empty cursor gives an empty dictionary. Byte counts are read as
		/// int.
		/// </summary>
		private static Dictionary<long, DownloadReferenceItem> GetDownloadReferenceItems_Blocking()
		{
			Android.App.DownloadManager downloadManager = App.Instance.GetService<Android.App.DownloadManager>(Context.DownloadService);
			Dictionary<long, DownloadReferenceItem> results = [];

			using (ICursor? cursor = downloadManager.InvokeQuery(new Android.App.DownloadManager.Query()))
			{
				if (cursor != null && cursor.MoveToFirst())
				{
					int idIndex = cursor.GetColumnIndex("_id");
					int statusIndex = cursor.GetColumnIndex("status");
					int reasonIndex = cursor.GetColumnIndex("reason");
					int bytesSofarIndex = cursor.GetColumnIndex("bytes_so_far");
					int bytesTotalIndex = cursor.GetColumnIndex("total_size");
					int localUriIndex = cursor.GetColumnIndex("local_uri");

					do
					{
						long id = cursor.GetLong(idIndex);
						results[id] = new DownloadReferenceItem
						{
							Id = id,
							Status = (Android.App.DownloadStatus)cursor.GetInt(statusIndex),
							Reason = cursor.GetInt(reasonIndex),
							BytesSofar = cursor.GetInt(bytesSofarIndex),
							BytesTotal = cursor.GetInt(bytesTotalIndex),
							LocalUri = cursor.GetString(localUriIndex)
						};
					}
					while (cursor.MoveToNext());
				}
			}

			return results;
		}

		/// <summary>
		/// Tries a direct move when the download's local uri is a file uri. Otherwise, or when the
		/// move fails, it copies through the content uri the system gives for the download id. It
		/// returns true only once the file is at the destination, and errorDescription explains a
		/// failure. The system entry itself is left for the caller to remove.
		/// </summary>
		private static bool MoveFile_Blocking(Android.App.DownloadManager downloadManager, DownloadReferenceItem item, string destinationFilePath, out string errorDescription)
		{
			errorDescription = string.Empty;

			// The Downloads folder is created first because both the move and the copy need it.
			Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath)!);

			if (CommonUtilities.IsFileProtocol(item.LocalUri))
			{
				if (StorageFileManager.MoveFile_RetryNoThrow(item.LocalUri, destinationFilePath, out int retryCount, out Exception? reason))
				{
					Logger.LogEvent(nameof(DownloadManager), (nameof(MoveFile_Blocking), $"{nameof(StorageFileManager.MoveFile_RetryNoThrow)}: Success ({retryCount})"));
					return true;
				}

				Logger.LogEvent_Message(nameof(DownloadManager), (nameof(MoveFile_Blocking), $"{nameof(StorageFileManager.MoveFile_RetryNoThrow)}: " + (reason?.Message is null ? null : CommonUtilities.RemoveDigit(reason.Message))));
				// Fall back here because of permission issue on some phones.
			}
			else
			{
				Logger.LogEvent_Message(nameof(DownloadManager), (nameof(MoveFile_Blocking), "Unexpected LocalUri: " + CommonUtilities.RemoveDigit(item.LocalUri)));
			}

			// Fallback path: get a content uri for the download, open it as a stream and copy it
			// into the destination file.
			string destinationUri = string.Empty;

			try
			{
				destinationUri = downloadManager.GetUriForDownloadedFile(item.Id)?.ToString() ?? string.Empty;

				if (string.IsNullOrEmpty(destinationUri))
				{
					errorDescription = nameof(Android.App.DownloadManager.GetUriForDownloadedFile) + "Failed";
				}
			}
			catch (Java.Lang.RuntimeException ex)
			{
				Logger.LogException(ex, (nameof(item.LocalUri), item.LocalUri));
				errorDescription = nameof(Android.App.DownloadManager.GetUriForDownloadedFile) + ": " + ex.Message;
			}


			if (!string.IsNullOrEmpty(errorDescription))
			{
				Logger.LogEvent(nameof(DownloadManager), (nameof(MoveFile_Blocking), errorDescription));
				return false;
			}

			OperationResult<Stream> result = AndroidStorageManager.OpenFileStream_Blocking(destinationUri);
			// errorDescription is set before the copy, so the log always records the result code
			// and the uri with digits stripped, even when the copy succeeds.
			errorDescription = $"{result.Code}: {CommonUtilities.RemoveDigit(destinationUri)}";

			bool success = false;
			if (result.Code == ResultCode.Success)
			{
				try
				{
					using (Stream sourceStream = result.Result!)
					using (FileStream targetStream = File.Create(destinationFilePath))
					{
						sourceStream.CopyTo(targetStream);
						success = true;
					}
				}
				catch (Exception e)
				{
					Logger.LogException(e);
					errorDescription = "CopyToFailed: " + e.Message;
				}
			}

			Logger.LogEvent(nameof(DownloadManager), (nameof(MoveFile_Blocking), errorDescription));
			return success;
		}

		/// <summary>
		/// Called from the timer's thread-pool callback. A tick that finds invalidating set returns
		/// at once, so slow moves of one pass do not run alongside the next pass.
		/// </summary>
		private void InvalidateDownloadItems_NonUI_NotifyChanged()
		{
			if (invalidating)
			{
				return;
			}

			DownloadData downloadData = DownloadData.Store.Instance;
			OrdinalIgnoreCaseDictionary<string>? songsCanceledFailedOrFinished = null;
			OrdinalIgnoreCaseDictionary<(long BytesSofar, long BytesTotal)>? songsProgressChanged = null;
			invalidating = true;

			try
			{
				if (downloadData.DownloadingItems.Count > 0)
				{
					Android.App.DownloadManager downloadManager = App.Instance.GetService<Android.App.DownloadManager>(Context.DownloadService);
					Dictionary<long, DownloadReferenceItem> downloadReferenceItems = GetDownloadReferenceItems_Blocking();
					songsCanceledFailedOrFinished = [];
					songsProgressChanged = [];

					// Loops over a copy of the downloading items. The key is the song's unique id
					// and the value holds the system reference id as a string.
					foreach (KeyValuePair<string, (string ReferenceId, double AudioFrequencyCutoff, long FinalFileSize)> keyValue in downloadData.DownloadingItems.ToArray())
					{
						string uniqueIdOfSong = keyValue.Key;
						// NumberStyles.None needs a plain digit string like the one Enqueue
						// writes. A malformed id throws, and the outer catch logs it and ends the
						// whole pass.
						long Id = long.Parse(keyValue.Value.ReferenceId, NumberStyles.None, CultureInfo.InvariantCulture);

						// Remove is used rather than a lookup so that whatever is left in
						// downloadReferenceItems after the loop is a system download that no song
						// tracks.
						if (downloadReferenceItems.Remove(Id, out DownloadReferenceItem item))
						{
							if (item.Status == Android.App.DownloadStatus.Successful)
							{
								// The file name comes from the current UTC ticks with an .mp3
								// extension; ticks 12345 would give "12345.mp3".
								string fileName = System.IO.Path.ChangeExtension(DateTimeOffset.UtcNow.UtcTicks.ToString(CultureInfo.InvariantCulture), ".mp3");
								string destinationFilePath = System.IO.Path.Combine(GetDownloadFolderPathInternal(), fileName);
								bool success = MoveFile_Blocking(downloadManager, item, destinationFilePath, out string errorDescription);
								// The value is a file uri on success and an empty string when the
								// move failed. Failed, cancelled and finished songs all go to the
								// same handler.
								songsCanceledFailedOrFinished[uniqueIdOfSong] = success ? CommonUtilities.AppendFileProtocol(destinationFilePath) : string.Empty;
								// The system entry is removed after a successful download whether
								// or not the move worked.
								bool removed = downloadManager.Remove([item.Id]) > 0;

								Logger.LogEvent(nameof(DownloadManager), ("Result", success ? "Success" : "MoveFileFailed"),
									("MoveFileFailed", success ? null : errorDescription),
									("CannotRemoveDownload", removed ? null : "On success"));
							}
							else if (item.Status == Android.App.DownloadStatus.Failed)
							{
								songsCanceledFailedOrFinished[uniqueIdOfSong] = string.Empty;
								bool removed = downloadManager.Remove([item.Id]) > 0;
								// The failure reason is logged by name when it is a defined
								// DownloadError value, and as a number otherwise.
								string reason = Enum.IsDefined(typeof(Android.App.DownloadError), item.Reason) ? ((Android.App.DownloadError)item.Reason).ToString() : item.Reason.ToString(CultureInfo.InvariantCulture);

								Logger.LogEvent(nameof(DownloadManager), ("Result", "DownloadError"),
									("DownloadError", reason),
									("CannotRemoveDownload", removed ? null : "On failure"));
							}
							else
							{
								// Any other status, such as pending, paused or running, is
								// reported as progress.
								songsProgressChanged[uniqueIdOfSong] = (item.BytesSofar, item.BytesTotal);
							}
						}
						else
						{
							// song must have been removed
							songsCanceledFailedOrFinished[uniqueIdOfSong] = string.Empty;
							Logger.LogEvent_Message(nameof(DownloadManager), ("Result", "Canceled"));
						}
					}

					// Leftover system downloads that match no song are removed so they are not
					// seen again.
					if (downloadReferenceItems.Count > 0)
					{
						foreach (KeyValuePair<long, DownloadReferenceItem> keyValue in downloadReferenceItems)
						{
							if (downloadManager.Remove(keyValue.Key) == 0)
							{
								Logger.LogEvent_Message(nameof(DownloadManager), ("CannotRemoveDownload", "On cleanup"));
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogException(e);
			}
			finally
			{
				invalidating = false;
			}

			// Notifications are posted to the UI thread after the flag is cleared. The collections
			// stay null when nothing was downloading or an exception came before they were
			// created, and then no notification is sent. The timer decision is made on the UI
			// thread after the handlers have run.
			UIManager.InvokeUIAsync(async () =>
			{
				if (songsCanceledFailedOrFinished?.Count > 0)
				{
					await OnDownloadCanceledFailedOrFinished(songsCanceledFailedOrFinished);
				}

				if (songsProgressChanged?.Count > 0)
				{
					OnProgressChanged(songsProgressChanged);
				}

				if (downloadData.DownloadingItems.Count > 0)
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
			if (pollingTimer is null)
			{
				// The first tick comes 1500 ms after creation and then every 1500 ms, with the
				// callback running on a thread-pool thread.
				pollingTimer = new Timer((o) => InvalidateDownloadItems_NonUI_NotifyChanged(), null, 1500, 1500);
			}
		}

		private void KillPollingTimerIfNeeded()
		{
			if (pollingTimer is not null)
			{
				pollingTimer.Dispose();
				pollingTimer = null;
			}
		}

		#endregion


		#region Variables

		/// <summary>
		/// Holds one row from the system download query.
		/// </summary>
		private struct DownloadReferenceItem
		{
			public long Id { get; set; }
			public Android.App.DownloadStatus Status { get; set; }
			public int Reason { get; set; }
			public int BytesSofar { get; set; }
			public int BytesTotal { get; set; }
			public string LocalUri { get; set; }
		}

		private System.Threading.Timer? pollingTimer;
		private bool invalidating;

		#endregion
	}
}

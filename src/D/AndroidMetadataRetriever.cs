/*
 * Fills a SongMetadata from a song's audio source using Android's MediaMetadataRetriever.
 * UpdateMetadata gets the play uri on the UI thread and opens it. Local content or file uris are
 * opened through a file descriptor, and remote urls are opened with an optional bearer header. It
 * then reads only the fields named in the requested flags. ExtractEmbeddedImageUri writes any
 * embedded cover picture to a PNG file and returns its file uri.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

using Android.Content.Res;
using Android.Graphics;
using Android.Media;

namespace Music.D
{
	public class AndroidMetadataRetriever : MetadataRetriever
	{
		#region Methods

		public override async Task UpdateMetadata(SongMetadata metadataToUpdate, SongItem songItem, MetadataType metadataToExtract)
		{
			TaskCompletionSource<OperationResult<string>> tcs = new TaskCompletionSource<OperationResult<string>>();

			// GetUri is started on the UI thread, and the TaskCompletionSource carries its result
			// back to this method.
			UIManager.InvokeUIAsync(async () => tcs.SetResult(await songItem.GetUri(false, false).ConfigureAwait(false)));

			OperationResult<string> result = await tcs.Task;

			// When no uri is available, IsSucceeded is set to false and no other field is touched.
			if (result.Code != ResultCode.Success)
			{
				metadataToUpdate.IsSucceeded = false;
				return;
			}

			string url = result.Result!;

			using (MediaMetadataRetriever retriever = new MediaMetadataRetriever())
			{
				bool success = false;
				try
				{
					// Content and file uris are opened through ContentResolver as a read-only
					// descriptor, which is disposed once the data source has been set.
					if (CommonUtilities.IsContentProtocol(url) || CommonUtilities.IsFileProtocol(url))
					{
						using (AssetFileDescriptor descriptor = App.Instance.AppContext.ContentResolver!.OpenAssetFileDescriptor(AndroidHelper.ParseUriNullable(url)!, "r")!)
						{
							await retriever.SetDataSourceAsync(descriptor.FileDescriptor!).ConfigureAwait(false);
						}
					}
					else
					{
						// Other urls are passed with headers; the shared empty dictionary is used
						// when no header is needed.
						Dictionary<string, string> headers = EmptyHeaders;

						if (GoogleDriveStorageProvider.TryGetUrlAndBearer(url, out string urlToUpdate, out string bearer))
						{
							url = urlToUpdate;
							headers = new Dictionary<string, string>
							{
								{ "Authorization", bearer }
							};
						}

						await retriever.SetDataSourceAsync(url, headers).ConfigureAwait(false);
					}

					success = true;
				}
				catch (Exception e)
				{
					// Only the url's protocol is logged. Because success stays false,
					// metadataToUpdate is left unchanged.
					Logger.LogDebug(nameof(AndroidMetadataRetriever), $"{nameof(UpdateMetadata)}: ({CommonUtilities.GetProtocol(url)}) {e.Message}");
				}

				if (success)
				{
					if (metadataToExtract.HasFlag(MetadataType.Title))
					{
						metadataToUpdate.Title = CommonUtilities.Sanitize(retriever.ExtractMetadata(MetadataKey.Title));
					}

					if (metadataToExtract.HasFlag(MetadataType.Artist))
					{
						metadataToUpdate.Artist = CommonUtilities.Sanitize(retriever.ExtractMetadata(MetadataKey.Artist));
						metadataToUpdate.Albumartist = CommonUtilities.Sanitize(retriever.ExtractMetadata(MetadataKey.Albumartist));
					}

					if (metadataToExtract.HasFlag(MetadataType.Album))
					{
						metadataToUpdate.Album = CommonUtilities.Sanitize(retriever.ExtractMetadata(MetadataKey.Album));
					}

					// Duration is parsed as plain digits in milliseconds, so "215000" gives
					// 215000. A missing or unparsable value leaves DurationMsec unchanged.
					if (metadataToExtract.HasFlag(MetadataType.Duration) && long.TryParse(retriever.ExtractMetadata(MetadataKey.Duration), NumberStyles.None, CultureInfo.InvariantCulture, out long durationMilliseconds))
					{
						metadataToUpdate.DurationMsec = durationMilliseconds;
					}

					if (metadataToExtract.HasFlag(MetadataType.CoverArtUri))
					{
						metadataToUpdate.CoverArtUri = await ExtractEmbeddedImageUri(retriever, songItem).ConfigureAwait(false);
					}

					metadataToUpdate.IsSucceeded = true;
				}
			}
		}

		/// <summary>
		/// Returns the file uri of a PNG in the app's files folder, named from the song's unique
		/// id, so the same song always writes the same file. It returns an empty string when there
		/// is no picture, when decoding or compressing fails, or when an exception is logged.
		/// </summary>
		private static async Task<string> ExtractEmbeddedImageUri(MediaMetadataRetriever retriever, SongItem songItem)
		{
			string imageUri = string.Empty;

			try
			{
				byte[]? embeddedPicture = retriever.GetEmbeddedPicture();
				if (embeddedPicture != null)
				{
					string digitLowerLetterHyphen = CommonUtilities.GetDigitLowerLetterHyphen(songItem.UniqueId);
					string fileName = System.IO.Path.Combine(App.Instance.AppContext.FilesDir!.Path, digitLowerLetterHyphen + ".png");
					using (Bitmap? bitmap = await BitmapFactory.DecodeByteArrayAsync(embeddedPicture, 0, embeddedPicture.Length).ConfigureAwait(false))
					{
						if (bitmap != null)
						{
							using (MemoryStream stream = new MemoryStream())
							{
								// PNG compression is lossless, so Android ignores the quality
								// value of 0.
								if (await bitmap.CompressAsync(Bitmap.CompressFormat.Png!, 0, stream).ConfigureAwait(false))
								{
									File.WriteAllBytes(fileName, stream.ToArray());
									imageUri = CommonUtilities.AppendFileProtocol(fileName);
								}
								else
								{
									Logger.LogDebug(nameof(AndroidMetadataRetriever), $"{nameof(ExtractEmbeddedImageUri)}: BitmapCompressFailed");
								}
							}
						}
						else
						{
							Logger.LogDebug(nameof(AndroidMetadataRetriever), $"{nameof(ExtractEmbeddedImageUri)}: BitmapDecodeFailed");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}

			return imageUri;
		}

		#endregion


		#region Variables

		private static readonly Dictionary<string, string> EmptyHeaders = new Dictionary<string, string>();

		#endregion
	}
}

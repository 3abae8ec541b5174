/*
 * Resolves a play URI for online songs. A downloaded copy is preferred while its file still exists
 * in storage. If the file is gone, downloads are reconciled and the provider is asked for a
 * streaming URI instead. A successful provider URI is re-escaped through System.Uri. LocalUri
 * reports the downloaded path, or an empty string when there is none.
 */
using System;
using System.Threading.Tasks;

namespace Music
{
	public abstract class OnlineSongItemImpl
		: SongItemImpl
	{
		public virtual bool AllowOfflineCachePlaying
		{
			get { return true; }
		}

		public override string LocalUri
		{
			get
			{
				if (!DownloadManager.Instance.TryGetDownloadedSongUri(UniqueId, out string fileName))
					return string.Empty;

				return fileName;
			}
		}

		public override async Task<OperationResult<string>> GetUri(bool fromUser, bool download)
		{
			if (DownloadManager.Instance.TryGetDownloadedSongUri(UniqueId, out var uri))
			{
				// check if download still exists. if not, stream
				var resultCode = await StorageManager.Instance.ContentExists(uri);
				if (resultCode == ResultCode.Success)
				{
					// A preloaded download is refused only when the subclass disallows offline
					// cache playing and the device is not Online; in that case NoConnectivity is
					// returned with an empty URI. When the device is online, the local file is
					// still used.
					var preloaded = DownloadData.Store.Instance.PreloadedItems.Contains(UniqueId) && !AllowOfflineCachePlaying;
					if (preloaded)
						preloaded = await ConnectivityHelper.Instance.GetConnectivityState(true) != ConnectivityState.Online;

					if (preloaded)
						return new OperationResult<string>(ResultCode.NoConnectivity, string.Empty);

					return new OperationResult<string>(ResultCode.Success, uri);
				}
				else
				{
					Logger.LogDebugExpectedError(nameof(OnlineSongItemImpl), $"{nameof(StorageManager.Instance.ContentExists)}: {resultCode.ToString()}");

					// The stored file is missing, so downloads are reconciled before falling back
					// to streaming below.
					await DownloadManager.Instance.Reconcile(ReconcileDownloadOptions.CheckFileExists_OnBeforePlay);
				}
			}

			var uriResult = await Provider.GetPlayUri(UriRetrieverKey, fromUser, download);

			// all the android media players don't like exotic chars like "(". Need to re-encode it.
			if (uriResult.Code == ResultCode.Success)
			{
				try
				{
					// Parsing into Uri and reading AbsoluteUri escapes characters such as
					// parentheses. A string Uri cannot parse is logged and becomes an Error result
					// with an empty URI.
					var escapedUri = new Uri(uriResult.Result);
					uriResult = new OperationResult<string>(ResultCode.Success, escapedUri.AbsoluteUri);
				}
				catch (Exception exception)
				{
					Logger.LogException(exception, ("GetPlayUri", uriResult.Result));
					uriResult = new OperationResult<string>(ResultCode.Error, string.Empty);
				}
			}

			return uriResult;
		}
	}
}
